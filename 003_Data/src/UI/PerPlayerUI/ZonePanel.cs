/*
 * Per-player panel that announces the current dungeon zone and its pickup progress by sliding up,
 * fading in, holding for five seconds and then sliding down and fading out. Initialize must run
 * before Setup, since every show, hide and transition goes through the process manager it caches.
 * Setup either deactivates the panel when the level has no dungeon tracker, or subscribes to
 * pickup, level map and player UI events and hides the panel at once. Pickups and unavailable-map
 * requests restart the announcement sequence; opening a map or player UI kills every running
 * process and tween and fades the panel out, and OnDestroy kills and unsubscribes the same set.
 */
using System.Collections;
using DG.Tweening;
using Rennotra.ProcessManagement;
using UnityEngine;
using Data.Trackers;
using UI.Elements;

namespace UI.PerPlayerUI
{
    public class ZonePanel : MonoBehaviour
    {
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private I2.Loc.Localize zoneNameText;
        /// <summary>
        /// Popup shown on an unavailable level map request and cleared when a pickup restarts the
        /// panel or a UI opens.
        /// </summary>
        [SerializeField] protected InfoPopup noMapAvailable;

        [Space]
        [SerializeField] private Vector2 panelMoveUpPosition;
        [SerializeField] private Vector2 panelMoveDownPosition;
        
        [Space]
        [SerializeField] private PlanetPickupPanel pickupPanel;

        /// <summary>
        /// Seconds the panel stays up between sliding in and sliding out.
        /// </summary>
        private const float VisibleWaitTime = 5f;
        private const float VisibilityDuration = 0.2f;
        private const float MoveDuration = 0.3f;

        [SerializeField] private AnimationCurve showCurve = Curves.linear;
        [SerializeField] private AnimationCurve hideCurve = Curves.linear;
        [SerializeField] private AnimationCurve moveCurve = Curves.linear;

        /// <summary>
        /// Separate handles: _activateProcess runs the whole announcement sequence and
        /// _visibilityProcess runs standalone fades from Show and Hide, so killing one leaves the
        /// other running.
        /// </summary>
        private readonly ProcessHandle _activateProcess = new ProcessHandle("ZonePanel/Activate");
        private readonly ProcessHandle _visibilityProcess = new ProcessHandle("ZonePanel/Visibility");

        private bool _reopen;

        private PlanetPickupTrackerData _pickupTrackerData;

        private ProcessManager _processManager;
        private Tween _tween;
        
        /// <summary>
        /// Set when a fade starts rather than when it ends, so a panel still fading out already
        /// reads false.
        /// </summary>
        public bool Active { get; private set; }
        
        public void Initialize()
        {
            _processManager = AssetManager.I.ProcessManager;
        }

        public void Setup()
        {
            // Levels without a dungeon tracker leave the panel inactive and never subscribe any
            // handler.
            if (LevelManager.I.CurrentLevel.PlanetData.DungeonPickupTrackerData == null)
            {
                gameObject.SetActive(false);
                return;
            }
            
            EventManager.Events.OnPickUpExecuted.AddListener(OnPickupExecuted);
            EventManager.Events.OnLevelMapOpened.AddListener(OnUIOpen);
            EventManager.Events.OnUnavailableLevelMapRequested.AddListener(OnUnavailableLevelMapRequested);
            EventManager.Events.OnUIPlayerOpen.AddListener(OnUIOpen);

            // The forced instant hide sets alpha to 0 and raises the closed event even though
            // Active starts false.
            Hide(false, true);
        }

        private void OnDestroy()
        {
            _processManager.Kill(_activateProcess);
            _processManager.Kill(_visibilityProcess);
            _tween?.Kill();
            
            EventManager.Events.OnPickUpExecuted.RemoveListener(OnPickupExecuted);
            EventManager.Events.OnLevelMapOpened.RemoveListener(OnUIOpen);
            EventManager.Events.OnUIPlayerOpen.RemoveListener(OnUIOpen);
            EventManager.Events.OnUnavailableLevelMapRequested.RemoveListener(OnUnavailableLevelMapRequested);
        }

        public void Show(bool animate = true, bool force = false)
        {
            if (Active && !force) return;
            
            Active = true;
            
            // The animated path raises no opened event; only the instant branch below and
            // DungeonZoneTransition raise it.
            if (animate)
            {
                _processManager.Run(_visibilityProcess, ShowTransition());
            }
            else
            {
                EventManager.UI.OnZonePanelOpened.Invoke();
                _processManager.Kill(_visibilityProcess);
                canvasGroup.alpha = 1f;
            }
        }

