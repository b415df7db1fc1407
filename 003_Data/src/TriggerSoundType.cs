/// <summary>
/// Five trigger sound kinds, from None at zero to Custom at four.
/// </summary>
public enum TriggerSoundType
{
    None,
    Plate,
    Button,
    Lever,
    Custom,
}
