/*
 * Per-player UI root, built when its pawn initializes. Initialize creates the ScreenModule,
 * PauseModule and InventoryModule and wires this player's controls. The Inventory, InventoryHold
 * and BoosterCards buttons are subscribed at start and again whenever ScreenModule reports a
 * close. The Map button is added on close, when the start-game sequence finishes, and when the
 * unpause camera blend ends. All of these are removed just before this class opens a screen. It
 * also hides a zone-panel layout picked by player count, player index and split-screen preset,
 * runs shutter transitions as coroutines, and schedules the level-up hint tweens.
 */
using DG.Tweening;
using Rennotra.ProcessManagement;
using I2.Loc;
using InputManagement;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using TMPro;
using UI.Elements;
using UI.Indicators;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using World.Tutorial;
using Object = UnityEngine.Object;

namespace UI.PerPlayerUI
{
    public sealed class PlayerCanvas : PawnComponent
    {
        [Space]
        [SerializeField] 
        private ControlsOverlay controlsOverlay;
        
        [SerializeField] 
        private Transform screenHolder;

        [SerializeField]
        private Animator transitionAnimator;
        
        /// <summary>
        /// ShowTransition and HideTransition both run through this one handle, and OnDestroy kills
        /// it.
        /// </summary>
        private readonly ProcessHandle _transitionProcess = new ProcessHandle("PlayerCanvas/Transition");

        [SerializeField] 
        private PlayerInfo playerInfoPC;

        [SerializeField] 
        private PlayerInfo playerInfoSwitch;

        [SerializeField] 
        private InventoryItemPanel inventoryItemPanel;

        [SerializeField]
        private BoosterCardInfo boosterCardInfo;

        [SerializeField] 
        private PlayerActionPanel actionPanel;

        [SerializeField]
        private Localize levelUpTextLocalize;
        
        [SerializeField]
        private TextMeshProUGUI levelUpText;

        /// <summary>
        /// Seconds before the level-up hint starts scaling in.
        /// </summary>
        [SerializeField]
        private float levelUpTextDelay = 1.5f;

        /// <summary>
        /// Seconds the hint stays up, counted after the delay: with 1.5 and 5 the hide tween starts
        /// 6.5 s after the call.
        /// </summary>
        [SerializeField]
        private float levelUpTextDuration = 5f;

        [Space]
        [SerializeField]
        private ZonePanelActiveLayout[] zonePanelActivationLayouts;

        [Space]
        [SerializeField]
        private PlayerBuffUI playerBuffs;
        
        [SerializeField] 
        private PlayerUIParticle playerUIParticle;

        [Space]
        [SerializeField] 
        private IndicatorsManager indicatorsManager;

        [Space]
        [SerializeField]
        private HidableContent hidableContent;
        
        [SerializeField]
        private InputComboHandler openMapComboHandler;
        
        [SerializeField]
        private RemoveBoosterCardAnimation removeBoosterCardAnimation;

        public override int ExecutionOrder => 1;

        public ScreenModule Screens { get; private set; }
        public PauseModule PauseModule { get; private set; }
        public InventoryModule InventoryModule { get; private set; }
        
        public PlayerBuffUI PlayerBuffs => playerBuffs;
        public PlayerActionPanel ActionPanel => actionPanel;
        
        /// <summary>
        /// Counter advanced by LogInfoPopup. It wraps to 0 instead of overflowing.
        /// </summary>
        public int InfoPopupIndex { get; private set; }
        private Player _player;
        
        /// <summary>
        /// The layout this canvas has hidden, kept so it can be shown again before another is
        /// chosen.
        /// </summary>
        private ZonePanelActiveLayout _currentLayout;
        private PlayerInfo _playerInfo;
        public HidableContent HidableContent => hidableContent;
        
        public BoosterCardInfo BoosterCardInfo => boosterCardInfo;
        public PlayerUIParticle PlayerUIParticle => playerUIParticle;

        private Tween _hideLevelTitleTween;
        private Tween _scaleLevelTitleTween;
        
