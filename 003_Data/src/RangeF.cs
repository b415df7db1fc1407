using System;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// A float range edited as min and max. The default value (0, 0) stands for "not set": clamps and
/// modifiers check IsDefault before they apply. Ranges add end by end, so (1, 2) + (10, 20) is
/// (11, 22).
/// </summary>
[Serializable]
public struct RangeF
{
    public float min;
    public float max;

    /// <summary>
    /// A range holding one value, e.g. new RangeF(10) always draws 10.
    /// </summary>
    public RangeF(float value)
    {
        min = value;
        max = value;
    }

    public RangeF(float min, float max)
    {
        this.min = min;
        this.max = max;
    }

    /// <summary>
    /// A uniform draw between min and max, both included. A single-value range returns that value,
    /// and a default range returns 0.
    /// </summary>
    public float GetRandom()
    {
        return min == max ? min : Random.Range(min, max);
    }

    public bool IsDefault()
    {
        return min == 0f && max == 0f;
    }

    public static RangeF operator +(RangeF a, RangeF b)
    {
        return new RangeF(a.min + b.min, a.max + b.max);
    }

    public override string ToString() => $"({min}, {max})";
}
