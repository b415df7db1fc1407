/// <summary>
/// Which leaderboard a leaderboard screen shows. The screen stores it but no caller names a value
/// yet, so none is declared.
/// </summary>
public enum LeaderboardType
{
}
