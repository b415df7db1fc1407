/// <summary>
/// Mesh, Sphere or Box tile collider; Mesh is the zero default.
/// </summary>
public enum TileColliderType
{
    Mesh,
    Sphere,
    Box,
}
