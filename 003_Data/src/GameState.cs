/// <summary>
/// The game manager's state. None is the zero value: no game has started yet, so cameras stay on
/// the menu. StartGame switches to Gameplay; Editor and Editing are set only from the inspector and
/// silence trigger sounds and the ambience update.
/// </summary>
public enum GameState
{
    None,
    Gameplay,
    Editor,
    Editing
}
