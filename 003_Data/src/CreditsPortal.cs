/// <summary>
/// Only when the game was started from the main menu, this portal retargets to the level after the
/// current one, or after the previous level if the current level is the menu level.
/// </summary>
public sealed class CreditsPortal : Portal
{
    public override void Initialize(Level level, System.Action onInitialized = null)
    {
        base.Initialize(level, onInitialized);

        if (GameManager.StartGameSource != StartGameSourceType.MainMenu)
            return;

        targetLevelIndex = SaveManager.I.Game.CurrentLevel == GameManager.MENU_LEVEL_INDEX ? SaveManager.I.Game.PreviousLevel + 1 : SaveManager.I.Game.CurrentLevel + 1;
        _startGameStateType = StartGameStateType.MainMenu;
    }
}
