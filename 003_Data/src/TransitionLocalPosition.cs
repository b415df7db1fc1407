/*
 * Moves a Transform's localPosition over time with an AnimationCurve. The explicit constructor
 * blends between start and end positions by the curve value. The curve-only constructor runs until
 * the curve's last key and writes the curve value straight into one chosen axis, or into all
 * three.
 */
using System;
using System.Linq;
using UnityEngine;

public class TransitionLocalPosition : CustomTransition
{
    private readonly Transform _transform;
    private readonly Axis _axis;
    private readonly Vector3 _startLocalPosition;
    private readonly Vector3 _endLocalPosition;

    public TransitionLocalPosition(Transform transform, Axis axis, AnimationCurve curve, Action callback = null, Type type = Type.Linear) : base(curve.keys.Last().time, curve, callback, type)
    {
        _transform = transform;
        _axis = axis;

        _curveBased = true;
    }

    public TransitionLocalPosition(Transform transform, float duration, Vector3 startLocalPosition, Vector3 endLocalPosition, AnimationCurve curve, Action callback = null, Type type = Type.Linear) : base(duration, curve, callback, type)
    {
        _transform = transform;
        _startLocalPosition = startLocalPosition;
        _endLocalPosition = endLocalPosition;
    }

    protected override void Update(float time)
    {
        // The blend is unclamped, so a curve that overshoots 1 carries the object past the end
        // position along the same line.
        _transform.localPosition = Vector3.LerpUnclamped(
            _startLocalPosition,
            _endLocalPosition,
            _curve.Evaluate(time));
    }

    protected override void UpdateCurveBased(float time)
    {
        if (_transform == null || _curve == null)
        {
            Debug.LogWarning("Cannot update UpdateCurveBased _transform or _curve is null.");
            return;
        }

        var value = _curve.Evaluate(time);

        // X, Y and Z rebuild the position from the current localPosition through SetX/SetY/SetZ.
        // Any other axis value sets all three components to the curve value, e.g. 2 gives (2,2,2).
        _transform.localPosition = _axis switch
        {
            Axis.X => _transform.localPosition.SetX(value),
            Axis.Y => _transform.localPosition.SetY(value),
            Axis.Z => _transform.localPosition.SetZ(value),
            _ => new Vector3(value, value, value),
        };
    }
}