        /// <summary>
        /// The pawn is cast to Player before any call that takes it, and an InvalidCastException
        /// follows if it is not one. Screens is created before its events are subscribed. The final
        /// SetUIScreenActionMap subscribes the screen buttons for the first time.
        /// </summary>
        public override void Initialize(Pawn pawn)
        {
            base.Initialize(pawn);
            // The PC info panel is always used and the Switch variant is hidden.
            _playerInfo = playerInfoPC;
            playerInfoSwitch.gameObject.SetActive(false);
            _player = (Player) pawn;
            _playerInfo.Initialize();
            inventoryItemPanel.Initialize();
            actionPanel.Initialize();
            playerBuffs.Initialize(_player);
            removeBoosterCardAnimation.Initialize(_player);
            Screens = new ScreenModule(_player, screenHolder);
            // Closing a screen restores the screen buttons and the Map button. Opening one hides
            // the action panel and cancels its pending open.
            Screens.OnScreenClosed += SetUIScreenActionMap;
            Screens.OnScreenClosed += AddOpenMapAction;
            Screens.OnScreenOpen += HideActionPanel;
            PauseModule = new PauseModule(this, _player);
            InventoryModule = new InventoryModule(this);
            boosterCardInfo.Initialize(_player);
            SetUIScreenActionMap();
            
            EventManager.UI.OnZonePanelOpened.AddListener(OnZonePanelOpened);
            EventManager.UI.OnZonePanelClosed.AddListener(OnZonePanelClosed);
            EventManager.UI.OnCoopScreenOpened.AddListener(CloseAllScreens);
            EventManager.UI.OnCoopScreenClosed.AddListener(CloseAllScreens);
            EventManager.Events.StartGameSequenceFinished.AddListener(AddOpenMapAction);

            InputManager.I.OnSplitScreenUpdated += OnSplitScreenUpdated;
            _player.CameraController.OnUnPauseCameraBlendEnded += AddOpenMapAction;
        }

        private void SetUIScreenActionMap(Player player) => SetUIScreenActionMap();

        private void SetUIScreenActionMap()
        {
            // Tutorial and menu levels get no screen buttons. RemoveUIScreenActionMap uses the
            // same test, so both stay paired.
            if (_player.Level is TutorialLevel || _player.Level.Index == GameManager.MENU_LEVEL_INDEX)
                return;

            _player.Controls.AddListener("Inventory", OpenInventory);
            _player.Controls.AddListener("InventoryHold", OnActionWheelButton);
            _player.Controls.AddListener("BoosterCards", OpenBoosterScreen);
        }

        private void RemoveUIScreenActionMap()
        {
            if (_player.Level is TutorialLevel || _player.Level.Index == GameManager.MENU_LEVEL_INDEX)
                return;

            _player.Controls.RemoveListener("Inventory", OpenInventory);
            _player.Controls.RemoveListener("InventoryHold", OnActionWheelButton);
            _player.Controls.RemoveListener("BoosterCards", OpenBoosterScreen);
            // Map is removed here but only added back through AddOpenMapAction.
            _player.Controls.RemoveListener("Map", TryOpenLevelMapScreen);
        }

        
        private void AddOpenMapAction(Player player) => AddOpenMapAction();

        /// <summary>
        /// Unlike the screen buttons, this has no tutorial or menu level check.
        /// </summary>
        private void AddOpenMapAction()
        {
            _player.Controls.AddListener("Map", TryOpenLevelMapScreen);
        }
                
        public override void Setup()
        {
            base.Setup();
            _playerInfo.Setup(_player);
            inventoryItemPanel.Setup(_player);
            boosterCardInfo.Setup(_player);
            actionPanel.Setup(_player);
        }

        public override void OnDeath()
        {
            HideActionPanel();
        }

        private void HideActionPanel(Player player) => HideActionPanel();

        private void HideActionPanel()
        {
            // Killing the countdown first stops a wheel that is still waiting from popping up
            // after the hide.
            ProcessManager.Kill(_openActionWheelProcess);
            // Passes pressSelectedSlot false, whereas releasing the button in OnActionWheelButton
            // uses the default true.
            actionPanel.Hide(pressSelectedSlot: false);
        }

        public void LogInfoPopup()
        {
            // For example int.MaxValue becomes 0, not int.MinValue.
            InfoPopupIndex = InfoPopupIndex == int.MaxValue ? 0 : InfoPopupIndex + 1;
        }

