// Stand-in for UnityEngine.Playables.PlayableDirector and PlayableAsset (engine timeline playback): the director plays its asset by the clock and stops at the asset's end.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public abstract class PlayableAsset : ScriptableObject
    {
        /// <summary>How long the asset plays; endless unless the asset says otherwise.</summary>
        public virtual double duration => double.PositiveInfinity;
    }

    public class PlayableDirector : Behaviour
    {
        /// <summary>Runtime state; not serialized, so a clone starts stopped.</summary>
        class Playback
        {
            public bool playing;
            public double time;
            public readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        }

        static readonly List<PlayableDirector> running = new List<PlayableDirector>();
        static bool hooked;

        Playback playback;
        Playback State => playback ??= new Playback();

        public PlayableAsset playableAsset { get; set; }

        public event Action<PlayableDirector> stopped;

        /// <summary>Binds the value to the track (or other key) of the asset.</summary>
        public void SetGenericBinding(Object key, Object value)
        {
            if (key == null) return;
            State.bindings[key] = value;
        }

        /// <summary>Starts the asset from the beginning (or goes on if it is playing); with no asset nothing plays.</summary>
        public void Play()
        {
            if (playableAsset == null || State.playing) return;
            State.playing = true;
            State.time = 0d;
            if (!hooked)
            {
                hooked = true;
                Host.OnUpdate += AdvanceAll;
            }
            running.Add(this);
        }

        /// <summary>Each frame: playing directors move on by game time and stop, raising stopped, at the asset's end.</summary>
        static void AdvanceAll()
        {
            foreach (var director in running.ToArray())
            {
                var state = director.State;
                if (director == null || !state.playing)
                {
                    running.Remove(director);
                    continue;
                }
                if (!director.isActiveAndEnabled) continue;
                state.time += Time.deltaTime;
                if (director.playableAsset != null && state.time < director.playableAsset.duration) continue;
                state.playing = false;
                state.time = 0d;
                running.Remove(director);
                director.stopped?.Invoke(director);
            }
        }
    }
}
