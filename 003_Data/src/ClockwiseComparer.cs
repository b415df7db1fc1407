/*
 * Compares 3D points by their angle around an origin in the x–z plane, ignoring y for that angle.
 * It is meant for sorting with a non-generic IComparer, and each object must unbox to a Vector3.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class ClockwiseComparer : IComparer
{
    private Vector3 mOrigin;

    public ClockwiseComparer(Vector3 origin)
    {
        this.mOrigin = origin;
    }

    public int Compare(object first, object second)
    {
        Vector3 a = (Vector3)first;
        Vector3 b = (Vector3)second;
        // Arguments are swapped, so points sort by ascending Atan2(x, z). With origin zero,
        // (0,0,1) has angle 0 and sorts before (1,0,0) at π/2.
        return IsClockwise(b, a, mOrigin);
    }

    public static int IsClockwise(Vector3 first, Vector3 second, Vector3 origin)
    {
        if (first == second)
        {
            return 0;
        }

        Vector3 firstOffset = first - origin;
        Vector3 secondOffset = second - origin;
        float firstAngle = Mathf.Atan2(firstOffset.x, firstOffset.z);
        float secondAngle = Mathf.Atan2(secondOffset.x, secondOffset.z);
        if (firstAngle < secondAngle)
        {
            return 1;
        }

        if (firstAngle > secondAngle)
        {
            return -1;
        }

        // Ties on angle put the point nearer to the origin first. Distance includes y, so points
        // that differ only in y still order.
        if (firstOffset.sqrMagnitude < secondOffset.sqrMagnitude)
        {
            return 1;
        }

        return -1;
    }
}
