/// <summary>
/// Side a pawn fights for. Pawns of the same gang never damage each other, and NPCs pick targets
/// only from other gangs. None and Player are spared by the debug kill; Dummy is the training
/// dummy's gang. Levels can disable gangs so their waves are not spawned.
/// </summary>
public enum Gang
{
    None,
    Player,
    Dummy,
    Enemy,
    Wildlife
}
