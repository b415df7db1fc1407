/// <summary>
/// Repeat is zero and so the default; NoRepeat is one.
/// </summary>
public enum RepeatType
{
    Repeat,
    NoRepeat
}
