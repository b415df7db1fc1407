using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Blending helpers for engine values that have no lerp of their own.
/// </summary>
public static class Util
{
    public static class Gradient
    {
        /// <summary>
        /// A new gradient between a (t 0) and b (t 1), t clamped to 0..1. It is sampled at every
        /// colour and alpha key time of both gradients, so each key of either one is blended
        /// exactly.
        /// </summary>
        public static UnityEngine.Gradient Lerp(UnityEngine.Gradient a, UnityEngine.Gradient b, float t)
        {
            t = Mathf.Clamp01(t);

            var colorTimes = new SortedSet<float>();
            var alphaTimes = new SortedSet<float>();

            foreach (GradientColorKey key in a.colorKeys) colorTimes.Add(key.time);
            foreach (GradientColorKey key in b.colorKeys) colorTimes.Add(key.time);
            foreach (GradientAlphaKey key in a.alphaKeys) alphaTimes.Add(key.time);
            foreach (GradientAlphaKey key in b.alphaKeys) alphaTimes.Add(key.time);

            var colorKeys = new List<GradientColorKey>(colorTimes.Count);
            var alphaKeys = new List<GradientAlphaKey>(alphaTimes.Count);

            foreach (float time in colorTimes)
            {
                colorKeys.Add(new GradientColorKey(Color.Lerp(a.Evaluate(time), b.Evaluate(time), t), time));
            }

            foreach (float time in alphaTimes)
            {
                alphaKeys.Add(new GradientAlphaKey(Mathf.Lerp(a.Evaluate(time).a, b.Evaluate(time).a, t), time));
            }

            // The blend mode cannot be blended, so it switches halfway.
            var gradient = new UnityEngine.Gradient { mode = t < 0.5f ? a.mode : b.mode };
            gradient.SetKeys(colorKeys.ToArray(), alphaKeys.ToArray());
            return gradient;
        }
    }
}
