/// <summary>
/// The sound a particle system plays. None plays nothing; Sound plays the controller's own custom
/// clip instead of a shared particle sound.
/// </summary>
public enum ParticleSoundType
{
    None,
    Lightning,
    FlameBurst,
    FlameThrower,
    Arrows,
    MiscProjectile,
    Sound
}