        public void ToggleLevelUpText(bool enable)
        {
            // Both tweens are killed so each call starts from a clean state.
            _hideLevelTitleTween?.Kill();
            _scaleLevelTitleTween?.Kill();
            
            if (enable)
            {
                _player.User.TryGetTarget(out InputUser user);
                // The localized "press" term gets a suffix: a space and the prompt sprite for this
                // user's BoosterCards binding.
                levelUpTextLocalize.TermSuffix = " " + InputSpriteHandler.GetSpriteString(user, "BoosterCards");
                levelUpTextLocalize.SetTerm("press");
                
                // Both tweens start now. With defaults the text grows from 1.5 to 1.75 s and
                // shrinks from 6.5 to 6.75 s.
                _scaleLevelTitleTween = levelUpText.rectTransform.DOScale(1f, 0.25f)
                    .SetEase(Ease.OutBack)
                    .SetDelay(levelUpTextDelay)
                    .OnKill(() => { _scaleLevelTitleTween = null; });
                
                _hideLevelTitleTween = levelUpText.rectTransform.DOScale(0f, 0.25f)
                    .SetEase(Ease.InBack)
                    .SetDelay(levelUpTextDuration + levelUpTextDelay);
                
            }
            else
            {
                // Disabling shrinks the text at once over 0.25 s with no delay.
                _scaleLevelTitleTween = levelUpText.rectTransform.DOScale(0f, 0.25f)
                    .SetEase(Ease.InBack)
                    .OnKill(() => { _scaleLevelTitleTween = null; });;
            }
        }

        private void OnDestroy()
        {
            // Pending transition, inventory and action-wheel coroutines are stopped so none runs
            // against a destroyed canvas.
            ProcessManager.Kill(_transitionProcess);
            ProcessManager.Kill(_openInventoryProcess);
            ProcessManager.Kill(_openActionWheelProcess);
            
            EventManager.UI.OnZonePanelOpened.RemoveListener(OnZonePanelOpened);
            EventManager.UI.OnZonePanelClosed.RemoveListener(OnZonePanelClosed);
            EventManager.UI.OnCoopScreenOpened.RemoveListener(CloseAllScreens);
            EventManager.UI.OnCoopScreenClosed.RemoveListener(CloseAllScreens);
            EventManager.Events.StartGameSequenceFinished.RemoveListener(AddOpenMapAction);

            HidableContent.KillTween();
            
            _hideLevelTitleTween.Kill();
            _scaleLevelTitleTween.Kill();
            
            // Unity's bool check on InputManager.I is false once it is destroyed, and then this
            // unsubscribe is skipped.
            if (!InputManager.I)
                return;

            InputManager.I.OnSplitScreenUpdated -= OnSplitScreenUpdated;
        }

        private void CloseAllScreens()
        {
            // Coop events can arrive before Initialize has created Screens.
            if (Screens == null)
                return;

            Screens.ForceCloseAllScreens();
        }

        private void OnZonePanelOpened()
        {
            RefreshLayout();
        }
        
        private void OnZonePanelClosed()
        {
            // Every layout is shown again, not only the current one, before the record is cleared.
            foreach (ZonePanelActiveLayout layout in zonePanelActivationLayouts)
                layout.Show();
            
            _currentLayout = null;
        }

        private void OnSplitScreenUpdated()
        {
            // Only re-evaluated while the zone panel is open, because the player count or preset
            // may have changed.
            if (!GameUI.I.GameplayScreen.ZonePanel.Active)
                return;
            
            RefreshLayout();
        }

        private void RefreshLayout()
        {
            // The previous layout is restored first. If nothing matches afterwards, every layout
            // stays visible.
            if (_currentLayout != null)
            {
                _currentLayout.Show();
                _currentLayout = null;
            }
            ZonePanelActiveLayout layout = GetTargetLayout();
            if (layout == null)
                return;

            _currentLayout = layout;
            _currentLayout.Hide();
        }

