using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Rennotra.ProcessManagement
{
    // ReSharper disable once InconsistentNaming
    public sealed class ProcessManager : MonoBehaviour
    {
        readonly Dictionary<ProcessHandle, Process> _processes = new();
        readonly object _processLock = new();
        
        [Space]
        [SerializeField]
        bool log;

        /// <summary>
        /// Use this property to schedule tasks on the Unity main thread. 
        /// </summary>
        internal static TaskScheduler MainThreadScheduler { get; private set; }

        /// <summary>
        /// Releases every handle with kill on, so all running jobs are stopped and their OnStop
        /// callbacks fire; the keys are copied first because Release removes entries.
        /// </summary>
        void OnDisable()
        {
            if (_processes.Count == 0) return;
            foreach (var handle in _processes.Keys.ToArray())
                Release(handle);
        }

        /// <summary>
        /// Must run on the main thread before any task Run, or the continuations have no scheduler
        /// to run on.
        /// </summary>
        void Awake() => MainThreadScheduler = TaskScheduler.FromCurrentSynchronizationContext();
        
        /// <summary>
        /// Run a coroutine routine with optional completion and cancellation events.
        /// </summary>
        /// <param name="handle">A handle for tracking this process</param>
        /// <param name="routine">The coroutine to run</param>
        /// <param name="onComplete">Called when the process completes (ignored on process termination)</param>
        /// <param name="onStop">Called when the process is actively terminated</param>
        public void Run(
            ProcessHandle handle, 
            IEnumerator   routine, 
            Action        onComplete = null, 
            Action        onStop     = null) 
            => Get(handle).Run(onComplete, onStop, routine);

        /// <summary>
        /// Run a multi-routine coroutine process with optional completion and cancellation events.
        /// </summary>
        /// <param name="handle">A handle for tracking this process</param>
        /// <param name="routines">An enumerable of coroutines to run</param>
        /// <param name="onComplete">Called when the process completes (ignored on process termination)</param>
        /// <param name="onStop">Called when the process is actively terminated</param>
        public void Run(
            ProcessHandle  handle,
            IEnumerator[]  routines,
            Action         onComplete = null,
            Action         onStop     = null) 
            => Get(handle).Run(onComplete, onStop, routines);

        /// <summary>
        /// Asynchronously run an action on a task with optional completion and stop events.
        /// </summary>
        /// <param name="handle">A handle for tracking this process</param>
        /// <param name="action">The action to run</param>
        /// <param name="onComplete">Called when the process completes (ignored on process termination)</param>
        /// <param name="onStop">Called when the process is actively terminated</param>
        public void Run(
            ProcessHandle  handle,
            Action         action,
            Action         onComplete = null, 
            Action         onStop     = null) 
            => Get(handle).Run(_ => action(), onComplete, onStop);

        /// <summary>
        /// Asynchronously run an action on a task with optional completion and stop events. The provided action requires the signature of
        /// an action that accepts a <see cref="CancellationToken"/> for cancellation
        /// </summary>
        /// <param name="handle">A handle for tracking this process</param>
        /// <param name="action">The action to run</param>
        /// <param name="onComplete">Called when the process completes (ignored on process termination)</param>
        /// <param name="onStop">Called when the process is actively terminated</param>
        public void Run(
            ProcessHandle             handle,
            Action<CancellationToken> action,
            Action                    onComplete = null,
            Action                    onStop     = null)
            => Get(handle).Run(action, onComplete, onStop);

        /// <summary>
        /// Run a function on a task that returns a value of the provided generic type with optional completion and stop events.
        /// </summary>
        /// <param name="handle">A handle for tracking this process</param>
        /// <param name="function">The function to run</param>
        /// <param name="onComplete">Called when the process completes (ignored on process termination)</param>
        /// <param name="onStop">Called when the process is actively terminated</param>
        public void Run<TResult>(
            ProcessHandle handle,
            Func<TResult> function,
            Action<TResult> onComplete,
            Action onStop = null)
            => Get(handle).Run(_ => function(), onComplete, onStop);

        /// <summary>
        /// Run a function on a task that returns a value of the provided generic type with optional completion and stop events. The provided action requires the signature of
        /// a function that accepts a <see cref="CancellationToken"/> argument and returns a value of this generic type. The token may be used to cancel the task and register
        /// callbacks for cancellation requests
        /// </summary>
        /// <param name="handle">A handle for tracking this process</param>
        /// <param name="function">The function to run</param>
        /// <param name="onComplete">Called when the process completes (ignored on process termination)</param>
        /// <param name="onStop">Called when the process is actively terminated</param>
        /// <typeparam name="TResult">The type of the result value</typeparam>
        public void Run<TResult>(
            ProcessHandle handle, 
            Func<CancellationToken, TResult> function,
            Action<TResult> onComplete, 
            Action onStop = null) 
            => Get(handle).Run(function, onComplete, onStop);

        /// <summary>
        /// Stop this process if running and free this tracker handle from memory
        /// </summary>
        /// <param name="handle"></param>
        public void Kill(ProcessHandle handle)
        {
            // Checking first keeps Kill from creating and tracking a new Process for an unknown
            // handle.
            if (!Contains(handle)) return;
            Get(handle).Kill();
        }

        /// <summary>
        /// Check if this process handle is being tracked
        /// </summary>
        /// <param name="handle"></param>
        /// <returns>True if handle exists in the tracker</returns>
        public bool Contains(ProcessHandle handle) => _processes.ContainsKey(handle);
        
        /// <summary>
        /// Check if the process attached to this handle is running
        /// </summary>
        /// <param name="handle"></param>
        /// <returns>True if process is running, false otherwise</returns>
        public bool Running(ProcessHandle handle) 
            => Contains(handle) && Get(handle).Running;

        /// <summary>
        /// Release the reference to a <see cref="ProcessHandle"/> allowing it to be garbage collected - has
        /// intentional <b>internal</b> access because the process manager should only have control over its own handles,
        /// not other users of it. The way to safely destroy a handle and kill its running process is to use <c>Kill</c>
        /// </summary>
        /// <param name="handle">The process to release</param>
        /// <param name="kill">If used internally indicates to NOT terminate this handle</param>
        internal void Release(ProcessHandle handle, bool kill = true)
        {
            if (handle == null ) 
                throw new Exception("Provide a valid handle to release its process");
            
            // A non-short-circuit & is used, so Remove always executes and kill only decides
            // whether the removed process is also killed.
            lock (_processLock)
                if (_processes.Remove(handle, out var process) & kill)
                    process.Kill();//Clean up the released process
        }

        Process Get(ProcessHandle handle)
        {
            if (handle == null) 
                throw new Exception("Provide a valid handle to get its process");

            lock (_processLock)
            {
                if (!_processes.TryGetValue(handle, out var process))
                {
                    // Unknown handles are registered on first use, so every Run call tracks its
                    // handle until release.
                    process = new Process(this, handle);
                    _processes.Add(handle, process);
                }
                return process;
            }
        }
    }
}
