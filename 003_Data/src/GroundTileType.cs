/// <summary>
/// Shape of a planet tile: hexagons have six edges, pentagons five.
/// </summary>
public enum GroundTileType
{
    Hexagon,
    Pentagon
}