        /// <summary>
        /// Returns null if the array is empty, the player is missing or the user reference is gone.
        /// Example: with 2 players, user index 1 and preset 1, it returns the first layout with
        /// PlayerCount 2, PlayerIndex 1 and HorizontalSplitScreen true.
        /// </summary>
        private ZonePanelActiveLayout GetTargetLayout()
        {
            if (zonePanelActivationLayouts.IsNullOrEmpty())
                return null;

            if (!_player || !_player.User.TryGetTarget(out InputUser user))
                return null;
            
            int playerCount = LevelManager.I.CurrentLevel.Players.Count;
            int thisPlayerIndex = user.Index;

            if (playerCount == 2)
            {
                // Preset 1 counts as horizontal, and any other value as not horizontal.
                bool horizontalSplitScreen = SaveManager.I.Settings.SplitScreenPreset == 1;
                ZonePanelActiveLayout targetLayout = zonePanelActivationLayouts.FirstOrDefault(x => x.PlayerCount == playerCount && x.PlayerIndex == thisPlayerIndex && x.HorizontalSplitScreen == horizontalSplitScreen);
                
                return targetLayout;
            }
            else
            {
                // For counts other than 2 the split-screen flag is ignored and the first count and
                // index match wins.
                ZonePanelActiveLayout targetLayout = zonePanelActivationLayouts.FirstOrDefault(x => x.PlayerCount == playerCount && x.PlayerIndex == thisPlayerIndex);
                return targetLayout;
            }
        }

        public void ShowTransition(bool shutterSound = false, System.Action callback = null)
        {
            // The shutter sound plays at once, before the coroutine starts.
            if (shutterSound)
                SoundManager.I.ShutterTransition(true);
            
            ProcessManager.Run(_transitionProcess, ShowTransition(callback));
        }
        
        
        public void HideTransition(bool shutterSound = false, System.Action callback = null)
        {
            if (shutterSound)
                SoundManager.I.ShutterTransition(false);
            
            ProcessManager.Run(_transitionProcess, HideTransition(callback));
        }
        
        private IEnumerator ShowTransition(System.Action callback)
        {
            transitionAnimator.gameObject.SetActive(true);
            
            transitionAnimator.SetTrigger(AnimHash.Show);

            // Realtime waiting ignores Time.timeScale, so the callback still fires while the game
            // is paused.
            yield return new WaitForSecondsRealtime(0.5f);
            callback?.Invoke();
        }

        private IEnumerator HideTransition(System.Action callback)
        {
            transitionAnimator.SetTrigger(AnimHash.Hide);

            // The animator object is disabled 0.51 s after the Hide trigger, then the callback
            // runs.
            yield return new WaitForSecondsRealtime(0.51f);
            transitionAnimator.gameObject.SetActive(false);
            callback?.Invoke();
        }
        
        private void TryOpenLevelMapScreen(InputAction.CallbackContext context)
        {
            // Only the remaining phase, in practice started, goes on, so the map opens as the
            // press begins.
            if (context.performed)
                return;

            if (context.canceled)
                return;
            
            TryOpenLevelMapScreen();
        }
        
        public void TryOpenLevelMapScreen()
        {
            // Availability is checked before game state, so the unavailable event fires even when
            // not in gameplay.
            if (!_player.Level.MapPrefabAvailable)
            {
                EventManager.Events.OnUnavailableLevelMapRequested.Invoke(_player);
                return;
            }

            if (GameManager.I.currentGameState != GameState.Gameplay ||
                GameManager.I.paused ||
                DebugPanel.isPanelOpened)
                return;
            
            // Removing the screen and Map buttons keeps a second screen from stacking.
            // OnScreenClosed restores them.
            RemoveUIScreenActionMap();
            Screens.Open(PlayerScreenType.LevelMapScreen);
        }

        private const float InventoryOpenDelay = 0.35f;
        private readonly ProcessHandle _openInventoryProcess = new ProcessHandle("PlayerInventory/Open");
        
        private void OpenBoosterScreen(InputAction.CallbackContext context)
        {
            if (context.performed)
                return;

            if (context.canceled)
                return;
            
            // Blocked while a delayed inventory open is still counting down.
            if (ProcessManager.Running(_openInventoryProcess))
                return;

            if (GameManager.I.currentGameState != GameState.Gameplay ||
                GameManager.I.paused ||
                DebugPanel.isPanelOpened)
                return;
            
            RemoveUIScreenActionMap();
            // Pending upgrade boosters send the player to the selection screen instead of the card
            // screen.
            Screens.Open(_player.Boosters.HasUpgradeBoosters
                ? PlayerScreenType.SelectBoosterScreen
                : PlayerScreenType.BoosterCardScreen);
        }
        
