using UnityEngine;

/// <summary>
/// Marks a collider hierarchy as a surface with its own movement mode. Pawns and mountables
/// standing on it take this mode before the tile's biome or the ground layer.
/// </summary>
public class Surface : MonoBehaviour
{
    [SerializeField] private MovementType movementType;

    public MovementType MovementType => movementType;
}
