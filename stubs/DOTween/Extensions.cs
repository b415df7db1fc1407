// Stand-in for DOTween's extension methods: tween settings and control, and the shortcuts on Transform and uGUI components.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (Alive(t))
            {
                t.ease = ease;
                t.easeCurve = null;
            }
            return t;
        }

        /// <summary>The curve maps progress 0..1 to eased progress.</summary>
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            if (Alive(t)) t.easeCurve = animCurve;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (Alive(t) && !t.started && t.sequence == null) t.delay = Math.Max(0f, delay);
            return t;
        }

        /// <summary>loops -1: infinite.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (Alive(t) && !t.started && t.sequence == null)
            {
                t.loops = loops < 0 ? -1 : Math.Max(1, loops);
                t.loopType = loopType;
            }
            return t;
        }

        /// <summary>isIndependentUpdate: advance by unscaled time, so the tween runs while Time.timeScale is 0.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (Alive(t)) t.independentUpdate = isIndependentUpdate;
            return t;
        }

        /// <summary>The tween is killed once the GameObject is destroyed.</summary>
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween
        {
            if (Alive(t)) t.link = gameObject;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Alive(t)) t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Alive(t)) t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Alive(t)) t.onComplete = action;
            return t;
        }

        /// <summary>Runs when the tween dies: killed, or completed (auto-kill).</summary>
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Alive(t)) t.onKill = action;
            return t;
        }

        /// <summary>Plays the tween alongside the sequence's last appended tween; with nothing appended, from the start.</summary>
        public static Sequence Join(this Sequence s, Tween t)
        {
            // This stub always places the tween at time 0 of the sequence's timeline (plus the
            // tween's own delay), whatever was added before, unlike DOTween, which starts it where
            // the last tween, callback or interval added to the sequence starts.
            if (Alive(s)) s.Place(0f, t);
            return s;
        }

        static bool Alive(Tween t) => t != null && !t.killed;
    }

    public static class TweenExtensions
    {
        /// <summary>Safe on null and on tweens already dead.</summary>
        public static void Kill(this Tween t, bool complete = false) => t?.KillNow(complete);

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && !t.killed) t.playing = true;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => new ValueTweener<Vector3>(target, () => target.localScale, v => target.localScale = v, endValue, duration, Vector3.LerpUnclamped);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => DOScale(target, new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
            => new ValueTweener<Vector3>(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, Vector3.LerpUnclamped);

        /// <summary>Fast: the shortest turn to endValue. FastBeyond360: the Euler angles go straight to endValue, so whole turns are kept.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            if (mode == RotateMode.FastBeyond360)
                return new ValueTweener<Vector3>(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration, Vector3.LerpUnclamped);
            return new ValueTweener<Quaternion>(target, () => target.localRotation, q => target.localRotation = q, Quaternion.Euler(endValue), duration, Quaternion.SlerpUnclamped);
        }

        /// <summary>Swings the scale toward start + punch and back, vibrato half-swings fading out to the start scale;
        /// elasticity (0..1) is how far the swings go past the start on the other side.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            var tween = new ValueTweener<Vector3>(target, () => target.localScale, v => target.localScale = v, punch, duration,
                (start, amount, p) => start + amount * Punch(p - Mathf.Floor(p), vibrato, elasticity));
            tween.ease = Ease.Linear;
            return tween;
        }

        static float Punch(float t, int vibrato, float elasticity)
        {
            if (t <= 0f) return 0f;
            var wave = Mathf.Sin(t * Mathf.PI * Math.Max(1, vibrato));
            return (1f - t) * (wave < 0f ? wave * Mathf.Clamp01(elasticity) : wave);
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => new ValueTweener<float>(target, () => target.alpha, a => target.alpha = a, endValue, duration, Mathf.LerpUnclamped);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
            => new ValueTweener<Color>(target, () => target.color, c => target.color = c, endValue, duration, Color.LerpUnclamped);

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
            => new ValueTweener<float>(target, () => target.fillAmount, f => target.fillAmount = f, Mathf.Clamp01(endValue), duration, Mathf.LerpUnclamped);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
            => new ValueTweener<Vector2>(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, Vector2.LerpUnclamped);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
            => new ValueTweener<float>(target, () => target.anchoredPosition.y,
                y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration, Mathf.LerpUnclamped);
    }
}
