using System;

/// <summary>
/// One MovementData per movement mode, as held by pawn and mountable data. Diving may be left empty,
/// in which case pawns fall back to the underwater data.
/// </summary>
[Serializable]
public class MovementDatas
{
    public MovementData ground;
    public MovementData water;
    public MovementData hills;
    public MovementData landMid;
    public MovementData landHigh;
    public MovementData vehiclePuzzle;
    public MovementData puzzle;
    public MovementData caves;
    public MovementData lava;
    public MovementData swamp;
    public MovementData dungeon;
    public MovementData vehicle;
    public MovementData underwater;
    public MovementData diving;
}
