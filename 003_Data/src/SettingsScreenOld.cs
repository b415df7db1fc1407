/// <summary>
/// An older settings screen. Its back and main menu handlers both return to the main menu with
/// different click sounds, and do nothing while the screen is closed. It can also open the debug
/// panel.
/// </summary>
public class SettingsScreenOld : GameScreen
{
    public void BackButton()
    {
        if (!Opened)
        {
            return;
        }
        
        GameUI.I.ClickFeedback(SoundManager.ButtonType.Back);
        GameUI.I.OpenScreen(GameScreenType.MainMenu);
    }

    public void MainMenuButton()
    {
        if (!Opened)
        {
            return;
        }
        
        GameUI.I.ClickFeedback();
        GameUI.I.OpenScreen(GameScreenType.MainMenu);
    }

    public void OpenDebugPanel()
    {
        GameUI.I.OpenDebug();
    }
}
