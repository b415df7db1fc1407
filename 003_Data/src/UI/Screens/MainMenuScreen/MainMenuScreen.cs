/*
 * Drives the main menu screen. It wires the main player's UI input to menu actions, shows a 3D
 * preview object and fades the button panel. Its buttons lead to the settings screen, the save
 * slot screen, the credits level or the exit popup. Initialize caches the current level and the
 * controls overlay, so it must run before Open, Close or any button handler. Load fetches the
 * preview prefab asynchronously, and both its callback and Open call SetupPreview, which reuses an
 * existing instance. Open and Close add and remove the same two listeners as a pair, as do
 * QuitButton and QuitCanceled.
 */
using System.Collections.Generic;
using DG.Tweening;
using Managers;
using VALLALIO.UI.Elements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UI.PerPlayerUI;
using Saves;

namespace UI.Screens.MainMenuScreen
{
    public class MainMenuScreen : GameScreen
    {
        #region Inspector Variables

        [Header("Main Menu Screen")]
        [SerializeField] private Preview preview;
        [SerializeField] private CanvasGroup contentCanvasGroup;
        /// <summary>
        /// Level index used by CreditsButton, which subtracts one before passing it to ChangeLevel;
        /// with the default of -2000 the call receives -2001.
        /// </summary>
        [SerializeField] private int creditsLevelIndex = -2000;
        /// <summary>
        /// Copied into _defaultSelectable by SetContinueButton, and that copy is what the selection
        /// controller is given as its default.
        /// </summary>
        [SerializeField] private CustomButton defaultSelectable;
        [SerializeField] private GameObject exitButton;
        [SerializeField] private GameObject continueButtonContent;
        [SerializeField] private GameObject startNewGameButtonContent;
        [SerializeField] private ExitPopUp exitPopUp;

        [Space]
        [SerializeField] private SkyboxData skyboxData;

        #endregion

        #region Private Variables

        /// <summary>
        /// Level that was current at Initialize; the input listeners and the exit popup all go
        /// through its MainPlayer.
        /// </summary>
        private Level _level;
        /// <summary>
        /// Running fade of contentCanvasGroup; ToggleContent kills it before starting another fade,
        /// and OnKill resets it to null.
        /// </summary>
        private Tween _contentTween;
        private ControlsOverlay _controlsOverlay;

        private PreviewObject _previewPrefab;
        private MaterialPropertyBlock _previewPropertyBlock;
        private Transform _previewCameraTransform;
        private Transform _previewCameraTargetTransform;
        
        private UnityEngine.UI.Selectable _defaultSelectable;
        /// <summary>
        /// Last non-null object that the main player's event system reported as selected; Update
        /// keeps it when the selection clears, and OnSelect clicks it.
        /// </summary>
        private GameObject _selectedGameObject;

        #endregion

        #region GameScreen

        public override void Initialize(GameUI gameUI)
        {
            base.Initialize(gameUI);
            
            exitButton.SetActive(true);
            
            // The level and the overlay are cached here, and Open, Close and the button handlers
            // all dereference them, so Initialize has to come first.
            _level = LevelManager.I.CurrentLevel;
            _level.SetSkybox(skyboxData, 0f);
            _controlsOverlay = gameUI.ControlsOverlay;
            _previewPropertyBlock = new MaterialPropertyBlock();

            // Keeps the Animator's state when the screen's GameObject is disabled, instead of
            // resetting it.
            animator.keepAnimatorStateOnDisable = true;

            // The overlay is rebuilt whenever OnOpened fires, as well as by the direct call at the
            // end of Open.
            OnOpened.AddListener(SetControlsOverlay);
        }

        protected override void Load()
        {
            // The prefab arrives in a callback; if the screen is already open by then, the preview
            // is built here, and otherwise Open builds it from _previewPrefab. Loaded is set only
            // after the prefab is stored.
            AssetManager.LoadAsset<PreviewObject>("MainMenuPreview", prefab =>
            {
                _previewPrefab = prefab;

                if (Opened)
                {
                    SetupPreview(prefab);
                }

                Loaded = true;
            }, false, true);
        }

