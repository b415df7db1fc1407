/*
 * Rotates a Transform over time by using an AnimationCurve's value as Euler degrees. The only
 * constructor is curve-based: it runs until the curve's last key and stores an axis.
 * UpdateCurveBased either sets all three angles to the value or replaces one angle and keeps the
 * other two from the current rotation.
 */
using System;
using System.Linq;
using UnityEngine;

public class TransitionLocalRotation : CustomTransition
{
    private readonly Transform _transform;
    private readonly Axis _axis;
    private readonly Quaternion _startLocalRotation;
    private readonly Quaternion _endLocalRotation;

    public TransitionLocalRotation(Transform transform, Axis axis, AnimationCurve curve, Action callback = null, Type type = Type.Linear)
        : base(curve.keys.Last().time, curve, callback, type)
    {
        _transform = transform;
        _axis = axis;

        _curveBased = true;
    }

    protected override void Update(float time)
    {
        float value = _curve.Evaluate(time);

        _transform.localRotation = Quaternion.SlerpUnclamped(
            _startLocalRotation,
            _endLocalRotation,
            value);
    }

    protected override void UpdateCurveBased(float time)
    {
        if (_transform == null || _curve == null)
        {
            Debug.LogWarning("Cannot update UpdateCurveBased _transform or _curve is null.");
            return;
        }

        float value = _curve.Evaluate(time);

        // Axis.All is handled first because it ignores the current angles: a value of 45 gives
        // Euler(45,45,45).
        if (_axis == Axis.All)
        {
            _transform.localRotation = Quaternion.Euler(value, value, value);
            return;
        }

        // The angles are read once, so the two kept angles come from the rotation before this
        // step. For example, current angles (10,0,5) with Axis.Y and a value of 90 give
        // Euler(10,90,5). Any other axis value falls through the switch and leaves the rotation
        // unchanged.
        var localEulerAngles = _transform.localEulerAngles;

        switch (_axis)
        {
            case Axis.X:
                _transform.localRotation = Quaternion.Euler(
                    value,
                    localEulerAngles.y,
                    localEulerAngles.z);
                break;

            case Axis.Y:
                _transform.localRotation = Quaternion.Euler(
                    localEulerAngles.x,
                    value,
                    localEulerAngles.z);
                break;

            case Axis.Z:
                _transform.localRotation = Quaternion.Euler(
                    localEulerAngles.x,
                    localEulerAngles.y,
                    value);
                break;
        }
    }
}
