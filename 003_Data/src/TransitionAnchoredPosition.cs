/*
 * Animates a RectTransform's anchoredPosition as a CustomTransition driven by an AnimationCurve.
 * One constructor blends between a given start and end position, using the curve value as the
 * blend factor. The other runs until the curve's last key and writes the curve value itself as the
 * coordinate on the chosen axis.
 */
using System;
using System.Linq;
using UnityEngine;

public class TransitionAnchoredPosition : CustomTransition
{
    private readonly RectTransform _rect;
    private readonly Axis _axis;
    private readonly Vector2 _startAnchoredPosition;
    private readonly Vector2 _endAnchoredPosition;

    /// <summary>
    /// Duration comes from the last key's time, so a curve with no keys makes Last() throw. No
    /// start or end position is set in this mode.
    /// </summary>
    public TransitionAnchoredPosition(RectTransform rect, Axis axis, AnimationCurve curve, Action callback = null, Type type = Type.Linear) : base(curve.keys.Last().time, curve, callback, type)
    {
        _rect = rect;
        _axis = axis;

        _curveBased = true;
    }

    public TransitionAnchoredPosition(
        RectTransform rect,
        float duration,
        Vector2 startAnchoredPosition,
        Vector2 endAnchoredPosition,
        AnimationCurve curve,
        Action callback = null,
        Type type = Type.Linear)
        : base(duration, curve, callback, type)
    {
        _rect = rect;
        _startAnchoredPosition = startAnchoredPosition;
        _endAnchoredPosition = endAnchoredPosition;
    }

    protected override void Update(float time)
    {
        float value = _curve.Evaluate(time);

        // The blend is unclamped, so a curve value of 1.2 from (0,0) to (100,0) lands at (120,0).
        _rect.anchoredPosition = Vector2.LerpUnclamped(
            _startAnchoredPosition,
            _endAnchoredPosition,
            value);
    }

    protected override void UpdateCurveBased(float time)
    {
        if (_rect == null || _curve == null)
        {
            Debug.LogWarning("Cannot update UpdateCurveBased _rect or _curve is null.");
            return;
        }

        float value = _curve.Evaluate(time);

        // X and Y rebuild the position from the current anchoredPosition through SetX/SetY. Any
        // other axis value puts the curve value into both components, e.g. 3 gives (3,3).
        _rect.anchoredPosition = _axis switch
        {
            Axis.X => _rect.anchoredPosition.SetX(value),
            Axis.Y => _rect.anchoredPosition.SetY(value),
            _ => new Vector2(value, value),
        };
    }
}
