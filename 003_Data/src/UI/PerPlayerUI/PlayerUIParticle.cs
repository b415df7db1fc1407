/*
 * Animates pooled UI images that fly across a canvas toward a target transform. Each spawn turns
 * the start and target positions into anchored canvas positions, gives the particle a random first
 * push, and runs ParticleSequence as a coroutine on this component. SpawnParticleCircle spaces
 * several such sequences out in real time and hands the completion callback to the last one only.
 * All timing uses unscaled time, so particles keep moving while Time.timeScale is zero.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.Mathf;
using static UnityEngine.Random;

namespace UI.PerPlayerUI
{
    public class PlayerUIParticle : MonoBehaviour
    {
        [SerializeField] private Camera uiCamera;
        [SerializeField] private Image particlePrefab;
        [SerializeField] private RectTransform particleHolder;
        [SerializeField] private RectTransform canvasRect;

        /// <summary>
        /// Exposed so callers can convert their own positions into this canvas with the same camera
        /// and rect.
        /// </summary>
        public Camera Camera => uiCamera;
        public RectTransform CanvasRect => canvasRect;
        
        /// <summary>
        /// The start is already in this canvas's anchored space. The target is projected from
        /// settings.target through uiCamera, and the first velocity has a random direction and a
        /// length of at most settings.force.
        /// </summary>
        public void SpawnParticle(ParticleSettings settings, Vector2 startAnchoredPosition, Action onComplete = null)
        {
            var targetPosition = CanvasExt.WorldToCanvas(settings.target.position, uiCamera, canvasRect);
            StartCoroutine(ParticleSequence(settings, startAnchoredPosition, targetPosition, insideUnitCircle * settings.force, onComplete));
        }
        
        /// <summary>
        /// Use this overload when the start is a world position seen by a different camera. That
        /// camera projects the start, while the target still goes through uiCamera.
        /// </summary>
        public void SpawnParticle(ParticleSettings settings, Vector3 startWorldPosition, Camera camera, Action onComplete = null)
        {
            var startAnchoredPosition = CanvasExt.WorldToCanvas(startWorldPosition, camera, canvasRect);
            var targetPosition = CanvasExt.WorldToCanvas(settings.target.position, uiCamera, canvasRect);
            StartCoroutine(ParticleSequence(settings, startAnchoredPosition, targetPosition, insideUnitCircle * settings.force, onComplete));
        }
        
        public void SpawnParticleCircle(ParticleSettings settings, int amount, Vector2 startAnchoredPosition, float spacing = 0.015f, Action onUpdate = null, Action onComplete = null)
        {
            StartCoroutine(Step());
            return;
            
            // Spawns amount - 1 particles: amount - 2 in the loop and one final one, so amount 5
            // gives three plus one. With amount 2 or less, only the final particle spawns. The
            // target is sampled once, so a target that moves during the burst is not followed.
            IEnumerator Step()
            {
                // One wait object is reused between spawns, and realtime waits keep the spacing
                // while the game is paused.
                var waitForSeconds = new WaitForSecondsRealtime(spacing);
                var targetPosition = CanvasExt.WorldToCanvas(settings.target.position, uiCamera, canvasRect);
                for (var i = 0; i < amount - 2; i++)
                {
                    StartCoroutine(ParticleSequence(settings, startAnchoredPosition, targetPosition, insideUnitCircle * settings.force, onUpdate));
                    yield return waitForSeconds;
                }

                // Combining the delegates gives onUpdate and then onComplete to the last particle
                // only, so onComplete fires once, at that particle's callback point. If both are
                // null, the combination is null.
                StartCoroutine(ParticleSequence(settings, startAnchoredPosition, targetPosition, insideUnitCircle * settings.force, onUpdate + onComplete));
            }
        }

        /// <summary>
        /// Runs in two phases: a free drift for settings.delay seconds, then a flight of
        /// settings.duration seconds to the target. After the flight the image goes back to the
        /// pool.
        /// </summary>
        public IEnumerator ParticleSequence(ParticleSettings settings, Vector2 startAnchoredPosition, Vector2 targetAnchoredPosition, Vector2 velocity, Action callback = null)
        {
            SoundManager.I.UIParticleSpawn();
            
            var particle = PoolManager.Spawn(particlePrefab, 1, 1);
            var particleRect = particle.rectTransform;

            particle.sprite = settings.sprite;
            particleRect.SetParent(particleHolder);
            // Rotation and scale are set after parenting, so the image starts upright and at unit
            // size inside particleHolder whatever its previous parent was.
            particleRect.localEulerAngles = Vector3.zero;
            particleRect.localScale = Vector3.one;
            particleRect.anchoredPosition3D = startAnchoredPosition;

            var t = 0f;
            while (t < settings.delay)
            {
                t += Time.unscaledDeltaTime;

                // Velocity is in anchored units per frame and shrinks by damping times the frame
                // time. For example, damping 5 at 0.02 s removes 10% each frame.
                velocity -= velocity * settings.damping * Time.unscaledDeltaTime;
                particleRect.anchoredPosition += velocity;
                
                yield return null;
            }

            var targetScale = new Vector3(settings.targetScale, settings.targetScale, settings.targetScale);
            // A curve's length is the time of its last key, so t from 0 to 1 is stretched over the
            // whole curve. A curve whose last key is at 2 is sampled at t * 2.
            var velocityDuration = settings.velocityCurve[settings.velocityCurve.length - 1].time;
            var scaleDuration = settings.scaleCurve[settings.scaleCurve.length - 1].time;
            // With a callback, the callback fires once t passes 1 - callbackOffset, so an offset
            // of 0.2 fires it at 80% of the flight. Without one, the land sound still plays on the
            // frame where t reaches 1.
            var callbackTime = callback == null ? 1f : 1f - settings.callbackOffset;

            t = 0;
            var callbackInvoked = false;
            while (t < 1f)
            {
                t += Time.unscaledDeltaTime / settings.duration;
                
                velocity -= velocity * settings.damping * Time.unscaledDeltaTime;

                // The velocity curve's value is the fraction of the remaining distance to the
                // target covered on this frame.
                var newPosition = Vector2.Lerp(particleRect.anchoredPosition, targetAnchoredPosition, settings.velocityCurve.Evaluate(t * velocityDuration));

                // Blending the drifted position with the curve position by t hands control from
                // the leftover velocity to the curve, so at t = 1 the particle sits at
                // newPosition.
                particleRect.anchoredPosition = Vector2.Lerp(particleRect.anchoredPosition + velocity, newPosition, t);
                
                particleRect.localScale = Vector3.Lerp(Vector3.one, targetScale, settings.scaleCurve.Evaluate(t * scaleDuration));

                if (t >= callbackTime && !callbackInvoked)
                {
                    callbackInvoked = true;
                    SoundManager.I.UIParticleLand();
                    callback?.Invoke();
                }
                
                yield return null;
            }
            
            // The image goes back to the pool only after the loop. A coroutine stopped earlier,
            // for example by deactivating this GameObject, never reaches this line.
            PoolManager.Return(particlePrefab, particle);
        }
    }
}
