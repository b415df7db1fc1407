/*
 * Compares 2D points by angle around an origin so that a sort orders them clockwise with y up. It
 * follows the same rules as the 3D comparer, using (x, y) in place of (x, z).
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class ClockwiseComparer2D : IComparer
{
    private Vector2 mOrigin;

    public ClockwiseComparer2D(Vector2 origin)
    {
        this.mOrigin = origin;
    }

    public int Compare(object first, object second)
    {
        Vector2 a = (Vector2)first;
        Vector2 b = (Vector2)second;
        // Swapping the arguments sorts by ascending Atan2(x, y): down, then left, then up, then
        // right.
        return IsClockwise(b, a, mOrigin);
    }

    public static int IsClockwise(Vector2 first, Vector2 second, Vector2 origin)
    {
        if (first == second)
        {
            return 0;
        }

        Vector2 firstOffset = first - origin;
        Vector2 secondOffset = second - origin;
        // Angles range from -π to π and are measured from +y toward +x.
        float firstAngle = Mathf.Atan2(firstOffset.x, firstOffset.y);
        float secondAngle = Mathf.Atan2(secondOffset.x, secondOffset.y);
        if (firstAngle < secondAngle)
        {
            return 1;
        }

        if (firstAngle > secondAngle)
        {
            return -1;
        }

        // When angles are equal, the nearer point comes first.
        if (firstOffset.sqrMagnitude < secondOffset.sqrMagnitude)
        {
            return 1;
        }

        return -1;
    }
}
