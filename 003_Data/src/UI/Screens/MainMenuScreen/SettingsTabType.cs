/*
 * Five settings tabs, with Controls at zero as the default.
 */
namespace UI.Screens.MainMenuScreen
{
    public enum SettingsTabType
    {
        Controls,
        Audio,
        Graphics,
        Camera,
        General,
    }
}
