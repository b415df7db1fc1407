/// <summary>
/// The group of leaderboards a leaderboard screen is set up for. Callers pass it through without
/// naming a value, so none is declared.
/// </summary>
public enum LeaderboardGroupType
{
}
