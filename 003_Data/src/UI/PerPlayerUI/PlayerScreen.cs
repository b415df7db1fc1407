using DG.Tweening;
using Pawns;
using Pawns.Attributes;
using UnityEngine;
using UnityEngine.Events;

using UnityEngine.Serialization;
using Cinemachine;
using InputManagement;
using UnityEngine.InputSystem;

namespace UI.PerPlayerUI
{
    /// <summary>
    /// Base for per-player screens. Open and Close set Opened right away, while Toggling stays true
    /// only while an open or close animation or fade is running.
    /// </summary>
    public class PlayerScreen : MonoBehaviour
    {
        [SerializeField] private PlayerScreenType type;

        [Space]

        [SerializeField] private bool switchToUIControls = true;

        [Space]

        [SerializeField] protected ToggleSequenceType toggleSequence;

        [Space]
        
        [SerializeField] protected bool useAnimator;
        [SerializeField] protected Animator animator;
        [SerializeField] protected AnimatorEventHandler animatorEventHandler;
        [SerializeField] protected CanvasGroup canvasGroup;

        [Space]

        [SerializeField] private UISplitScreenScaler splitScreenScaler = new UISplitScreenScaler();

        public readonly UnityEvent OnOpened = new UnityEvent();
        public readonly UnityEvent OnClosed = new UnityEvent();

        /// <summary>
        /// Fade time in seconds for the screen's canvas fade when no animator is used.
        /// </summary>
        protected const float FadeDuration = 0.16f;

        public Player Player { get; protected set; }
        public bool Opened { get; protected set; }
        public bool Toggling { get; protected set; }

        protected virtual void OnDestroy()
        {
            splitScreenScaler.OnDestroy();
        }

        public virtual void Initialize(Player player)
        {
            Player = player;
            splitScreenScaler.Initialize();
        }

        /// <summary>
        /// A second call while already open does nothing, so the death listener and the input map
        /// switch happen once per opening.
        /// </summary>
        public virtual void Open(bool animate = true)
        {
            // If we are already open, return
            if (Opened)
            {
                return;
            }
            
            // Set that we are opened
            Opened = true;

            // Invoke the open event
            EventManager.Events.OnUIPlayerOpen.Invoke(Player);
            // Removed again in Close, so a dead player's screen closes once and the listener does
            // not pile up across openings.
            Player.OnDeathEvent.AddListener(CloseOnDeath);

            // Set the UI input map
            if (switchToUIControls && Player.User.TryGetTarget(out var inputUser))
            {
                inputUser.SetActionMap(InputManager.NewControlMapType.UI);
            }
            
            // Stop a fade out still running from an earlier close, so it cannot hide the screen
            if (canvasGroup != null) canvasGroup.DOKill();

            // Activate our GameObject
            gameObject.SetActive(true);

            // If we are not animating or we don't flag to animate when opening. Invoke the open complete event and return
            if (!animate || !toggleSequence.HasFlag(ToggleSequenceType.Open))
            {
                // Without an animation the alpha is forced to 1, since an earlier fade out may
                // have left it at 0.
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 1f;
                }
                Toggling = false;
                OnOpened?.Invoke();
                return;
            }
            
            // Set that we are toggling
            Toggling = true;
            
            // If we are using an animator, set our animator animation bool to true
            if (useAnimator)
            {
                animator.SetBool(AnimHash.Open, true);
                
                // Update the animator to move to the desired state
                animator.Update(0f);
                
                // Clears callbacks from an earlier toggle, so an interrupted close cannot later
                // hide the screen after it has reopened.
                animatorEventHandler.ResetEvents();
                
                animatorEventHandler.AddStateEvent("Open", () =>
                {
                    Toggling = false;
                    OnOpened?.Invoke();
                });
            }
            // Otherwise, set our canvas feed in
            else
            {
                canvasGroup.DOFade(1f, FadeDuration).OnStart(() =>
                {
                    // The alpha is set to 0 when the tween starts, so the fade always runs from
                    // fully transparent even if the screen was partly faded.
                    canvasGroup.alpha = 0f;
                }).OnComplete(() =>
                {
                    OnOpened?.Invoke();
                    Toggling = false;
                });
            }
        }

        public virtual void Close(bool animate = true)
        {
            // Opened is cleared even when the screen is already closed, so calling Close twice
            // runs Closed and OnClosed twice.
            Player.OnDeathEvent.RemoveListener(CloseOnDeath);
            
            Opened = false;

            // If we are not going to animate or we don't flag to animate when closing. Completely close and return
            if (!animate || !toggleSequence.HasFlag(ToggleSequenceType.Close))
            {
                // Without animation the screen is deactivated and Closed runs at once, before
                // Close returns.
                gameObject.SetActive(false);
                Closed();
                return;
            }

            // If we are using an animator, set our animator animation bool to false
            if (useAnimator)
            {
                Toggling = true;
                
                animator.SetBool(AnimHash.Open, false);

                // Update the animator to move to the desired state
                animator.Update(0f);
                
                animatorEventHandler.ResetEvents();
                
                animatorEventHandler.AddStateEvent("Close", () =>
                {
                    Toggling = false;
                    
                    gameObject.SetActive(false);
                    Closed();
                });
            }
            // Otherwise, set our canvas feed out
            else
            {
                Toggling = true;
                
                canvasGroup.DOFade(0f, FadeDuration).OnComplete(() =>
                {
                    Toggling = false;
                    
                    gameObject.SetActive(false);
                    Closed();
                });
            }
        }

        protected virtual void Closed()
        {
            OnClosed?.Invoke();
        }

        /// <summary>
        /// Always animates the close, whatever the caller last asked for.
        /// </summary>
        protected void CloseOnDeath(AttackType attackType) => Close(true);
    }

    [System.Serializable]
    public struct PlayerScreenSplitScreenScale
    {
        [SerializeField] private int preset;
        [SerializeField] private int playerCount;
        [SerializeField] private Vector3 scale;

        public int Preset => preset;
        public int PlayerCount => playerCount;
        public Vector3 Scale => scale;
    }
}
