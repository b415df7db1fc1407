/// <summary>
/// All is the zero value, so an unset field requires every connected player.
/// </summary>
public enum PlayerCountRequirment
{
    All,
    Custom
}
