/*
 * Shows and hides a per-player radial menu panel by scaling its rect between 0 and 1 over 0.2 s
 * with DOTween. Initialize hides it at once and Setup binds the radial menu to a player. Show and
 * Hide enable or disable the menu alongside the scale. Only one visibility tween is tracked, and
 * it is killed before a new one starts, so a quick show-then-hide does not leave two tweens
 * fighting.
 */
using Sirenix.OdinInspector;
using UI.Elements.Radial;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

namespace UI.PerPlayerUI
{
    public class PlayerActionPanel : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup canvasGroup;

        [SerializeField]
        private RectTransform rect;

        [SerializeField]
        private RadialMenu radialMenu;

        public RadialMenu RadialMenu => radialMenu;

        private const float VisibilityDuration = 0.2f;
        
        /// <summary>
        /// Set by Show and cleared by Hide, so a repeated Show is skipped.
        /// </summary>
        private bool _active;
        
        [SerializeField]
        private UISplitScreenScaler splitScreenScaler = new UISplitScreenScaler();
        private Player _player;
        private Tween _visibilityTween;

        public void Initialize()
        {
            Hide(false, true);
            splitScreenScaler.Initialize();
        }

        private void OnDestroy()
        {
            splitScreenScaler.OnDestroy();
            _visibilityTween?.Kill();
        }

        public void Setup(Player player)
        {
            _player = player;
            radialMenu.Initialize(_player);
        }

        public void Show(bool animate = true)
        {
            // Hide has no matching guard and always runs its steps.
            if (_active)
                return;

            _active = true;
            
            gameObject.SetActive(true);
            
            if (animate)
            {
                _visibilityTween?.Kill();
                _visibilityTween = rect.DOScale(1f, VisibilityDuration)
                .OnKill(() => { _visibilityTween = null; })
                .SetEase(Ease.InOutQuint);
            }
            else
            {
                _visibilityTween?.Kill();
                rect.localScale = Vector3.one;;
            }

            radialMenu.Enable();
        }

        public void Hide(bool animate = true, bool pressSelectedSlot = true)
        {
            _active = false;
            
            if (animate)
            {
                _visibilityTween?.Kill();
                _visibilityTween = rect.DOScale(0f, VisibilityDuration)
                .OnComplete(() => { gameObject.SetActive(false); })
                .OnKill(() => {_visibilityTween = null; })
                .SetEase(Ease.InOutQuint);
            }
            else
            {
                gameObject.SetActive(false);
                rect.localScale = Vector3.zero;
            }

            // Hiding without animation or after a kill still disables the menu, passing
            // pressSelectedSlot through unchanged.
            radialMenu.Disable(pressSelectedSlot);
        }
    }
}
