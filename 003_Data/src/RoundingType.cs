/// <summary>
/// Rounding choice with Default at zero, alongside Up and Down.
/// </summary>
public enum RoundingType
{
    Default,
    Up,
    Down
}
