/// <summary>
/// The full-screen UI screens. Each name is also the address of the screen's prefab, so renaming a
/// member breaks its load. Null is the zero value, for a screen with no type.
/// </summary>
public enum GameScreenType
{
    Null,
    Gameplay,
    MainMenu,
    Coop,
    Pause,
    Settings,
    SaveSlot,
    SelectActionType,
    PortalScreen
}
