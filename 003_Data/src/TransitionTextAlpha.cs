/*
 * Fades a TextMeshPro text's alpha as a CustomTransition by rewriting its color through SetA. One
 * constructor blends between a start and end alpha. The curve-only constructor runs until the
 * curve's last key and uses the curve value as the alpha.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;

public class TransitionTextAlpha : CustomTransition
{
    private readonly TMP_Text _text;
    private readonly float _startAlpha;
    private readonly float _endAlpha;

    public TransitionTextAlpha(TMP_Text text, AnimationCurve curve, Action callback = null, Type type = Type.Linear) : base(curve.keys.Last().time, curve, callback, type)
    {
        _text = text;

        _curveBased = true;
    }

    public TransitionTextAlpha(TMP_Text text, float duration, float startAlpha, float endAlpha, AnimationCurve curve, Action callback = null, Type type = Type.Linear) : base(duration, curve, callback, type)
    {
        _text = text;
        _startAlpha = startAlpha;
        _endAlpha = endAlpha;
    }

    protected override void Update(float time)
    {
        // Start 1, end 0 and a curve value of 0.25 give an alpha of 0.75. Values outside 0..1 are
        // not clamped here.
        _text.color = _text.color.SetA(Mathf.LerpUnclamped(_startAlpha, _endAlpha, _curve.Evaluate(time)));
    }

    protected override void UpdateCurveBased(float time)
    {
        if (_text == null || _curve == null)
        {
            Debug.LogWarning("Cannot update UpdateCurveBased _text or _curve is null.");
            return;
        }

        _text.color = _text.color.SetA(_curve.Evaluate(time));
    }
}
