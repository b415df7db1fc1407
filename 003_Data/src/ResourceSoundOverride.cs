/// <summary>
/// Four sound override kinds; None is zero and the default.
/// </summary>
public enum ResourceSoundOverride
{
    None,
    Furniture,
    Masonry,
    Custom
}
