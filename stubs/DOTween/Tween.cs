// Stand-in for DOTween's tween types (DG.Tweening.Tween, Tweener, Sequence): timeline, easing, loops and callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// A tween's timeline: the delay, then loops of duration seconds. It starts (OnStart, then the start values
    /// are read) on its first update after the delay; each update hands the eased progress to Apply.
    /// </summary>
    public abstract class Tween
    {
        internal float duration, delay, delayElapsed, position, insertTime;
        internal int loops = 1, completedLoops;
        internal LoopType loopType;
        internal Ease ease = DOTween.DefaultEase;
        internal AnimationCurve easeCurve;
        internal bool independentUpdate, autoKill = true, playing = true, started, complete, killed;
        internal object target;
        internal GameObject link;
        internal Sequence sequence;
        internal TweenCallback onStart, onUpdate, onStepComplete, onComplete, onKill;

        internal Tween() => DOTween.Register(this);

        internal float FullDuration => duration <= 0f ? 0f : loops < 0 ? float.PositiveInfinity : duration * loops;

        /// <summary>Safe mode: a destroyed target or linked GameObject ends the tween instead of being touched.</summary>
        internal bool TargetLost => (target is UnityEngine.Object o && o == null) || (!ReferenceEquals(link, null) && link == null);

        /// <summary>Reads the values the tween starts from.</summary>
        internal abstract void Startup();

        /// <summary>Sets the values for progress p: 0 is the start, 1 the end (eases may overshoot; incremental loops add whole steps).</summary>
        internal abstract void Apply(float p);

        internal void Advance(float deltaTime)
        {
            if (killed || !playing || complete) return;
            if (TargetLost)
            {
                KillNow(false);
                return;
            }
            if (delayElapsed < delay)
            {
                delayElapsed += deltaTime;
                if (delayElapsed < delay) return;
                deltaTime = delayElapsed - delay;
            }
            Goto(position + deltaTime);
        }

        /// <summary>Moves to a time after the delay, firing the callbacks that are due.</summary>
        internal void Goto(float to)
        {
            if (!started)
            {
                started = true;
                Fire(onStart);
                if (killed) return;
                Startup();
            }
            var total = FullDuration;
            var done = to >= total;
            position = done ? total : Math.Max(0f, to);
            int loop;
            float t;
            if (done)
            {
                loop = loops < 0 ? 0 : loops - 1;
                t = 1f;
            }
            else
            {
                loop = (int)(position / duration);
                t = position / duration - loop;
            }
            for (; completedLoops < loop && !killed; completedLoops++) Fire(onStepComplete);
            if (killed) return;
            Apply(Progress(loop, t));
            Fire(onUpdate);
            if (!done || killed) return;
            complete = true;
            completedLoops++;
            Fire(onStepComplete);
            Fire(onComplete);
            if (autoKill && sequence == null) KillNow(false);
        }

        float Progress(int loop, float t)
        {
            if (loopType == LoopType.Yoyo && loop % 2 == 1) return Evaluate(1f - t);
            return loopType == LoopType.Incremental ? loop + Evaluate(t) : Evaluate(t);
        }

        float Evaluate(float t) => easeCurve != null ? easeCurve.Evaluate(t) : Easing.Evaluate(ease, t);

        /// <summary>Ends the tween (completing it first if asked and it can complete); OnKill runs once.</summary>
        internal void KillNow(bool completeFirst)
        {
            if (killed) return;
            if (completeFirst && !complete && !float.IsPositiveInfinity(FullDuration))
            {
                delayElapsed = delay;
                Goto(FullDuration);
                if (killed) return;
            }
            killed = true;
            OnKilled();
            Fire(onKill);
        }

        internal virtual void OnKilled() { }

        /// <summary>Safe mode: an exception in a callback is logged and the tween goes on.</summary>
        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener() { }
    }

    /// <summary>Tweens one value from what the getter gives at start to endValue; lerp is unclamped.</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        readonly Func<T> getter;
        readonly Action<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly T endValue;
        T startValue;

        internal ValueTweener(object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
        }

        internal override void Startup() => startValue = getter();
        internal override void Apply(float p) => setter(lerp(startValue, endValue, p));
    }

    /// <summary>Plays its tweens on one timeline (linear ease by default); killing it kills them.</summary>
    public sealed class Sequence : Tween
    {
        readonly List<Tween> children = new List<Tween>();

        internal Sequence() => ease = Ease.Linear;

        /// <summary>Puts the tween at a time of the timeline (plus its own delay); a sequence that started takes no more.</summary>
        internal void Place(float at, Tween tween)
        {
            if (tween == null || tween == this || tween.killed || tween.sequence != null || started) return;
            tween.sequence = this;
            if (tween.loops < 0) tween.loops = 1;
            tween.insertTime = at + tween.delay;
            children.Add(tween);
            duration = Math.Max(duration, tween.insertTime + tween.FullDuration);
        }

        internal override void Startup() { }

        internal override void Apply(float p)
        {
            var time = p * duration;
            foreach (var child in children.ToArray())
            {
                if (child.killed || child.complete || (!child.started && time < child.insertTime)) continue;
                if (child.TargetLost) child.KillNow(false);
                else child.Goto(time - child.insertTime);
            }
        }

        internal override void OnKilled()
        {
            foreach (var child in children.ToArray()) child.KillNow(false);
        }
    }
}
