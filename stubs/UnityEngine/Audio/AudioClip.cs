// Stand-in for UnityEngine.AudioClip, AudioSettings and Audio.AudioMixer (engine audio): clips hold their sample data; the mixer keeps its parameters.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioClipLoadType
    {
        DecompressOnLoad = 0,
        CompressedInMemory = 1,
        Streaming = 2
    }

    public class AudioClip : Audio.AudioResource
    {
        [SerializeField] int sampleCount;
        [SerializeField] int channelCount = 1;
        [SerializeField] int sampleRate = 44100;
        [SerializeField] AudioClipLoadType clipLoadType;
        float[] data;
        bool loaded;

        /// <summary>Samples per channel.</summary>
        public int samples => sampleCount;
        public int channels => channelCount;
        public int frequency => sampleRate;
        public float length => sampleRate > 0 ? (float)sampleCount / sampleRate : 0f;
        public AudioClipLoadType loadType => clipLoadType;

        public bool LoadAudioData()
        {
            loaded = true;
            return true;
        }

        public bool UnloadAudioData()
        {
            loaded = false;
            return true;
        }

        /// <summary>Copies interleaved samples from offsetSamples on into data; a streamed clip cannot be read. Unwritten samples are silence.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (clipLoadType == AudioClipLoadType.Streaming) return false;
            var source = this.data ??= new float[sampleCount * channelCount];
            var start = Mathf.Max(0, offsetSamples) * channelCount;
            Array.Clear(data, 0, data.Length);
            if (start < source.Length) Array.Copy(source, start, data, 0, Math.Min(data.Length, source.Length - start));
            return true;
        }
    }

    public struct AudioConfiguration
    {
        public int dspBufferSize;
        public int sampleRate;
    }

    public sealed class AudioSettings
    {
        public delegate void AudioConfigurationChangeHandler(bool deviceWasChanged);

        // The stand-in's output device: the engine's default buffer size and rate.
        static AudioConfiguration configuration = new AudioConfiguration { dspBufferSize = 1024, sampleRate = 48000 };

        public static event AudioConfigurationChangeHandler OnAudioConfigurationChanged;

        public static AudioConfiguration GetConfiguration() => configuration;

        /// <summary>Takes the new configuration and tells the listeners, as a restart of the audio system does.</summary>
        public static bool Reset(AudioConfiguration config)
        {
            configuration = config;
            OnAudioConfigurationChanged?.Invoke(false);
            return true;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioResource : Object
    {
    }

    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        /// <summary>False (and 0) for a parameter that was never set.</summary>
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}
