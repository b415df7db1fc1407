using System;
using Random = UnityEngine.Random;

/// <summary>
/// An integer range edited as min and max, with both ends included: new RangeI(1, 3) draws 1, 2 or
/// 3, and new RangeI(1, 1) always draws 1.
/// </summary>
[Serializable]
public struct RangeI
{
    public int min;
    public int max;

    public RangeI(int min, int max)
    {
        this.min = min;
        this.max = max;
    }

    /// <summary>
    /// A uniform draw over every whole number from min to max, both included. A reversed range
    /// draws over the same numbers.
    /// </summary>
    public int GetRandom()
    {
        int low = Math.Min(min, max);
        int high = Math.Max(min, max);

        return low == high ? low : Random.Range(low, high + 1);
    }

    public override string ToString() => $"({min}, {max})";
}
