/*
 * Blends a UI Graphic's color from a start color to an end color, using the curve's value at each
 * time step.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TransitionGraphicColor : CustomTransition
{
    private readonly Graphic _graphic;
    private readonly Color _startColor;
    private readonly Color _endColor;

    public TransitionGraphicColor(Graphic graphic, float duration, Color startColor, Color endColor, AnimationCurve curve, Action callback = null, Type type = Type.Linear) : base(duration, curve, callback, type)
    {
        _graphic = graphic;
        _startColor = startColor;
        _endColor = endColor;
    }

    protected override void Update(float time)
    {
        // Color.Lerp clamps its factor, so curve values above 1 hold the end color and values
        // below 0 hold the start color.
        _graphic.color = Color.Lerp(_startColor, _endColor, _curve.Evaluate(time));
    }
}
