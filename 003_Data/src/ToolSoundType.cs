/// <summary>
/// Default is zero; BossWeapon is the only other tool sound.
/// </summary>
public enum ToolSoundType
{
    Default,
    BossWeapon,
}
