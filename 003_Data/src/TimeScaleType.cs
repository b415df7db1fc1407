/// <summary>
/// Picks Delta, UnscaledDelta or FixedDelta; Delta is the zero default.
/// </summary>
public enum TimeScaleType
{
    Delta,
    UnscaledDelta,
    FixedDelta
}
