/*
 * Two serializable UnityEvent hooks, onStart and onEnd, for one effect.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Managers.Effect
{
    [System.Serializable]
    public struct EffectEvents
    {
        public UnityEvent onStart;
        public UnityEvent onEnd;
    }
}
