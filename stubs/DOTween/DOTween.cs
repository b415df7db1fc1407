// Stand-in for DOTween's entry point (DG.Tweening.DOTween) and enums: a small tween runner driven by the engine's frame loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode { Fast, FastBeyond360 }

    public enum LogBehaviour { Default, Verbose, ErrorsOnly }

    /// <summary>
    /// Keeps the playing tweens and advances them once per frame after Update (Host.OnUpdate), by scaled time or,
    /// with SetUpdate(true), by unscaled time. Always in safe mode: a tween whose target or link was destroyed, or
    /// whose setter throws, is killed. Tweens are never recycled, so a Kill on a finished tween does nothing.
    /// </summary>
    public static class DOTween
    {
        internal const Ease DefaultEase = Ease.OutQuad;
        static readonly List<Tween> tweens = new List<Tween>();

        static DOTween() => Host.OnUpdate += Update;

        /// <summary>Nothing to set up: the runner starts with the first tween; safe mode is always on.</summary>
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null) { }

        /// <summary>Kills every tween (their OnKill runs).</summary>
        public static void Clear(bool destroy = false)
        {
            // The destroy argument is ignored in this stub, while DOTween with destroy set to true
            // also destroys its own manager object and resets its setup.
            foreach (var tween in tweens.ToArray()) tween.KillNow(false);
            tweens.Clear();
        }

        public static Sequence Sequence() => new Sequence();

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => new ValueTweener<Vector2>(null, () => getter(), v => setter(v), endValue, duration, Vector2.LerpUnclamped);

        internal static void Register(Tween tween) => tweens.Add(tween);

        /// <summary>Kills the live tweens of a target (completing them first if asked); returns how many.</summary>
        internal static int Kill(object target, bool complete)
        {
            var killed = 0;
            foreach (var tween in tweens.ToArray())
            {
                if (tween.killed || !ReferenceEquals(tween.target, target)) continue;
                tween.KillNow(complete);
                killed++;
            }
            return killed;
        }

        static void Update()
        {
            if (tweens.Count == 0) return;
            foreach (var tween in tweens.ToArray())
            {
                if (tween.killed || tween.sequence != null) continue;
                try
                {
                    tween.Advance(tween.independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                    tween.KillNow(false);
                }
            }
            tweens.RemoveAll(t => t.killed || t.sequence != null);
        }
    }

    /// <summary>The standard easing formulas: progress t in 0..1 to eased progress (Back and Elastic overshoot).</summary>
    internal static class Easing
    {
        const float Back = 1.70158f, PI = Mathf.PI;

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * PI / 2f);
                case Ease.OutSine: return Mathf.Sin(t * PI / 2f);
                case Ease.InOutSine: return -(Mathf.Cos(PI * t) - 1f) / 2f;
                case Ease.InQuad: return In(t, 2);
                case Ease.InOutQuad: return InOut(t, 2);
                case Ease.InCubic: return In(t, 3);
                case Ease.OutCubic: return Out(t, 3);
                case Ease.InOutCubic: return InOut(t, 3);
                case Ease.InQuart: return In(t, 4);
                case Ease.OutQuart: return Out(t, 4);
                case Ease.InOutQuart: return InOut(t, 4);
                case Ease.InQuint: return In(t, 5);
                case Ease.OutQuint: return Out(t, 5);
                case Ease.InOutQuint: return InOut(t, 5);
                case Ease.InExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
                case Ease.InOutExpo:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
                case Ease.InCirc: return 1f - Mathf.Sqrt(1f - t * t);
                case Ease.OutCirc: return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.InOutCirc:
                    return t < 0.5f ? (1f - Mathf.Sqrt(1f - 4f * t * t)) / 2f : (Mathf.Sqrt(1f - (2f - 2f * t) * (2f - 2f * t)) + 1f) / 2f;
                case Ease.InElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((10f * t - 10.75f) * (2f * PI / 3f));
                case Ease.OutElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return Mathf.Pow(2f, -10f * t) * Mathf.Sin((10f * t - 0.75f) * (2f * PI / 3f)) + 1f;
                case Ease.InOutElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    var s = Mathf.Sin((20f * t - 11.125f) * (2f * PI / 4.5f));
                    return t < 0.5f ? -Mathf.Pow(2f, 20f * t - 10f) * s / 2f : Mathf.Pow(2f, -20f * t + 10f) * s / 2f + 1f;
                case Ease.InBack: return (Back + 1f) * t * t * t - Back * t * t;
                case Ease.OutBack: return 1f + (Back + 1f) * Mathf.Pow(t - 1f, 3f) + Back * Mathf.Pow(t - 1f, 2f);
                case Ease.InOutBack:
                    const float b = Back * 1.525f;
                    return t < 0.5f
                        ? 4f * t * t * ((b + 1f) * 2f * t - b) / 2f
                        : ((2f * t - 2f) * (2f * t - 2f) * ((b + 1f) * (2f * t - 2f) + b) + 2f) / 2f;
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
                default: return Out(t, 2);
            }
        }

        static float In(float t, int power) => Mathf.Pow(t, power);
        static float Out(float t, int power) => 1f - Mathf.Pow(1f - t, power);
        static float InOut(float t, int power) => t < 0.5f ? Mathf.Pow(2f, power - 1) * Mathf.Pow(t, power) : 1f - Mathf.Pow(2f - 2f * t, power) / 2f;

        static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) return n * (t -= 1.5f / d) * t + 0.75f;
            if (t < 2.5f / d) return n * (t -= 2.25f / d) * t + 0.9375f;
            return n * (t -= 2.625f / d) * t + 0.984375f;
        }
    }
}
