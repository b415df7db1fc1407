/*
 * Returns a pooled particle effect to its prefab's pool when it is disabled or its particles stop;
 * Initialize must supply that prefab first.
 */
using UnityEngine;

namespace UI.PerPlayerUI.FishingMinigame
{
    public class FishingEffect : MonoBehaviour
    {
        private FishingEffect _prefab;

        private void OnDisable()
        {
            PoolManager.Return(_prefab, this);
        }

        public void Initialize(FishingEffect prefab)
        {
            _prefab = prefab;
        }

        /// <summary>
        /// Unity calls this only when the particle system's stop action is Callback.
        /// </summary>
        private void OnParticleSystemStopped()
        {
            PoolManager.Return(_prefab, this);
        }
    }
}
