// Stand-in for UnityEngine.ParticleSystem (engine particles): holds its main settings; playing is a flag, no particles are simulated.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [SerializeField] float mainDuration = 5f;
        [SerializeField] MinMaxGradient mainStartColor = new MinMaxGradient(Color.white);
        bool playing;

        /// <summary>A view of this system's main settings: writing through it changes the system.</summary>
        public MainModule main => new MainModule(this);
        public bool isPlaying => playing;

        /// <summary>Starts this system, and with withChildren the systems below it.</summary>
        public void Play(bool withChildren = true)
        {
            foreach (var system in Systems(withChildren)) system.playing = true;
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var system in Systems(withChildren)) system.playing = false;
        }

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) => this.system = system;

            public float duration => system.mainDuration;
            public MinMaxGradient startColor { get => system.mainStartColor; set => system.mainStartColor = value; }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] float m_ConstantMin;
            [SerializeField] float m_ConstantMax;

            public MinMaxCurve(float constant)
            {
                m_ConstantMin = constant;
                m_ConstantMax = constant;
            }

            /// <summary>The value between the two constants at lerpFactor (the constant itself when both are one value).</summary>
            public float Evaluate(float time, float lerpFactor) => Mathf.Lerp(m_ConstantMin, m_ConstantMax, lerpFactor);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] Color m_Color;

            public MinMaxGradient(Color color) => m_Color = color;

            public Color color { get => m_Color; set => m_Color = value; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
