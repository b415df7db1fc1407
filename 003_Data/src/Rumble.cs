/*
 * Holds one controller rumble. It stores its start time in unscaled seconds, its length and
 * separate low- and high-frequency motor curves. The length comes from the record or from the
 * later of the two curves' final keys.
 */
using System.Linq;
using UnityEngine;

public readonly struct Rumble
{
    public enum Type
    {
        Custom,
        Light,
        Medium,
        Heavy
    }
    
    public float Duration { get; }
    public float StartTime { get; }

    public AnimationCurve LowFrequencyCurve { get; }
    public AnimationCurve HighFrequencyCurve { get; }

    public Rumble(RumbleRecord rumble)
    {
        // Unscaled time keeps the rumble's timing unaffected by Time.timeScale, including when the
        // game is paused.
        StartTime = Time.unscaledTime;
      
        Duration = rumble.GetDuration();
        LowFrequencyCurve = rumble.LowFrequencyCurve;
        HighFrequencyCurve = rumble.HighFrequencyCurve;
    }

    public Rumble(AnimationCurve lowFrequencyCurve, AnimationCurve highFrequencyCurve)
    {
        StartTime = Time.unscaledTime;

        // If the last keys sit at 0.3 and 0.5 seconds, Duration is 0.5; a curve with no keys makes
        // Last() throw InvalidOperationException.
        Duration = Mathf.Max(lowFrequencyCurve.keys.Last().time, highFrequencyCurve.keys.Last().time);
        LowFrequencyCurve = lowFrequencyCurve;
        HighFrequencyCurve = highFrequencyCurve;
    }
}
