// Stand-in for DOTween Pro's DOTweenAnimation component: builds one tween from the settings it holds, on its target or its own object,
// and invokes its onComplete event (a scene's links) when that tween completes.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        public enum AnimationType { None, Move, LocalMove, Rotate, LocalRotate, Scale, Color, Fade }

        public AnimationType animationType;
        /// <summary>The component tweened; when empty, this object's transform, CanvasGroup or Graphic.</summary>
        public Component target;
        public float duration = 1f;
        public float delay;
        public Ease easeType = Ease.OutQuad;
        public AnimationCurve easeCurve;
        public int loops = 1;
        public LoopType loopType;
        public bool isIndependentUpdate;
        public bool autoPlay = true;
        public bool autoKill = true;
        public float endValueFloat;
        public Vector3 endValueV3;
        public Color endValueColor = Color.white;
        public UnityEvent onComplete = new UnityEvent();
        public Tween tween;

        private void Start()
        {
            if (tween == null) CreateTween(false, autoPlay);
        }

        /// <summary>Builds the tween (rebuilding a live one only if regenerateIfExists); it plays at once only if autoPlay and andPlay.</summary>
        public void CreateTween(bool regenerateIfExists = false, bool andPlay = true)
        {
            if (tween != null && !tween.killed)
            {
                if (!regenerateIfExists) return;
                tween.KillNow(false);
            }
            tween = Build();
            if (tween == null) return;
            tween.SetDelay(delay).SetLoops(loops, loopType).SetUpdate(isIndependentUpdate);
            // Any non-null curve overrides easeType in this stub, while DOTween Pro applies
            // easeCurve only when easeType is its custom-curve ease.
            if (easeCurve != null) tween.SetEase(easeCurve);
            else tween.SetEase(easeType);
            tween.autoKill = autoKill;
            tween.OnComplete(() => onComplete?.Invoke());
            tween.playing = autoPlay && andPlay;
        }

        public void DOPlay() => tween.Play();

        public void DOKill()
        {
            tween.Kill();
            tween = null;
        }

        Tween Build()
        {
            var targetTransform = target != null ? target.transform : transform;
            switch (animationType)
            {
                case AnimationType.Move:
                    return new ValueTweener<Vector3>(targetTransform, () => targetTransform.position, v => targetTransform.position = v,
                        endValueV3, duration, Vector3.LerpUnclamped);
                case AnimationType.LocalMove: return targetTransform.DOLocalMove(endValueV3, duration);
                case AnimationType.Rotate:
                    return new ValueTweener<Quaternion>(targetTransform, () => targetTransform.rotation, q => targetTransform.rotation = q,
                        Quaternion.Euler(endValueV3), duration, Quaternion.SlerpUnclamped);
                case AnimationType.LocalRotate: return targetTransform.DOLocalRotate(endValueV3, duration);
                case AnimationType.Scale: return targetTransform.DOScale(endValueV3, duration);
                case AnimationType.Color:
                    // Only a Graphic can be colored or faded in this stub, so other targets give
                    // no tween, while DOTween Pro's component also tweens targets such as a
                    // SpriteRenderer.
                    var colored = target as Graphic ?? GetComponent<Graphic>();
                    return colored == null ? null : colored.DOColor(endValueColor, duration);
                case AnimationType.Fade:
                    var group = target as CanvasGroup ?? GetComponent<CanvasGroup>();
                    if (group != null) return group.DOFade(endValueFloat, duration);
                    var graphic = target as Graphic ?? GetComponent<Graphic>();
                    if (graphic == null) return null;
                    return new ValueTweener<float>(graphic, () => graphic.color.a,
                        a => { var c = graphic.color; c.a = a; graphic.color = c; }, endValueFloat, duration, Mathf.LerpUnclamped);
                default: return null;
            }
        }
    }
}
