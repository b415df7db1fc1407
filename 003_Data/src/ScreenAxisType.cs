/// <summary>
/// Selects Width, Height or Both; Width is the zero default.
/// </summary>
public enum ScreenAxisType
{
    Width,
    Height,
    Both
}