        public override void Open(bool animate = true)
        {
            // Keeps a second Open from registering the input listeners twice.
            if (Opened)
            {
                return;
            }

            base.Open(animate);

            exitPopUp.Initialize(_level.MainPlayer);

            // Resets the player's controls first, then registers this screen's two handlers with
            // priority 0.
            _level.MainPlayer.Controls.ResetActions();
            _level.MainPlayer.Controls.AddListener("UIButtonDown", QuitButton, 0);
            _level.MainPlayer.Controls.AddListener("UIButtonRight", OnSelect, 0);
            
            SoundManager.I.StartMenuPlayback(0.15f);
            
            // Must run before SetDefaultSelectable at the end of Open, because it is what assigns
            // _defaultSelectable.
            SetContinueButton();
            preview.Setup();

            // Null until Load's callback has run; in that case the callback builds the preview
            // instead.
            if (_previewPrefab)
            {
                SetupPreview(_previewPrefab);
            }

            SetControlsOverlay();
            
            _level.MainPlayer.Controls.SelectionController.SetDefaultSelectable(_defaultSelectable);
        }

        public override void Close(bool animate = true)
        {
            if (!Opened)
            {
                return;
            }
            
            // Removes exactly the listeners that Open added, with the same names, handlers and
            // priority, before the base close runs.
            _level.MainPlayer.Controls.RemoveListener("UIButtonDown", QuitButton, 0);
            _level.MainPlayer.Controls.RemoveListener("UIButtonRight", OnSelect, 0);
            _level.MainPlayer.Controls.SelectionController.Deselect();
            
            base.Close(animate);
        }

        protected override void Closed()
        {
            preview.Release();
            base.Closed();
        }
        #endregion
        
        /// <summary>
        /// Fades the button panel back in, then restores the default selection and the overlay;
        /// StartNewGamePopup.GoBack returns here.
        /// </summary>
        public void ShowButtons()
        {
            ToggleContent(true);
            _level.MainPlayer.Controls.SelectionController.SetDefaultSelectable(_defaultSelectable);
            SetControlsOverlay();
        }

        public void StartGameButton()
        {
            StartGame();
        }

        public void SettingsButton()
        {
            // Closes without animation before opening Settings.
            Close(false);
            _gameUI.OpenScreen(GameScreenType.Settings, true);
        }

        public void CreditsButton()
        {
            // Does nothing when no GameManager instance exists.
            if (!GameManager.I)
            {
                return;
            }
            GameManager.I.ChangeLevel(creditsLevelIndex - 1, -1, 0f, StartGameStateType.Gameplay, StartGameSourceType.MainMenu);
        }
        
        /// <summary>
        /// Input-system entry point; it reacts only to the Performed phase, so the other phases of
        /// the same press are ignored.
        /// </summary>
        private void QuitButton(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Performed)
            {
                return;
            }
            QuitButton();
        }

        public void QuitButton()
        {
            // Unhooks the menu's input and hides the overlay while the exit popup is open;
            // QuitCanceled adds the same listeners back.
            _level.MainPlayer.Controls.RemoveListener("UIButtonDown", QuitButton, 0);
            _level.MainPlayer.Controls.RemoveListener("UIButtonRight", OnSelect, 0);
            _level.MainPlayer.Controls.SelectionController.Deselect();
            _controlsOverlay.Hide();
            exitPopUp.Open();
        }

        public void QuitCanceled()
        {
            // Counterpart of QuitButton that restores the input listeners, the overlay and the
            // default selection.
            _level.MainPlayer.Controls.AddListener("UIButtonDown", QuitButton, 0);
            _level.MainPlayer.Controls.AddListener("UIButtonRight", OnSelect, 0);
            SetControlsOverlay();
            _level.MainPlayer.Controls.SelectionController.SetDefaultSelectable(_defaultSelectable);
        }

        public void SteamButton()
        {
            Application.OpenURL(ExternalLinks.Steam);
        }

        public void StartGame()
        {
            GameUI.I.ClickFeedback(SoundManager.ButtonType.TapToStart);
            _controlsOverlay.Hide();
            // Closes with animation, then the save slot screen opens.
            Close();
            _gameUI.OpenScreen(GameScreenType.SaveSlot);
        }

        private void SetContinueButton()
        {
            // Any recorded playtime above zero shows the continue content, while zero shows the
            // start-new-game content; exactly one of the two is active afterwards.
            if (SaveManager.I.Time.TotalPlaytime > 0f)
            {
                startNewGameButtonContent.SetActive(false);
                continueButtonContent.SetActive(true);
            }
            else
            {
                continueButtonContent.SetActive(false);
                startNewGameButtonContent.SetActive(true);
            }

            _defaultSelectable = defaultSelectable;
        }

