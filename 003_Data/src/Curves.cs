using UnityEngine;

/// <summary>
/// Shared easing curves over time 0 to 1 and value 0 to 1, and builders for curves that end at
/// another value. The shared curves are single instances: read them, never change their keys.
/// </summary>
public static class Curves
{
    /// <summary>
    /// Starts and ends flat (ease in and out), e.g. 0.5 gives 0.5 and 0.25 gives 0.15625.
    /// </summary>
    public static readonly AnimationCurve smooth = CreateSmoothCurve(1f);

    /// <summary>
    /// Constant speed: the value equals the time.
    /// </summary>
    public static readonly AnimationCurve linear = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    /// <summary>
    /// Starts flat and speeds up, value = t * t, e.g. 0.5 gives 0.25.
    /// </summary>
    public static readonly AnimationCurve easeIn = CreateEaseInCurve(1f);

    /// <summary>
    /// Starts fast and ends flat, value = 1 - (1 - t)^2, e.g. 0.5 gives 0.75.
    /// </summary>
    public static readonly AnimationCurve easeOut = CreateEaseOutCurve(1f);

    /// <summary>
    /// Ease in and out from 0 at time 0 to endValue at time 1.
    /// </summary>
    public static AnimationCurve CreateSmoothCurve(float endValue)
    {
        return AnimationCurve.EaseInOut(0f, 0f, 1f, endValue);
    }

    /// <summary>
    /// From 0 at time 0 to endValue at time 1, steep at the start and flat at the end:
    /// value = endValue * (1 - (1 - t)^2). Read backwards (time 1 down to 0) it falls slowly from
    /// endValue first and quickly at the end.
    /// </summary>
    public static AnimationCurve CreateEaseOutCurve(float endValue)
    {
        return new AnimationCurve(
            new Keyframe(0f, 0f, 2f * endValue, 2f * endValue),
            new Keyframe(1f, endValue, 0f, 0f));
    }

    private static AnimationCurve CreateEaseInCurve(float endValue)
    {
        return new AnimationCurve(
            new Keyframe(0f, 0f, 0f, 0f),
            new Keyframe(1f, endValue, 2f * endValue, 2f * endValue));
    }
}