        public void Hide(bool animate = true, bool force = false)
        {
            if (!Active && !force) return;
            
            Active = false;

            if (animate)
            {
                _processManager.Run(_visibilityProcess, HideTransition());
            }
            else
            {
                EventManager.UI.OnZonePanelClosed.Invoke();
                _processManager.Kill(_visibilityProcess);
                canvasGroup.alpha = 0f;
            }
        }
        
        public void DungeonPickupTrackerSetup(PlanetPickupTrackerData pickupTrackerData)
        {
            // Null data is ignored and any earlier tracker data is kept.
            if (pickupTrackerData == null) return;
            _pickupTrackerData = pickupTrackerData;
            
            // Runs the announcement right away, as if a pickup had happened.
            OnPickupExecuted();
        }

        private void OnPickupExecuted(Pickup pickup = null)
        {
            // While the player is fishing, pickups do not trigger the panel.
            if (LevelManager.I.CurrentLevel.PlayerIsFishing())
                return;

            noMapAvailable.Clear();
            // Kill before Run restarts the sequence, e.g. a second pickup during the five second
            // hold starts a fresh slide-in with updated counts.
            _processManager.Kill(_activateProcess);
            _processManager.Run(_activateProcess, DungeonZoneTransition());
        }

        private void OnUIOpen(Player player)
        {
            noMapAvailable.Clear();
            _processManager.Kill(_activateProcess);
            _processManager.Kill(_visibilityProcess);
            _tween?.Kill();
            
            // Forced so the fade-out runs even when Active is already false.
            Hide(animate: true, force: true);
        }

        private void OnUnavailableLevelMapRequested(Player player)
        {
            noMapAvailable.Show();
            // When already shown, only the popup is added; otherwise the full announcement runs to
            // present it.
            if (Active) return;
            
            _processManager.Kill(_activateProcess);
            _processManager.Run(_activateProcess, DungeonZoneTransition());
        }

        private void UpdatePanel()
        {
            // Nothing changes until DungeonPickupTrackerSetup has supplied data.
            if (_pickupTrackerData == null) return;

            var key = _pickupTrackerData.NameKey;
            zoneNameText.SetTerm(key);

            pickupPanel.UpdatePickupSlots(_pickupTrackerData.CreatePickupTrackStatusCollection());
        }

        #region Transitions
        
        private IEnumerator DungeonZoneTransition()
        {
            // Already visible: fade out first, then slide in again; hidden: snap to zero alpha at
            // the lower position before sliding.
            if (Active)
            {
                yield return HideTransition();
                EventManager.UI.OnZonePanelOpened.Invoke();
            }
            else
            {
                Hide(false, true);
                rectTransform.anchoredPosition = panelMoveDownPosition;
                
                EventManager.UI.OnZonePanelOpened.Invoke();
            }

            UpdatePanel();

            // The slide tween runs alongside the fade, and _tween resets itself to null through
            // OnKill.
            _tween = rectTransform.DOAnchorPos(panelMoveUpPosition, MoveDuration)
                .SetEase(moveCurve)
                .OnKill(() => _tween = null);
            
            yield return ShowTransition();
            // On screen this is roughly a 0.2 s fade in, a 5 s hold, then a 0.3 s slide down with
            // a 0.2 s fade out.
            yield return new WaitForSeconds(VisibleWaitTime);

            _tween = rectTransform.DOAnchorPos(panelMoveDownPosition, MoveDuration)
                .SetEase(moveCurve)
                .OnKill(() => _tween = null);
            
            yield return HideTransition();
        }

        private IEnumerator ShowTransition()
        {
            // Active flips at the start of the fade, before alpha changes.
            Active = true;
            return new TransitionCanvasGroupAlpha(
                canvasGroup,
                VisibilityDuration,
                canvasGroup.alpha,
                1f,
                showCurve
            ).GetTransition();
        }

        private IEnumerator HideTransition()
        {
            Active = false;
            // Unlike ShowTransition, this passes the closed event to the transition as an extra
            // argument.
            return new TransitionCanvasGroupAlpha(
                canvasGroup,
                VisibilityDuration,
                canvasGroup.alpha,
                0f,
                hideCurve,
                EventManager.UI.OnZonePanelClosed.Invoke
            ).GetTransition();
        }
        
        #endregion
    }
}
