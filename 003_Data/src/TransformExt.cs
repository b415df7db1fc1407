using UnityEngine;

/// <summary>
/// Point conversions that follow a transform's position and rotation but ignore its scale, so a
/// point kept in a parent's space stays at the same distance however the parent is scaled.
/// </summary>
public static class TransformExt
{
    /// <summary>
    /// Local point to world point using only position and rotation. With no transform the point is
    /// already in world space and is returned as it is.
    /// </summary>
    public static Vector3 TransformPointUnscaled(this Transform transform, Vector3 localPoint)
    {
        if (!transform)
        {
            return localPoint;
        }

        return transform.position + transform.rotation * localPoint;
    }

    /// <summary>
    /// The inverse of <see cref="TransformPointUnscaled"/>: world point to local point using only
    /// position and rotation.
    /// </summary>
    public static Vector3 InverseTransformPointUnscaled(this Transform transform, Vector3 worldPoint)
    {
        if (!transform)
        {
            return worldPoint;
        }

        return Quaternion.Inverse(transform.rotation) * (worldPoint - transform.position);
    }
}
