/*
 * Completes a step when something enters a trigger on this object while the step's colliders are
 * on. Initialization hides the highlight instantly and disables the colliders. Starting the step
 * enables them and scales the highlight up, and tracking disables them and scales it back down.
 */
using DG.Tweening;
using UnityEngine;

namespace World.Tutorial
{
    public class TutorialReachStepTracker : TutorialStepTracker
    {
        [SerializeField] protected Optional<GameObject> highlightEffect;
        [SerializeField] protected Optional<Collider[]> colliders;
        /// <summary>
        /// Holds the running highlight scale tween, which its kill callback clears, so Toggle and
        /// OnDestroy can stop it before it is replaced.
        /// </summary>
        protected Tween _highlightScaleTween;

        public override void Initialize(Level level, System.Action onInitialized = null)
        {
            Toggle(false, false);
            base.Initialize(level, onInitialized);
        }

        protected override void OnDestroy()
        {
            _highlightScaleTween?.Kill();
            base.OnDestroy();
        }

        protected override void StartStep(Data.Tutorial.TutorialStepData stepData) => Toggle(true);

        protected override void OnTrack() => Toggle(false);

        protected void Toggle(bool toggle, bool animate = true)
        {
            ToggleColliders(toggle);

            // Without an enabled, existing highlight object, only the colliders change.
            if (!highlightEffect.Enabled || !highlightEffect.Value)
                return;

            _highlightScaleTween?.Kill();

            var highlightEffectTransform = highlightEffect.Value.transform;

            if (!animate)
            {
                highlightEffectTransform.localScale = toggle ? Vector3.one : Vector3.zero;
                return;
            }

            // Scales to 1 with an overshooting OutBack ease when showing and to 0 with InBack when
            // hiding, each over 0.5 seconds.
            _highlightScaleTween = toggle ? highlightEffectTransform.DOScale(1f, 0.5f)
                .SetEase(Ease.OutBack).OnKill(() => { _highlightScaleTween = null; }) :
                highlightEffectTransform.DOScale(0f, 0.5f)
                    .SetEase(Ease.InBack).OnKill(() => { _highlightScaleTween = null; });
        }

        private void ToggleColliders(bool toggle)
        {
            if (!colliders.Enabled)
                return;

            foreach (var collider in colliders.Value)
            {
                // Null entries in the list are skipped.
                if (collider)
                    collider.enabled = toggle;
            }
        }

        public void OnTriggerEnter(Collider other)
        {
            // Triggers are ignored unless the collider list is enabled.
            if (!colliders.Enabled)
                return;

            // Returns when the entering object is on a player or billboard layer, so only objects
            // outside those layers track.
            if (GameObjectExt.LayerMaskContainsLayer(AssetManager.I.Assets.Layers.player, other.gameObject.layer)
                || GameObjectExt.LayerMaskContainsLayer(AssetManager.I.Assets.Layers.billboard, other.gameObject.layer))
                return;

            Track();
        }
    }
}
