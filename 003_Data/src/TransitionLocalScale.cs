/*
 * Scales a Transform over time with an AnimationCurve. The explicit constructor blends between a
 * start and end scale by the curve value. The two curve-only constructors run until the curve's
 * last key and write the curve value as the scale.
 */
using System;
using System.Linq;
using UnityEngine;

public class TransitionLocalScale : CustomTransition
{
    private readonly Transform _transform;
    private readonly Axis _axis;
    private readonly Vector3 _startLocalScale;
    private readonly Vector3 _endLocalScale;

    /// <summary>
    /// With no axis given, _axis keeps its enum default, and UpdateCurveBased takes whichever
    /// branch that value selects.
    /// </summary>
    public TransitionLocalScale(Transform transform, AnimationCurve curve, Action callback = null, Type type = Type.Linear) : base(curve.keys.Last().time, curve, callback, type)
    {
        _transform = transform;

        _curveBased = true;
    }

    public TransitionLocalScale(Transform transform, Axis axis, AnimationCurve curve, Action callback = null, Type type = Type.Linear) : base(curve.keys.Last().time, curve, callback, type)
    {
        _transform = transform;
        _axis = axis;

        _curveBased = true;
    }

    public TransitionLocalScale(Transform transform, float duration, Vector3 startLocalScale, Vector3 endLocalScale, AnimationCurve curve, Action callback = null, Type type = Type.Linear) : base(duration, curve, callback, type)
    {
        _transform = transform;
        _startLocalScale = startLocalScale;
        _endLocalScale = endLocalScale;
    }

    protected override void Update(float time)
    {
        // The blend is unclamped, so a curve value of 1.5 from scale 1 to scale 2 gives 2.5.
        _transform.localScale = Vector3.LerpUnclamped(
            _startLocalScale,
            _endLocalScale,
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

        // Axis values other than X, Y and Z set a uniform scale, e.g. 0.5 becomes (0.5,0.5,0.5).
        _transform.localScale = _axis switch
        {
            Axis.X => _transform.localScale.SetX(value),
            Axis.Y => _transform.localScale.SetY(value),
            Axis.Z => _transform.localScale.SetZ(value),
            _ => new Vector3(value, value, value),
        };
    }
}
