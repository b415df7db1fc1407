// Stand-in for UnityEngine.ResourceManagement.AsyncOperations: handles over an operation that the Addressables stand-in completes on a later frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    /// <summary>The shared state behind every copy of a handle; Completed listeners run once, when it finishes.</summary>
    internal sealed class HandleOperation
    {
        readonly List<(Delegate key, Action run)> listeners = new List<(Delegate, Action)>();

        internal object result;
        internal AsyncOperationStatus status;
        internal Exception exception;
        internal bool done, released;

        internal void Succeed(object value) => Finish(value, AsyncOperationStatus.Succeeded, null);
        internal void Fail(Exception error) => Finish(null, AsyncOperationStatus.Failed, error);

        void Finish(object value, AsyncOperationStatus finalStatus, Exception error)
        {
            result = value;
            status = finalStatus;
            exception = error;
            done = true;
            var due = listeners.ToArray();
            listeners.Clear();
            foreach (var listener in due)
            {
                try
                {
                    listener.run();
                }
                catch (Exception thrown)
                {
                    Debug.LogException(thrown);
                }
            }
        }

        /// <summary>Added after completion, the listener runs at once.</summary>
        internal void Listen(Delegate key, Action run)
        {
            if (done) run();
            else listeners.Add((key, run));
        }

        internal void Unlisten(Delegate key) => listeners.RemoveAll(l => l.key == key);
    }

    public struct AsyncOperationHandle : IEnumerator
    {
        internal readonly HandleOperation op;

        internal AsyncOperationHandle(HandleOperation op) { this.op = op; }

        /// <summary>A default or released handle counts as done, so polling loops end.</summary>
        public bool IsDone => op == null || op.done || op.released;
        /// <summary>
        /// This stub reports only 0 until the operation is done and 1 after, while Addressables
        /// reports partial progress as the operation runs.
        /// </summary>
        public float PercentComplete => op != null && op.done ? 1f : 0f;
        /// <summary>
        /// A default handle gives None and null here, while Addressables throws when Status or
        /// Result is read from an invalid handle.
        /// </summary>
        public AsyncOperationStatus Status => op?.status ?? AsyncOperationStatus.None;
        public object Result => op?.result;
        public Exception OperationException => op?.exception;

        public event Action<AsyncOperationHandle> Completed
        {
            add { var self = this; var listener = value; op?.Listen(value, () => listener(self)); }
            remove => op?.Unlisten(value);
        }

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal readonly HandleOperation op;

        internal AsyncOperationHandle(HandleOperation op) { this.op = op; }

        public bool IsDone => op == null || op.done || op.released;
        public float PercentComplete => op != null && op.done ? 1f : 0f;
        /// <summary>
        /// As with the non-generic handle, a default handle here gives None and default instead of
        /// throwing as Addressables does.
        /// </summary>
        public AsyncOperationStatus Status => op?.status ?? AsyncOperationStatus.None;
        public TObject Result => op?.result is TObject value ? value : default;
        public Exception OperationException => op?.exception;

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { var self = this; var listener = value; op?.Listen(value, () => listener(self)); }
            remove => op?.Unlisten(value);
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) => new AsyncOperationHandle(handle.op);

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }
}
