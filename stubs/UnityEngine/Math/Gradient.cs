// Stand-in for UnityEngine.Gradient, GradientColorKey, GradientAlphaKey and GradientMode (engine math): colour and alpha keys with Evaluate.
using System;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1,
        PerceptualBlend = 2
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode = GradientMode.Blend;

        /// <summary>A copy of the colour keys, in time order.</summary>
        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set => m_ColorKeys = Sorted(value, k => k.time);
        }

        /// <summary>A copy of the alpha keys, in time order.</summary>
        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set => m_AlphaKeys = Sorted(value, k => k.time);
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        /// <summary>
        /// Colour at time: rgb from the colour keys, alpha from the alpha keys. Blend interpolates
        /// linearly between neighbouring keys (PerceptualBlend is treated the same); Fixed takes the
        /// next key at or after time.
        /// </summary>
        public Color Evaluate(float time)
        {
            int ci = Segment(m_ColorKeys.Length, i => m_ColorKeys[i].time, time, out float ct);
            int ai = Segment(m_AlphaKeys.Length, i => m_AlphaKeys[i].time, time, out float at);
            Color color = Color.white;
            if (ci >= 0)
            {
                Color c0 = m_ColorKeys[ci].color;
                Color c1 = m_ColorKeys[Math.Min(ci + 1, m_ColorKeys.Length - 1)].color;
                color = Color.LerpUnclamped(c0, c1, ct);
            }
            float alpha = 1f;
            if (ai >= 0)
            {
                float a0 = m_AlphaKeys[ai].alpha;
                float a1 = m_AlphaKeys[Math.Min(ai + 1, m_AlphaKeys.Length - 1)].alpha;
                alpha = a0 + (a1 - a0) * at;
            }
            return new Color(color.r, color.g, color.b, alpha);
        }

        // Index of the key that starts the segment holding time, and the blend factor within it (-1 with no keys).
        private int Segment(int count, Func<int, float> timeOf, float time, out float t)
        {
            t = 0f;
            if (count == 0)
            {
                return -1;
            }
            if (time <= timeOf(0))
            {
                return 0;
            }
            if (time >= timeOf(count - 1))
            {
                return count - 1;
            }
            int i = 0;
            while (timeOf(i + 1) < time)
            {
                i++;
            }
            if (mode == GradientMode.Fixed)
            {
                t = 1f;
                return i;
            }
            float t0 = timeOf(i);
            float t1 = timeOf(i + 1);
            t = t1 > t0 ? (time - t0) / (t1 - t0) : 1f;
            return i;
        }

        private static T[] Sorted<T>(T[] keys, Func<T, float> timeOf)
        {
            T[] copy = keys != null ? (T[])keys.Clone() : new T[0];
            Array.Sort(copy, (a, b) => timeOf(a).CompareTo(timeOf(b)));
            return copy;
        }
    }
}
