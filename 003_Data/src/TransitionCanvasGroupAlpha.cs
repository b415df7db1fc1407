/*
 * Fades a CanvasGroup's alpha as a CustomTransition. It either blends from a start alpha to an end
 * alpha by the curve value or, in UpdateCurveBased, takes the curve value directly as the alpha.
 */
using System;
using UnityEngine;

public class TransitionCanvasGroupAlpha : CustomTransition
{
    private readonly CanvasGroup _canvasGroup;
    private readonly float _startAlpha;
    private readonly float _endAlpha;

    public TransitionCanvasGroupAlpha(
        CanvasGroup canvasGroup,
        float duration,
        float startAlpha,
        float endAlpha,
        AnimationCurve curve,
        Action callback = null,
        Type type = Type.Linear)
        : base(duration, curve, callback, type)
    {
        _canvasGroup = canvasGroup;
        _startAlpha = startAlpha;
        _endAlpha = endAlpha;
    }

    protected override void Update(float time)
    {
        // The unclamped lerp lets curve values below 0 or above 1 go past the endpoints: start 0,
        // end 0.5 and a value of 1.4 compute 0.7.
        _canvasGroup.alpha = _canvasGroup.alpha = Mathf.LerpUnclamped(_startAlpha, _endAlpha, _curve.Evaluate(time));
    }

    protected override void UpdateCurveBased(float time)
    {
        if (_canvasGroup == null || _curve == null)
        {
            Debug.LogWarning("Cannot update UpdateCurveBased _canvasGroup or _curve is null.");
            return;
        }

        _canvasGroup.alpha = _canvasGroup.alpha = _curve.Evaluate(time);
    }
}
