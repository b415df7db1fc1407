// Stand-in for the engine's coroutine scheduler and yield instructions: runs IEnumerators across frames as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal object wait;
        internal int waitFrame;
        internal float resumeAt;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) => waitTime = time;

        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => predicate();
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            running.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        static void Step(Coroutine coroutine)
        {
            bool more;
            try
            {
                more = coroutine.routine.MoveNext();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                more = false;
            }
            if (coroutine.done) return;
            if (!more)
            {
                Finish(coroutine);
                return;
            }
            var wait = coroutine.routine.Current;
            if (wait is IEnumerator nested && !(wait is CustomYieldInstruction))
                wait = Start(coroutine.owner, nested);
            coroutine.wait = wait;
            coroutine.waitFrame = Time.frameCount;
            if (wait is WaitForSeconds seconds) coroutine.resumeAt = Time.time + seconds.seconds;
        }

        static void Finish(Coroutine coroutine)
        {
            coroutine.done = true;
            running.Remove(coroutine);
        }

        /// <summary>Resumes, in start order, the coroutines whose wait of the given phase is over.</summary>
        internal static void Resume(Func<object, bool> phase)
        {
            foreach (var coroutine in running.ToArray())
            {
                if (coroutine.done || !phase(coroutine.wait) || !Ready(coroutine)) continue;
                Step(coroutine);
            }
        }

        static bool Ready(Coroutine coroutine)
        {
            switch (coroutine.wait)
            {
                case Coroutine other: return other.done;
                case WaitForSeconds _: return Time.time >= coroutine.resumeAt;
                case CustomYieldInstruction custom: return !custom.keepWaiting;
                case AsyncOperation operation: return operation.isDone;
                case WaitForEndOfFrame _: return true;
                case WaitForFixedUpdate _: return true;
                default: return coroutine.waitFrame < Time.frameCount;
            }
        }

        internal static bool IsUpdatePhase(object wait) => !(wait is WaitForEndOfFrame) && !(wait is WaitForFixedUpdate);
        internal static bool IsEndOfFramePhase(object wait) => wait is WaitForEndOfFrame;
        internal static bool IsFixedPhase(object wait) => wait is WaitForFixedUpdate;

        internal static void Stop(MonoBehaviour owner, Coroutine coroutine)
        {
            if (coroutine == null) return;
            Finish(coroutine);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var coroutine in running.Where(c => c.owner == owner && c.routine == routine).ToArray()) Finish(coroutine);
        }

        /// <summary>
        /// Any coroutine of this owner whose routine type name contains the method name in angle
        /// brackets is stopped here, whatever overload started it. Unity's string overload of
        /// StopCoroutine stops only coroutines started with the string overload of StartCoroutine.
        /// </summary>
        internal static void StopNamed(MonoBehaviour owner, string methodName)
        {
            foreach (var coroutine in running.Where(c => c.owner == owner && c.routine.GetType().Name.Contains("<" + methodName + ">")).ToArray())
                Finish(coroutine);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var coroutine in running.Where(c => ReferenceEquals(c.owner, owner)).ToArray()) Finish(coroutine);
        }

        internal static void Clear()
        {
            foreach (var coroutine in running.ToArray()) Finish(coroutine);
        }
    }

    internal static class Invocations
    {
        class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float time, repeatRate;
        }

        static readonly List<Invocation> pending = new List<Invocation>();

        internal static void Add(MonoBehaviour owner, string method, float time, float repeatRate)
            => pending.Add(new Invocation { owner = owner, method = method, time = Time.time + time, repeatRate = repeatRate });

        internal static void Cancel(MonoBehaviour owner, string method)
            => pending.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));

        internal static bool IsInvoking(MonoBehaviour owner, string method)
            => pending.Any(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));

        internal static void Run()
        {
            foreach (var invocation in pending.ToArray())
            {
                if (invocation.time > Time.time || !pending.Contains(invocation)) continue;
                if (invocation.repeatRate > 0) invocation.time += invocation.repeatRate;
                else pending.Remove(invocation);
                if (invocation.owner == null) { pending.Remove(invocation); continue; }
                if (invocation.owner.isActiveAndEnabled || invocation.repeatRate <= 0)
                    Messages.Send(invocation.owner, invocation.method);
            }
        }

        internal static void Clear() => pending.Clear();
    }
}