        private void OpenInventory(InputAction.CallbackContext context)
        {
            if (context.performed)
                return;

            if (context.canceled)
                return;

            if (GameManager.I.paused || DebugPanel.isPanelOpened)
                return;

            // Any pending delayed open is stopped so the inventory cannot open twice.
            ProcessManager.Kill(_openInventoryProcess);
            OpenInventoryScreen();
        }

        private void OpenInventoryHold(InputAction.CallbackContext context)
        {
            if (context.performed)
            {
                ProcessManager.Run(_openInventoryProcess, OpenInventoryDelay());
            }
            else if (context.canceled)
            {
                ProcessManager.Kill(_openInventoryProcess);
            }
        }
        
        /// <summary>
        /// Counts unscaled time down frame by frame: 0.35 s at 60 fps is about 21 frames.
        /// </summary>
        private IEnumerator OpenInventoryDelay()
        {
            float t = InventoryOpenDelay;
            while (t > 0f)
            {
                t -= Time.unscaledDeltaTime;
                yield return null;
            }
            
            OpenInventoryScreen();
        }
        
        private const float ActionWheelOpenDelay = 0.35f;
        private readonly ProcessHandle _openActionWheelProcess = new ProcessHandle("ActionWheel/Open");
        
        /// <summary>
        /// A performed event starts the 0.35 s countdown. Canceled stops it and hides the panel,
        /// animated and pressing the selected slot.
        /// </summary>
        private void OnActionWheelButton(InputAction.CallbackContext context)
        {
            if (context.performed)
            {
                ProcessManager.Run(_openActionWheelProcess, OpenActionWheelDelay());
            }
            else if (context.canceled)
            {
                ProcessManager.Kill(_openActionWheelProcess);
                actionPanel.Hide();
            }
        }
        
        private IEnumerator OpenActionWheelDelay()
        {
            float t = ActionWheelOpenDelay;
            while (t > 0f)
            {
                t -= Time.unscaledDeltaTime;
                yield return null;
            }
            
            // State is checked again after the wait, because the game may have paused or the
            // player may have died meanwhile.
            if (GameManager.I.currentGameState != GameState.Gameplay ||
                GameManager.I.paused ||
                DebugPanel.isPanelOpened)
                yield break;

            if (_player.State.Teleporting || !_player.State.Alive)
                yield break;
            
            actionPanel.Show();
        }
        
        public void OpenInventoryScreen()
        {
            // Refuses if any screen is already open, then removes this player's screen buttons and
            // every player's pause listeners.
            if (Screens.IsAnyScreenOpened())
                return;

            if (GameManager.I.currentGameState != GameState.Gameplay ||
                GameManager.I.paused ||
                DebugPanel.isPanelOpened)
                return;
            
            RemoveUIScreenActionMap();
            PauseModule.RemoveListener();
            Screens.Open(PlayerScreenType.InventoryScreen);
        }
        
        private void OnPlayerDied(AttackType attackType)
        {
            ProcessManager.Kill(_openActionWheelProcess);
            actionPanel.Hide(pressSelectedSlot: false);
        }
    }

    /// <summary>
    /// Serialized entry matched by player count, index and split-screen flag. Hide sets its canvas
    /// groups' alpha to 0 and deactivates its objects, and Show reverses both. Only alpha is
    /// changed on the canvas groups.
    /// </summary>
    [Serializable]
    public class ZonePanelActiveLayout
    {
        [SerializeField]
        private bool horizontalSplitScreen;
        [SerializeField]
        private int playerCount;
        [SerializeField] 
        private int playerIndex;
        [SerializeField]
        private CanvasGroup[] canvasGroupsToToggle;
        [SerializeField]
        private GameObject[] gameObjectsToToggle;

        public int PlayerCount => playerCount;

        public int PlayerIndex => playerIndex;

        public bool HorizontalSplitScreen => horizontalSplitScreen;

        public void Show() => Toggle(true);
        public void Hide() => Toggle(false);
        
        private void Toggle(bool toggle)
        {
            for (int i = 0; i < canvasGroupsToToggle.Length; i++)
            {
                canvasGroupsToToggle[i].alpha = toggle ? 1f : 0f;
            }
            for (int i = 0; i < gameObjectsToToggle.Length; i++)
            {
                gameObjectsToToggle[i].SetActive(toggle);
            }
        }
    }
}
