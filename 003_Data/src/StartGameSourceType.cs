/// <summary>
/// Three start sources, with Default at zero as the default value.
/// </summary>
public enum StartGameSourceType
{
    Default,
    MainMenu,
    Level,
}
