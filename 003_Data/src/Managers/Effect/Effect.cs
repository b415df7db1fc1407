/*
 * Serializable effect setup: a GameObject with its delay and duration, plus settings and start and
 * end events, grouped under inspector headers.
 */
using UnityEngine;

namespace Managers.Effect
{
    [System.Serializable]
    public struct Effect
    {
        [Header("Particle System")]
        public GameObject effect;
        public float delay;
        public float duration;

        [Header("Settings")]
        public EffectSettings settings;

        [Header("Events")]
        public EffectEvents events;
    }
}
