// Stand-in for UnityEngine.Events: serializable events that call their persistent calls (the links a scene wires, kept apart and
// copied with the scene) and then their runtime listeners, each in the order they were added.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>A scene's link: a method of an object called by name, with the fixed argument it was given, if any.</summary>
    [Serializable]
    internal sealed class PersistentCall
    {
        internal Object target;
        internal string methodName;
        internal bool hasArgument;
        internal object argument;

        /// <summary>Like the engine, a call whose target is gone is skipped.</summary>
        internal void Invoke()
        {
            if (target == null) return;
            var count = hasArgument ? 1 : 0;
            var method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.Name == methodName && m.GetParameters().Length == count
                    && (count == 0 || argument == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(argument)));
            try
            {
                method.Invoke(target, hasArgument ? new[] { argument } : null);
            }
            catch (TargetInvocationException exception) when (exception.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
            }
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal List<Delegate> listeners = new List<Delegate>();
        List<PersistentCall> persistentCalls = new List<PersistentCall>();

        List<Delegate> Listeners => listeners ??= new List<Delegate>();
        List<PersistentCall> Persistent => persistentCalls ??= new List<PersistentCall>();

        /// <summary>
        /// The host's (or a test's) way to wire what a scene wires in the inspector: a method of an Object (call is that
        /// method, e.g. construction.Unlock), kept apart from the runtime listeners and copied with Instantiate.
        /// </summary>
        public void AddPersistentListener(UnityAction call) => AddPersistent(call, false, null);

        /// <summary>A scene's link that passes a fixed argument (e.g. gameObject.SetActive with true).</summary>
        public void AddPersistentListener<T>(UnityAction<T> call, T argument) => AddPersistent(call, true, argument);

        void AddPersistent(Delegate call, bool hasArgument, object argument)
        {
            if (!(call?.Target is Object target)) throw new ArgumentException("A persistent call is a method of an Object", nameof(call));
            Persistent.Add(new PersistentCall { target = target, methodName = call.Method.Name, hasArgument = hasArgument, argument = argument });
        }

        protected void Add(Delegate listener) => Listeners.Add(listener);

        protected void Remove(Delegate listener)
        {
            var index = Listeners.LastIndexOf(listener);
            if (index >= 0) Listeners.RemoveAt(index);
        }

        /// <summary>Calls the scene's links, then hands back the runtime listeners (as they were when Invoke began) for Invoke to call.</summary>
        protected Delegate[] InvokePersistentCalls()
        {
            var runtime = Listeners.ToArray();
            foreach (var call in Persistent.ToArray()) call.Invoke();
            return runtime;
        }

        /// <summary>Removes the runtime listeners only; the scene's links stay.</summary>
        public void RemoveAllListeners() => Listeners.Clear();
        public int GetPersistentEventCount() => Persistent.Count;
        public Object GetPersistentTarget(int index) => Persistent[index].target;
        public string GetPersistentMethodName(int index) => Persistent[index].methodName;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke()
        {
            foreach (UnityAction listener in InvokePersistentCalls()) listener();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> listener in InvokePersistentCalls()) listener(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (UnityAction<T0, T1> listener in InvokePersistentCalls()) listener(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (UnityAction<T0, T1, T2> listener in InvokePersistentCalls()) listener(arg0, arg1, arg2);
        }
    }
}
