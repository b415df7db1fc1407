using System;
using System.Collections;
using UnityEngine;

namespace World.Kraken
{
    /// <summary>
    /// A piece that breaks off and flies free: Activate hands it to physics with a small push, keeps
    /// it for a while, shrinks it away and then hides or destroys it. Deactivate puts it back to its
    /// whole state: full scale, visible, physics off.
    /// </summary>
    public class Gib : LevelElement
    {
        [SerializeField] private Rigidbody body;
        [SerializeField] private Collider[] colliders = Array.Empty<Collider>();
        [SerializeField] private Vector3 launchVelocity = new Vector3(0f, 4f, 0f);
        [SerializeField] private Vector3 launchAngularVelocity = new Vector3(2f, 0f, 1f);

        private Vector3 _initialScale = Vector3.one;
        private Coroutine _lifeCoroutine;

        private void Awake()
        {
            _initialScale = transform.localScale;
            TogglePhysics(false);
        }

        /// <summary>
        /// The gib stays at full size for lifeTime seconds, then shrinks to nothing over
        /// shrinkDuration; at the end it is destroyed when destroyOnEnd is set, otherwise hidden so
        /// Deactivate can bring it back.
        /// </summary>
        public void Activate(float lifeTime, float shrinkDuration, bool destroyOnEnd)
        {
            StopLife();

            gameObject.SetActive(true);
            transform.localScale = _initialScale;

            TogglePhysics(true);

            if (body)
            {
                body.velocity = transform.TransformDirection(launchVelocity);
                body.angularVelocity = launchAngularVelocity;
            }

            _lifeCoroutine = StartCoroutine(Life(lifeTime, shrinkDuration, destroyOnEnd));
        }

        public void Deactivate()
        {
            StopLife();

            TogglePhysics(false);

            gameObject.SetActive(true);
            transform.localScale = _initialScale;
        }

        private IEnumerator Life(float lifeTime, float shrinkDuration, bool destroyOnEnd)
        {
            if (lifeTime > 0f)
                yield return new WaitForSeconds(lifeTime);

            float t = 0f;

            while (t < 1f && shrinkDuration > 0f)
            {
                t += Time.deltaTime / shrinkDuration;
                transform.localScale = Vector3.Lerp(_initialScale, Vector3.zero, t);
                yield return null;
            }

            transform.localScale = Vector3.zero;
            _lifeCoroutine = null;
            TogglePhysics(false);

            if (destroyOnEnd)
                Destroy(gameObject);
            else
                gameObject.SetActive(false);
        }

        private void StopLife()
        {
            if (_lifeCoroutine != null)
            {
                StopCoroutine(_lifeCoroutine);
                _lifeCoroutine = null;
            }
        }

        private void TogglePhysics(bool enable)
        {
            if (body)
            {
                body.isKinematic = !enable;

                if (!enable)
                {
                    body.velocity = Vector3.zero;
                    body.angularVelocity = Vector3.zero;
                }
            }

            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i])
                    colliders[i].enabled = enable;
            }
        }
    }
}
