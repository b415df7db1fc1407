/// <summary>
/// Four sound holder view kinds, with GenericTrigger at zero as the default.
/// </summary>
public enum SoundHolderViewType
{
    GenericTrigger,
    ParticleTrigger,
    MovementRotation,
    Simple,
}
