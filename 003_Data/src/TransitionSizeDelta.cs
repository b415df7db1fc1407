/*
 * Resizes a RectTransform by blending its sizeDelta between a start and an end size. The curve
 * value at each time step is the unclamped blend factor, so a curve that overshoots also
 * overshoots the size.
 */
using System;
using UnityEngine;

public class TransitionSizeDelta : CustomTransition
{
    private readonly RectTransform _rect;
    private readonly Vector2 _startSizeDelta;
    private readonly Vector2 _endSizeDelta;

    public TransitionSizeDelta(
        RectTransform rect,
        float duration,
        Vector2 startSizeDelta,
        Vector2 endSizeDelta,
        AnimationCurve curve,
        Action callback = null,
        Type type = Type.Linear)
        : base(duration, curve, callback, type)
    {
        _rect = rect;
        _startSizeDelta = startSizeDelta;
        _endSizeDelta = endSizeDelta;
    }

    protected override void Update(float time)
    {
        _rect.sizeDelta = Vector2.LerpUnclamped(
            _startSizeDelta,
            _endSizeDelta,
            _curve.Evaluate(time));
    }
}
