/*
 * Runs a ProcessManager component on a GameObject and checks its coroutine, background action,
 * function and cancellable task processes, each keyed by a ProcessHandle. Frames advance only
 * through Host.Tick and Host.TickUntil. The tests rely on TickUntil returning true once its
 * condition holds within the given frame count. Every step of the Steps coroutine is written to a
 * shared log, so the tests can assert the order in which routines ran.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Rennotra.ProcessManagement;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ProcessManagerTests : EngineTest
    {
        readonly ProcessManager manager;
        readonly List<string> log = new List<string>();

        public ProcessManagerTests() => manager = new GameObject("Processes").AddComponent<ProcessManager>();

        /// <summary>
        /// Logs name1 to name-count and yields one frame after each entry.
        /// </summary>
        IEnumerator Steps(string name, int count)
        {
            for (var i = 1; i <= count; i++)
            {
                log.Add(name + i);
                yield return null;
            }
        }

        /// <summary>
        /// Two routines share one handle. Only the completion callback fires once both finish, and
        /// then the handle is forgotten. The log a1, b1, a2, b2 shows that both routines advance
        /// one step per frame, in array order.
        /// </summary>
        [Fact]
        public void RoutinesRunSideBySideToCompletion()
        {
            var handle = new ProcessHandle("two");
            bool completed = false, stopped = false;
            manager.Run(handle, new[] { Steps("a", 2), Steps("b", 2) }, () => completed = true, () => stopped = true);
            Assert.True(manager.Running(handle));

            Assert.True(Host.TickUntil(() => completed, 20));
            Assert.Equal(new[] { "a1", "b1", "a2", "b2" }, log);
            Assert.False(stopped);
            Assert.False(manager.Running(handle));
            Assert.False(manager.Contains(handle));
        }

        /// <summary>
        /// The action must run off the main thread while its completion callback runs on it. The
        /// function's result, 6 * 7 = 42, must also be delivered through its callback.
        /// </summary>
        [Fact]
        public void ActionAndFunctionCompleteOnTheMainThread()
        {
            var mainThread = Thread.CurrentThread.ManagedThreadId;
            int worker = mainThread, completeThread = -1, result = 0;
            manager.Run(new ProcessHandle("action"), () => { worker = Thread.CurrentThread.ManagedThreadId; }, () => completeThread = Thread.CurrentThread.ManagedThreadId);
            manager.Run(new ProcessHandle("function"), () => 6 * 7, value => result = value);

            // Sleeping 1 ms each frame gives the worker time to finish within the 5000-frame
            // limit.
            Assert.True(Host.TickUntil(() =>
            {
                Thread.Sleep(1);
                return completeThread != -1 && result != 0;
            }, 5000));
            Assert.NotEqual(mainThread, worker);
            Assert.Equal(mainThread, completeThread);
            Assert.Equal(42, result);
        }

        [Fact]
        public void KillStopsARunningTask()
        {
            var handle = new ProcessHandle("endless");
            var started = new ManualResetEventSlim();
            bool completed = false, stopped = false;
            // The started event makes sure the task is really running before Kill is called. The
            // loop only ends through the token.
            manager.Run(handle, token =>
            {
                started.Set();
                while (!token.IsCancellationRequested) Thread.Sleep(1);
            }, () => completed = true, () => stopped = true);
            Assert.True(started.Wait(5000));
            Assert.True(manager.Running(handle));

            // Kill calls the stop callback at once, before any tick, and removes the handle.
            manager.Kill(handle);
            Assert.True(stopped);
            Assert.False(manager.Running(handle));
            Assert.False(manager.Contains(handle));
            // Ticks five more frames to show that no completion callback arrives late.
            Host.TickUntil(() => false, 5);
            Assert.False(completed);
        }

        [Fact]
        public void KillStopsACoroutineAndANewRunReplacesTheOld()
        {
            var handle = new ProcessHandle("steps");
            var stops = 0;
            var completed = false;
            // A second Run on the same handle stops the first routine straight away, so stops is
            // 1. The log a1, b1, b2 shows that each routine runs its first step inside Run, and
            // that the single tick advanced only b.
            manager.Run(handle, Steps("a", 100), () => completed = true, () => stops++);
            manager.Run(handle, Steps("b", 100), () => completed = true, () => stops++);
            Assert.Equal(1, stops);
            Host.Tick();
            manager.Kill(handle);
            Assert.Equal(2, stops);
            Host.TickUntil(() => false, 5);
            Assert.False(completed);
            Assert.Equal(new[] { "a1", "b1", "b2" }, log);
        }
    }
}
