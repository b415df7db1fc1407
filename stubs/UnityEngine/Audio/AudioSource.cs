// Stand-in for UnityEngine.AudioSource and AudioListener (engine audio): a source holds its values; playing is a flag that runs out with the clip's length.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioBehaviour : Behaviour
    {
    }

    public class AudioListener : AudioBehaviour
    {
    }

    public class AudioSource : AudioBehaviour
    {
        /// <summary>Runtime state; not serialized, so a clone starts silent.</summary>
        class Playback
        {
            public bool playing, paused;
            public double position;
            public float delay;
            public readonly List<float> oneShots = new List<float>();
        }

        static readonly List<AudioSource> sounding = new List<AudioSource>();
        static bool hooked;

        Playback playback;
        Playback State => playback ??= new Playback();

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float maxDistance { get; set; } = 500f;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying => !State.paused && (State.playing || State.oneShots.Count > 0);

        /// <summary>The play position in samples of the clip.</summary>
        public int timeSamples
        {
            get => clip == null ? 0 : (int)(State.position * clip.frequency);
            set => State.position = clip == null || clip.frequency <= 0 ? 0d : (double)Mathf.Max(0, value) / clip.frequency;
        }

        /// <summary>Plays the clip from timeSamples (from the start when it was already playing); a disabled source or one without a clip does not play.</summary>
        public void Play() => Begin(0f);

        public void PlayDelayed(float delay) => Begin(Mathf.Max(0f, delay));

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !isActiveAndEnabled) return;
            State.oneShots.Add(clip.length);
            Listen();
        }

        public void Stop()
        {
            var state = State;
            state.playing = state.paused = false;
            state.position = 0d;
            state.delay = 0f;
            state.oneShots.Clear();
        }

        /// <summary>Only a sounding source pauses.</summary>
        public void Pause()
        {
            if (State.playing || State.oneShots.Count > 0) State.paused = true;
        }

        public void UnPause() => State.paused = false;

        void Begin(float delay)
        {
            if (clip == null || !isActiveAndEnabled) return;
            var state = State;
            if (state.playing && !state.paused) state.position = 0d;
            state.playing = true;
            state.paused = false;
            state.delay = delay;
            Listen();
        }

        void Listen()
        {
            if (!hooked)
            {
                hooked = true;
                Host.OnUpdate += AdvanceAll;
            }
            if (!sounding.Contains(this)) sounding.Add(this);
        }

        /// <summary>Each frame: playing sources move on by the frame's real time and stop at the clip's end unless they loop.</summary>
        static void AdvanceAll()
        {
            foreach (var source in sounding.ToArray())
            {
                if (source == null || !source.isActiveAndEnabled) source.Stop();
                else source.Advance(Time.unscaledDeltaTime);
                if (source == null || !source.State.playing && source.State.oneShots.Count == 0) sounding.Remove(source);
            }
        }

        void Advance(float deltaTime)
        {
            var state = State;
            if (state.paused) return;
            var rate = Mathf.Abs(pitch);
            for (var i = state.oneShots.Count - 1; i >= 0; i--)
            {
                state.oneShots[i] -= deltaTime * rate;
                if (state.oneShots[i] <= 0f) state.oneShots.RemoveAt(i);
            }
            if (!state.playing) return;
            if (state.delay > 0f)
            {
                state.delay -= deltaTime;
                if (state.delay > 0f) return;
                deltaTime = -state.delay;
                state.delay = 0f;
            }
            var length = clip == null ? 0d : clip.length;
            state.position += deltaTime * rate;
            if (state.position < length) return;
            if (loop && length > 0d) state.position %= length;
            else
            {
                state.playing = false;
                state.position = 0d;
            }
        }
    }
}
