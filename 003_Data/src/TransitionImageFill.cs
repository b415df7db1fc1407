/*
 * Drives an Image's fillAmount as a CustomTransition. It either blends between a start and end
 * fill by the curve value, or, with the curve-only constructor, uses the curve value itself for
 * the curve's full length.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TransitionImageFill : CustomTransition
{
    private readonly Image _image;
    private readonly float _startFill;
    private readonly float _endFill;

    public TransitionImageFill(Image image, AnimationCurve curve, Action callback = null, Type type = Type.Linear) : base(curve.keys.Last().time, curve, callback, type)
    {
        _image = image;

        _curveBased = true;
    }

    public TransitionImageFill(Image image, float duration, float startFill, float endFill, AnimationCurve curve, Action callback = null, Type type = Type.Linear) : base(duration, curve, callback, type)
    {
        _image = image;
        _startFill = startFill;
        _endFill = endFill;
    }

    protected override void Update(float time)
    {
        // Mathf.Lerp clamps, so with start 0.2, end 0.8 and a curve value of 1.3 the fill stays at
        // 0.8.
        _image.fillAmount = Mathf.Lerp(_startFill, _endFill, _curve.Evaluate(time));
    }

    protected override void UpdateCurveBased(float time)
    {
        _image.fillAmount = _curve.Evaluate(time);
    }
}
