/// <summary>
/// Values run zero to three in sequence rather than as bit flags.
/// </summary>
public enum TileDisplayOptions
{
    None,
    GroupID,
    NavWeight,
    Navigable,
}
