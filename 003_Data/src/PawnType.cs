using System;

/// <summary>
/// Kind of pawn, as flags so triggers can accept several kinds at once. None on a trigger means any
/// kind; a boss NPC is typically Enemy | Boss. Friend-type pawns are never targeted.
/// </summary>
[Flags]
public enum PawnType
{
    None = 0,
    Player = 1 << 0,
    Friend = 1 << 1,
    Neutral = 1 << 2,
    Enemy = 1 << 3,
    Boss = 1 << 4
}