        private void SetupPreview(PreviewObject previewPrefab)
        {
            // A true result from Show ends the method here; otherwise a new instance is built and
            // then registered under the prefab's name by Add at the end.
            if (preview.Show(previewPrefab.name))
            {
                return;
            }

            var previewObject = Instantiate(previewPrefab);
            previewObject.Initialize(preview.Scene);

            _previewCameraTransform = preview.Scene.Camera.transform;
            // Transforms[0] supplies the pose that the preview camera copies, and Transforms[1] is
            // checked for the renderer that receives the unscaled-time toggle.
            _previewCameraTargetTransform = previewObject.Transforms[0];
            SyncPreviewCameraWithTarget();

            if (previewObject.Transforms[1].TryGetComponent<MeshRenderer>(out var meshRenderer))
            {
                // Reads the renderer's current block first so that its other per-renderer
                // overrides survive, then sets the toggle to 1 and writes the block back.
                meshRenderer.GetPropertyBlock(_previewPropertyBlock);

                _previewPropertyBlock.SetFloat(ShaderHash.UNSCALED_TIME_TOGGLE, 1f);

                meshRenderer.SetPropertyBlock(_previewPropertyBlock);
            }

            preview.Add(previewPrefab.name, previewObject);
        }

        private void SetControlsOverlay()
        {
            // A single overlay entry maps UIButtonRight to OnSelect under the title "select".
            var buttonDatas = new List<ControlsOverlayButtonData>
            {
                new ControlsOverlayButtonData()
                    .AddInputAction("UIButtonRight")
                    .SetClickCallback(OnSelect)
                    .SetTitle("select")
                    .Validate()
            };
            _controlsOverlay.Show(buttonDatas, false, true);
        }

        private void Update()
        {
            // Reads LevelManager's current level anew on each frame rather than using _level.
            var selectedGameObject = LevelManager.I.CurrentLevel.MainPlayer.Controls.SelectionController.MultiplayerEventSystem.currentSelectedGameObject;
            
            // A null selection doesn't clear the cache, so OnSelect still targets the last object
            // that was selected.
            if(selectedGameObject != null && selectedGameObject != _selectedGameObject)
            {
                _selectedGameObject = selectedGameObject;
            }
        }

        private void OnSelect(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Performed)
            {
                return;
            }
            OnSelect();
        }

        private void OnSelect()
        {
            // Clicks the cached selection only if it carries a CustomButton; other objects are
            // ignored.
            var button = _selectedGameObject.GetComponent<CustomButton>();

            if (button != null)
            {
                button.OnClick?.Invoke();
            }
        }

        private void ToggleContent(bool enable)
        {
            // Kills any running fade so that two fades never drive the alpha at once; the killed
            // tween's OnKill nulls the field.
            _contentTween?.Kill();

            if (enable)
            {
                // Activated before the fade-in starts, so the fade is visible from the beginning.
                contentCanvasGroup.gameObject.SetActive(true);

                // SetUpdate(true) runs the fade on unscaled time, so it still plays while
                // Time.timeScale is 0.
                _contentTween = contentCanvasGroup
                    .DOFade(1f, ToggleDuration)
                    .SetEase(Ease.InOutCubic)
                    .SetUpdate(true)
                    .OnKill(() =>
                    {
                        _contentTween = null;
                    });
            }
            else
            {
                // The panel is deactivated only when the fade-out completes, so a fade-out killed
                // by a new fade-in leaves it active.
                _contentTween = contentCanvasGroup
                    .DOFade(0f, ToggleDuration)
                    .SetEase(Ease.InOutCubic)
                    .SetUpdate(true)
                    .OnComplete(() =>
                    {
                        contentCanvasGroup.gameObject.SetActive(false);
                    })
                    .OnKill(() =>
                    {
                        _contentTween = null;
                    });
            }
        }

        private void SyncPreviewCameraWithTarget()
        {
            // Snaps the camera to the target's world position and rotation in one call.
            _previewCameraTransform.SetPositionAndRotation(_previewCameraTargetTransform.position, _previewCameraTargetTransform.rotation);
        }
        
        public void SoundOnButtons()
        {
            SoundManager.I.OpenMainMenu();
        }
    }
}
