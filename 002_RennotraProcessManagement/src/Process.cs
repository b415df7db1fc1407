using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Rennotra.ProcessManagement
{
    /// <summary>
    /// One tracked job per handle; a new Run stops whatever is running first, then starts either a
    /// coroutine sequence or a worker task.
    /// </summary>
    public sealed class Process
    {
        readonly ProcessManager _processManager;
        readonly ProcessHandle _handle;
        
        List<Coroutine> _coroutines;
        Task _task;
        Task _continuationTask;
        CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Guards _stopping so a task continuation that races Stop does not also report completion.
        /// </summary>
        readonly object _stopLock = new();
        bool _stopping;

        /// <summary>
        /// True while coroutines are registered or either task reference is still held; Stop clears
        /// both, so it is false afterwards.
        /// </summary>
        public bool Running => CoroutineRunning || TaskRunning;
        public bool CoroutineRunning => _coroutines is { Count: > 0 };
        public bool TaskRunning => _task != null || _continuationTask != null;

        public Action<object> OnComplete { get; set; }
        public Action          OnStop    { get; set; }

        public Process(ProcessManager processManager, ProcessHandle handle)
        {
            _processManager = processManager;
            _handle         = handle;
        }

        /// <summary>
        /// If running, stops the running process and releases the reference.
        /// </summary>
        public void Kill()
        {
            if (!Running) return;
            Stop();
            _processManager.Release(_handle, kill: false);
        }

        /// <summary>
        /// Start a multi-routine coroutine process with optional onComplete and onStop events
        /// </summary>
        /// <param name="onComplete">Called when this process completes (ignored on process termination)</param>
        /// <param name="onStop">Called when this process is actively terminated</param>
        /// <param name="routines">The coroutines that will all run in sequence</param>
        /// <exception cref="ArgumentException">If no routines are provided</exception>
        public void Run(
            Action                  onComplete,
            Action                  onStop,
            params IEnumerator[] routines)
        {
            if (routines == null || routines.Length == 0)
                throw new ArgumentException(
                    $"{nameof(Run)} method must be called with at least one {nameof(IEnumerator)}");

            // Stopping first fires the previous OnStop; OnComplete is cleared here so the old
            // completion handler never runs for the new job.
            Restart();
            
            if (onStop != null)      OnStop     += onStop;
            // Callbacks are added with += so they must start from null; Restart, Complete and Stop
            // reset them.
            if (onComplete != null)  OnComplete += _ => onComplete();

            _coroutines ??= new List<Coroutine>();
                
            //Start the coroutine and register the reference
            var runningCoroutine = _processManager.StartCoroutine(
                ProcessSequence(routines));
            // The sequence coroutine goes into the list too, so Stop halts it along with the
            // per-routine coroutines.
            if (runningCoroutine != null) _coroutines.Add(runningCoroutine);
        }

        /// <summary>
        /// Asynchronously run an action on a task with optional completion and stop events. Optional action arguments for cancellation token.
        /// </summary>
        /// <param name="action">The action to run</param>
        /// <param name="onComplete">Called when this process completes (ignored on process termination)</param>
        /// <param name="onStop">Called when this process is actively terminated</param>
        public void Run(
            Action<CancellationToken> action,
            Action                    onComplete,
            Action                    onStop)
        {
            Restart();
            
            if (onStop != null)     OnStop     += onStop;
            if (onComplete != null) OnComplete += _ => onComplete();
            
            _cancellationTokenSource = new CancellationTokenSource();
            // The token is passed to Task.Run as well, so a cancel issued before the task starts
            // leaves it canceled without running the action.
            _task          = Task.Run(() => action(_cancellationTokenSource.Token), _cancellationTokenSource.Token);
            // The continuation runs on the main thread scheduler, so Complete, Kill and the
            // callbacks touch Unity objects from the main thread only. It shares the token, so a
            // Stop on the main thread cancels it while it is still queued instead of waiting on it.
            _continuationTask = _task.ContinueWith(task =>
                {
                    if (task is { IsFaulted: true })
                    {
                        foreach (var ex in task.Exception!.InnerExceptions)
                        {
                            Debug.LogError($"[P] {_handle.Name} action threw an exception: {ex}");
                        }
                        // A faulted task goes through Kill, which fires OnStop but not OnComplete.
                        Kill();
                    }
                    else
                    {
                        // If Stop is already in progress, it is tearing down this job, so
                        // completion is skipped.
                        lock (_stopLock)
                            if (_stopping) return;

                        Complete();
                    }
                },
                _cancellationTokenSource.Token, TaskContinuationOptions.None, ProcessManager.MainThreadScheduler);
        }

        /// <summary>
        /// Asynchronously run a function on a task that returns a value of the provided generic type with optional completion and stop events. Optional function
        /// arguments for cancellation token.
        /// </summary>
        /// <param name="function">The function to run</param>
        /// <param name="onComplete">Called when this process completes (ignored on process termination)</param>
        /// <param name="onStop">Called when this process is actively terminated</param>
        /// <typeparam name="TResult">The type of the result value</typeparam>
        public void Run<TResult>(
            Func<CancellationToken, TResult> function,
            Action<TResult>                  onComplete,
            Action                           onStop)
        {
            Restart();
            
            if (onStop != null) OnStop     += onStop;
            if (onComplete != null) OnComplete += result => onComplete((TResult)result);
            
            _cancellationTokenSource = new CancellationTokenSource();
            _task          = Task.Run(() => function(_cancellationTokenSource.Token), _cancellationTokenSource.Token);
            _continuationTask = _task.ContinueWith(task =>
                {
                    if (task is { IsFaulted: true })
                    {
                        foreach (var ex in task.Exception!.InnerExceptions)
                        {
                            Debug.LogError($"[P] {_handle.Name} function threw an exception: {ex}");
                        }
                        Kill();
                    }
                    else
                    {
                        lock (_stopLock)
                            if (_stopping) return;
                        
                        Complete((task as Task<TResult> ).Result);
                    }
                },
                _cancellationTokenSource.Token, TaskContinuationOptions.None, ProcessManager.MainThreadScheduler);
        }

        void Complete(object result = null)
        {
            // Stop runs before OnComplete and clears the task and coroutine references; OnStop is
            // dropped first, since it is only for a job that is actively terminated.
            OnStop = null;
            Stop();
            _processManager.Release(_handle, kill: false);
            if (OnComplete == null) return;

            try
            {
                OnComplete(result);
            }
            catch (Exception exception)
            {
                Debug.LogError($"[P] {_handle.Name} -> {nameof(OnComplete)} threw an exception: {exception}");    
            }
            finally
            {
                // Cleared even when the handler throws, so the same completion is never reported
                // twice.
                OnComplete = null;
            }
        }

        void Restart()
        {
            if (!Running) return;
            Stop();
            OnComplete = null;
        }

        void Stop()
        {
            lock (_stopLock)
            {
                if (_stopping) return;
                _stopping = true;
            }

            if (_coroutines is { Count: > 0 })
            {
                foreach (var routine in _coroutines)
                    _processManager.StopCoroutine(routine);

                _coroutines.Clear();
            }

            if (_task != null)
            {
                // The using disposes the token source once Stop leaves this block, after the
                // cancel and the wait.
                using var cts = _cancellationTokenSource;
                cts.Cancel();
                try
                {
                    // Blocks the caller until the worker returns; an action that ignores the token
                    // keeps the main thread waiting until it finishes.
                    _task.Wait(); // will throw if stopped by the cancellation token
                }
                catch
                {
                    // ignored - task was canceled
                }
                _task = null;
                _cancellationTokenSource = null;
            }

            if (_continuationTask != null)
            {
                // When Stop is reached from inside the continuation itself (Complete or Kill),
                // waiting on that continuation would never return, so the wait is skipped.
                if (_continuationTask.Id != Task.CurrentId) // to avoid a possible deadlock
                {
                    try
                    {
                        _continuationTask.Wait();
                    }
                    catch (Exception ex)
                    {
                        // A continuation that Stop canceled before it ran is no fault.
                        if (!_continuationTask.IsCanceled) Debug.LogError(
                            $"[P] {_handle.Name} continuation threw an exception: {ex}");
                    }
                }
                _continuationTask = null;
            }
            
            if (OnStop != null)
            {
                try
                {
                    OnStop();
                }
                catch (Exception exception)
                {
                    Debug.LogError($"[P] {_handle.Name} -> {nameof(OnStop)} threw an exception: {exception}");    
                }
                finally
                {
                    OnStop = null;
                }
            }

            // Reset at the end so the same Process can be stopped again after a later Run.
            lock (_stopLock)
                _stopping = false;
        }

        /// <summary>
        /// All routines are started together in the same frame and run side by side; the sequence
        /// ends once every one has finished or thrown. For example, with 3 routines the counter
        /// goes 3, 2, 1, 0 before Complete is called.
        /// </summary>
        IEnumerator ProcessSequence(params IEnumerator[] routines)
        {
            var remainingRoutines = routines.Length;
            foreach (var routine in routines)
            {
                // Start each routine and capture its reference
                var runningCoroutine = _processManager.StartCoroutine(Sequentialize(routine));
                if (runningCoroutine != null)
                    _coroutines.Add(runningCoroutine);
            }

            while (remainingRoutines > 0) yield return null;
            
            Complete();
            yield break;

            IEnumerator Sequentialize(IEnumerator routine)
            {
                while (true)
                {
                    try
                    {
                        // MoveNext is wrapped so a throwing routine is logged and counted as
                        // finished instead of stalling the wait loop.
                        if (!routine.MoveNext()) break;
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"[P] {_handle.Name} coroutine threw an exception: {ex}");
                        break;
                    }
                    yield return routine.Current;
                }
                // Reached only when the routine ends or throws, not when the coroutine is stopped
                // from outside.
                remainingRoutines--; // Decrement to track routine completion
            }
        }
        
        public override string ToString() => _handle.Name;
    }
}
