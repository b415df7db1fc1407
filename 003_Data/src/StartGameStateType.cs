/// <summary>
/// Gameplay is zero, so an unset start state reads as Gameplay.
/// </summary>
public enum StartGameStateType
{
    Gameplay,
    MainMenu,
    CharacterSelection,
}
