// Stand-in for the engine's player loop: the host (start/, tests) calls Tick to run one frame, as Unity does each frame.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static class Host
    {
        static readonly FrameSynchronizationContext context = new FrameSynchronizationContext();

        /// <summary>Called once per frame after Update by the libraries that the engine drives (tweens).</summary>
        internal static event Action OnUpdate, OnLateUpdate, OnFixedUpdate;

        static readonly System.Collections.Generic.List<Action> nextFrame = new System.Collections.Generic.List<Action>();

        /// <summary>Runs the action at the start of the next frame: how the engine completes its asynchronous operations.</summary>
        internal static void NextFrame(Action action) => nextFrame.Add(action);

        /// <summary>Installs the main-thread synchronization context on the calling thread, as the engine's main thread has it.</summary>
        public static void EnsureContext()
        {
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>Runs one frame of deltaTime seconds (unscaled): Start, FixedUpdate, Update, coroutines, LateUpdate, then the frame's destroys; keys pressed or released are new until the frame ends.</summary>
        public static void Tick(float deltaTime = 1f / 60f)
        {
            EnsureContext();
            Time.Advance(deltaTime);

            var due = nextFrame.ToArray();
            nextFrame.Clear();
            foreach (var action in due)
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }

            foreach (var behaviour in Lifecycle.Behaviours.ToArray())
            {
                if (behaviour.started || !behaviour.awoken || !behaviour.isActiveAndEnabled || Lifecycle.Doomed(behaviour)) continue;
                behaviour.started = true;
                Messages.Send(behaviour, "Start");
            }

            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Send("FixedUpdate");
                OnFixedUpdate?.Invoke();
                Coroutines.Resume(Coroutines.IsFixedPhase);
            }

            context.RunPosted();
            Send("Update");
            Invocations.Run();
            Coroutines.Resume(Coroutines.IsUpdatePhase);
            OnUpdate?.Invoke();
            Send("LateUpdate");
            OnLateUpdate?.Invoke();
            Coroutines.Resume(Coroutines.IsEndOfFramePhase);
            Lifecycle.ProcessDestroys();
            Input.EndFrame();
        }

        /// <summary>Runs frames until the condition holds; false if it still doesn't after maxFrames.</summary>
        public static bool TickUntil(Func<bool> condition, int maxFrames = 10000, float deltaTime = 1f / 60f)
        {
            for (var i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Tick(deltaTime);
            }
            return condition();
        }

        /// <summary>Destroys every object and forgets all engine state: a fresh start for the next test or run.</summary>
        public static void Reset()
        {
            EnsureContext();
            Lifecycle.DestroyAll();
            Coroutines.Clear();
            Invocations.Clear();
            nextFrame.Clear();
            SceneManagement.SceneManager.Reset();
            Time.Reset();
            PlayerPrefs.DeleteAll();
            Application.hasQuit = false;
            RenderingState.Reset();
            Input.Reset();
            InputSystem.InputSystem.Reset();
            DG.Tweening.DOTween.Clear();
            Steamworks.SteamClientStandIn.LogOff();
        }

        static void Send(string message)
        {
            foreach (var behaviour in Lifecycle.Behaviours.ToArray())
                if (behaviour.started && behaviour.isActiveAndEnabled && !Lifecycle.Doomed(behaviour))
                    Messages.Send(behaviour, message);
        }

        sealed class FrameSynchronizationContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Current == this)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                Post(s => { d(s); done.Set(); }, state);
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;

            public void RunPosted()
            {
                for (var count = posted.Count; count > 0 && posted.TryDequeue(out var work); count--)
                {
                    try
                    {
                        work.callback(work.state);
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                    }
                }
            }
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Grows only by the deltaTime passed to Tick, unlike Unity, where it reads the real clock
        /// whatever frames run.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static double timeAsDouble => time;
        /// <summary>
        /// Same as time here, so it never restarts at a scene load as it does in Unity.
        /// </summary>
        public static float timeSinceLevelLoad => time;
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        /// <summary>
        /// Simply the last deltaTime in this stub; Unity smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float unscaled)
        {
            frameCount++;
            unscaledDeltaTime = unscaled;
            deltaTime = unscaled * timeScale;
            unscaledTime += unscaled;
            realtimeSinceStartup += unscaled;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
