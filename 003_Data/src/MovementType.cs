/// <summary>
/// Movement mode of a pawn or mountable; each picks its own MovementData. The value is also sent
/// to the skin's animator as an integer.
/// </summary>
public enum MovementType
{
    Grounded,
    Swimming,
    HillClimbing,
    LandMid,
    LandHigh,
    VehiclePuzzle,
    Puzzle,
    CaveExploring,
    Lava,
    Swamp,
    Dungeon,
    Vehicle,
    Underwater,
    Sleeping,
    Diving
}
