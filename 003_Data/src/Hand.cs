/// <summary>
/// The hand a tool is held in; Tool parents itself to the skin's matching hand point.
/// </summary>
public enum Hand
{
    Left,
    Right
}
