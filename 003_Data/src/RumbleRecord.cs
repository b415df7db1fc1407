using UnityEngine;

/// <summary>
/// A controller rumble: motor strength of the low and high frequency motors over time. The rumble
/// lasts until the later of the two curves' last keys.
/// </summary>
[CreateAssetMenu(fileName = "Rumble", menuName = "Data/Rumble", order = 2)]
public class RumbleRecord : ScriptableObject
{
    [SerializeField] private AnimationCurve lowFrequencyCurve = AnimationCurve.Linear(0f, 0.5f, 0.2f, 0f);
    [SerializeField] private AnimationCurve highFrequencyCurve = AnimationCurve.Linear(0f, 0.5f, 0.2f, 0f);

    public AnimationCurve LowFrequencyCurve => lowFrequencyCurve;
    public AnimationCurve HighFrequencyCurve => highFrequencyCurve;

    /// <summary>
    /// Time of the last key of the longer curve; a missing or empty curve counts as zero. For
    /// example, curves ending at 0.3 and 0.5 give 0.5.
    /// </summary>
    public float GetDuration()
    {
        return Mathf.Max(GetEndTime(lowFrequencyCurve), GetEndTime(highFrequencyCurve));
    }

    private static float GetEndTime(AnimationCurve curve)
    {
        if (curve == null || curve.length == 0)
            return 0f;

        return curve[curve.length - 1].time;
    }
}
