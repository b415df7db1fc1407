/*
 * Plays pooled particle effects for the fishing screen's hit results. Initialize prepares a pool
 * for each of the three effect prefabs and subscribes to the screen's perfect, base and bad
 * collect events. Each event then spawns the matching effect at effectPosition, so Initialize must
 * run before any collect event for effects to appear.
 */
using UI.PerPlayerUI.FishingMinigame;
using UnityEngine;

namespace UI.PerPlayerUI.FishingMinigame
{
    public class FishingMinigameEffects : MonoBehaviour
    {
        [SerializeField] private Transform effectPosition;
        [SerializeField] private FishingEffect perfectParticle;
        [SerializeField] private FishingEffect goodParticle;
        [SerializeField] private FishingEffect badParticle;
        [SerializeField] private int maxParticleAmount = 3;

        public void Initialize(FishingScreen screen)
        {
            PoolManager.Validate(perfectParticle, maxParticleAmount);
            PoolManager.Validate(goodParticle, maxParticleAmount);
            PoolManager.Validate(badParticle, maxParticleAmount);
            
            screen.OnPerfectCollect += OnPerfectCollect;
            // The screen's base collect is shown with the good particle.
            screen.OnBaseCollect += OnGoodCollect;
            screen.OnBadCollect += OnBadCollect;
        }

        private void OnPerfectCollect()
        {
            var particle = PoolManager.Spawn(perfectParticle);
            particle.Initialize(perfectParticle);
            SetEffect(particle.transform);
        }

        private void OnGoodCollect()
        {
            var particle = PoolManager.Spawn(goodParticle);
            particle.Initialize(goodParticle);
            SetEffect(particle.transform);
        }

        private void OnBadCollect()
        {
            var particle = PoolManager.Spawn(badParticle);
            particle.Initialize(badParticle);
            SetEffect(particle.transform);
        }


        /// <summary>
        /// Parenting first and then zeroing local position and rotation places the effect exactly
        /// at effectPosition and makes it follow that transform.
        /// </summary>
        private void SetEffect(Transform effectTransform)
        {
            effectTransform.SetParent(effectPosition);
            effectTransform.localPosition = Vector3.zero;
            effectTransform.localRotation = Quaternion.identity;
        }
    }
}
