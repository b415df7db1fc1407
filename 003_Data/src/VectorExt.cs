using UnityEngine;

/// <summary>
/// Helpers for vectors and colours. The Set and Add methods return a changed copy, e.g.
/// position.SetY(0f) is the position moved onto the y = 0 plane.
/// </summary>
public static class VectorExt
{
    public static Vector3 SetX(this Vector3 vector, float x) => new Vector3(x, vector.y, vector.z);
    public static Vector3 SetY(this Vector3 vector, float y) => new Vector3(vector.x, y, vector.z);
    public static Vector3 SetZ(this Vector3 vector, float z) => new Vector3(vector.x, vector.y, z);

    public static Vector3 AddX(this Vector3 vector, float x) => new Vector3(vector.x + x, vector.y, vector.z);
    public static Vector3 AddY(this Vector3 vector, float y) => new Vector3(vector.x, vector.y + y, vector.z);

    public static Vector2 SetX(this Vector2 vector, float x) => new Vector2(x, vector.y);
    public static Vector2 SetY(this Vector2 vector, float y) => new Vector2(vector.x, y);

    /// <summary>
    /// The colour with its alpha replaced.
    /// </summary>
    public static Color SetA(this Color color, float a) => new Color(color.r, color.g, color.b, a);

    /// <summary>
    /// The largest component, e.g. a bounds size of (1, 3, 2) gives 3.
    /// </summary>
    public static float Max(this Vector3 vector) => Mathf.Max(vector.x, Mathf.Max(vector.y, vector.z));

    /// <summary>
    /// The direction laid flat onto the surface with the given normal and normalized, e.g. a
    /// direction pointing down a slope becomes the unit direction along the slope. A direction
    /// parallel to the normal gives Vector3.zero.
    /// </summary>
    public static Vector3 AlignWithNormal(this Vector3 direction, Vector3 normal)
    {
        return Vector3.ProjectOnPlane(direction, normal).normalized;
    }

    /// <summary>
    /// Where a world position appears on the canvas, as <see cref="CanvasExt.WorldToCanvas"/>.
    /// </summary>
    public static Vector2 WorldToCanvas(this Vector3 worldPosition, Camera camera, RectTransform canvasRect)
    {
        return CanvasExt.WorldToCanvas(worldPosition, camera, canvasRect);
    }

    /// <summary>
    /// How far value has come from a toward b, measured along the line from a to b: 0 at a, 1 at b,
    /// clamped to 0..1. A point off the line counts by its projection onto it. When a and b are the
    /// same point it is 0, as with Mathf.InverseLerp.
    /// </summary>
    public static float InverseLerp(Vector3 a, Vector3 b, Vector3 value)
    {
        Vector3 ab = b - a;
        float lengthSqr = Vector3.Dot(ab, ab);

        if (lengthSqr <= Mathf.Epsilon)
        {
            return 0f;
        }

        return Mathf.Clamp01(Vector3.Dot(value - a, ab) / lengthSqr);
    }
}
