using System;
using UnityEngine;

/// <summary>
/// A local placement: an offset, a rotation edited as Euler angles in degrees, and a scale. A new
/// Orientation places an object at its parent's origin, unrotated, at scale one.
/// </summary>
[Serializable]
public class Orientation
{
    [SerializeField] private Vector3 offset = Vector3.zero;
    [SerializeField] private Vector3 rotation = Vector3.zero;
    [SerializeField] private Vector3 scale = Vector3.one;

    public Vector3 Offset => offset;
    public Quaternion Rotation => Quaternion.Euler(rotation);
    public Vector3 Scale => scale;

    public Orientation()
    {
    }

    public Orientation(Vector3 offset, Vector3 eulerRotation, Vector3 scale)
    {
        this.offset = offset;
        rotation = eulerRotation;
        this.scale = scale;
    }
}
