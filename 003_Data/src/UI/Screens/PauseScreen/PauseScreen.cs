/*
 * A pause screen that hands every input device to the main user while it is open. Open saves each
 * user's devices by index, strips them, and gives all devices to the main user. It then shows
 * select and back buttons on the controls overlay, sets the progress text, rebinds the main
 * player's controls, fills the pickup panel and pauses the game. Close restores the saved devices,
 * or removes a user none of whose saved devices is still added. It then removes the listeners,
 * hides the overlay, deselects and resets the autosave timer. Update tracks the last non-null
 * selection, which OnSelect clicks.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using DG.Tweening;
using InputManagement;
using UI.Elements;
using UI.PerPlayerUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UI.Screens.PauseScreen
{
    public class PauseScreen : GameScreen
    {
        [SerializeField] private Selectable defaultSelectable;
        [SerializeField] private I2.Loc.Localize progressText;
        [SerializeField] private PlanetPickupPanel pickupPanel;
        /// <summary>
        /// Keyed by user index and holds each user's devices as they were when the screen opened.
        /// </summary>
        private readonly Dictionary<int, InputDevice[]> _userDevices = new Dictionary<int, InputDevice[]>(1);
        private ControlsOverlay _controlsOverlay;
        private GameObject _selectedGameObject;

        public override void Initialize(GameUI gameUI)
        {
            base.Initialize(gameUI);
            _controlsOverlay = gameUI.ControlsOverlay;
        }

        private void Update()
        {
            var newSelectedGameObject = LevelManager.I.CurrentLevel.MainPlayer.Controls.SelectionController.MultiplayerEventSystem.currentSelectedGameObject;
            // A null selection is ignored, so select still acts on the last object that was
            // selected.
            if (newSelectedGameObject != null && newSelectedGameObject != _selectedGameObject)
                _selectedGameObject = newSelectedGameObject;
        }

        public override void Open(bool animate = true)
        {
            // A second Open would record the already stripped device lists over the saved ones.
            if (Opened) return;

            base.Open(animate);
            SoundManager.I.OnPause();

            _userDevices.Clear();
            foreach (var user in InputManager.I.Users.Values)
            {
                _userDevices.Add(user.Index, user.Devices);
                user.RemoveAllDevices();
            }

            InputManager.I.AddAllDevicesToMainUser();

            MainPlayer.Controls.SelectionController.SetDefaultSelectable(defaultSelectable);

            List<ControlsOverlayButtonData> buttonDatas = new List<ControlsOverlayButtonData>();

            buttonDatas.Add(new ControlsOverlayButtonData()
                .AddInputAction("UIButtonRight")
                .SetClickCallback(OnSelect).SetTitle("select").Validate());

            buttonDatas.Add(new ControlsOverlayButtonData()
                .AddInputAction("UIButtonDown")
                .SetTitle("back").SetClickCallback(BackToGame).Validate());

            _controlsOverlay.Show(buttonDatas, false, true);

            // The suffix is set first so the SetTerm call below shows the percentage, e.g.
            // "<planet title> - 40%".
            progressText.TermSuffix = " - " + GetPlanetProgressPercentageText();
            progressText.SetTerm("Locations/" + LevelManager.I.CurrentLevel.PlanetData.Title);
            // Clears existing bindings first, so only the back and select listeners below react while paused.
            MainPlayer.Controls.ResetActions();
            MainPlayer.Controls.AddListener("UIButtonDown", OnBackButton, 0);
            MainPlayer.Controls.AddListener("UIView", OnBackButton, 0);
            MainPlayer.Controls.AddListener("UIMenu", OnBackButton, 0);
            MainPlayer.Controls.AddListener("UIButtonRight", OnSelect, 0);

            if (pickupPanel != null)
            {
                var planetPickupTrackerData = LevelManager.I.CurrentLevel.PlanetData.DungeonPickupTrackerData;

                if (planetPickupTrackerData != null)
                {
                    pickupPanel.UpdatePickupSlots(planetPickupTrackerData.CreatePickupTrackStatusCollection());
                }
            }

            GameManager.I.Pause();
        }

        private string GetPlanetProgressPercentageText()
        {
            return Managers.ProgressTracker.FormatPercentageFloat(Managers.ProgressTracker.I
                .GetCurrentLevelProgressPercentage(true));
        }

        private void OnSelect(InputAction.CallbackContext context)
        {
            // Select and back react only to the Performed phase.
            if (context.phase != InputActionPhase.Performed) return;
            OnSelect();
        }

        private void OnSelect()
        {
            // Only a selected object with a CustomButton is clicked; otherwise nothing happens.
            if (!_selectedGameObject.TryGetComponent(out CustomButton c)) return;
            c.OnClick?.Invoke();
        }

        public override void Close(bool animate = true)
        {
            if (!Opened) return;

            foreach (var pair in _userDevices)
            {
                if (InputManager.I.TryGetUser(pair.Key, out InputUser user))
                {
                    // If no saved device of a user is still added, the user is removed. An empty
                    // saved array also leads to removal. Otherwise the user gets back exactly its
                    // saved devices.
                    if (pair.Value.FirstOrDefault(device => device.added) == null)
                    {
                        InputManager.I.RemoveUser(pair.Key);
                    }
                    else
                    {
                        user.RemoveAllDevices();
                        user.AddDevices(pair.Value);
                    }
                }
            }


            MainPlayer.Controls.RemoveListener("UIButtonDown", OnBackButton, 0);
            MainPlayer.Controls.RemoveListener("UIView", OnBackButton, 0);
            MainPlayer.Controls.RemoveListener("UIMenu", OnBackButton, 0);
            MainPlayer.Controls.RemoveListener("UIButtonRight", OnSelect, 0);

            _controlsOverlay.Hide();
            MainPlayer.Controls.SelectionController.Deselect();
            SaveManager.I.ResetAutoSaveTimer();
            base.Close(animate);
        }

        private void OnBackButton(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Performed) return;
            // Back is ignored while the debug panel is open.
            if (DebugPanel.isPanelOpened) return;
            BackToGame();
        }

        public void BackToGame()
        {
            // Close runs first, so devices are given back before each player's user switches to
            // the "Player" action map.
            Close();
            foreach (var player in LevelManager.I.CurrentLevel.Players)
            {
                if (player.User.TryGetTarget(out InputUser inputUser)) inputUser.SetActionMap("Player");
            }

            SoundManager.I.OnUnpause();
            _gameUI.OpenScreen(GameScreenType.Gameplay);
            MainPlayer.PlayerCanvas.PauseModule.AddListener();
            GameManager.I.Unpause();
        }

        public void PlayerSettingsButton()
        {
            // Unlike BackToGame, these two paths do not call Unpause or OnUnpause before opening
            // the next screen.
            Close(false);
            _gameUI.OpenScreen(GameScreenType.Coop);
        }

        public void OpenSettings()
        {
            Close(false);
            _gameUI.OpenScreen(GameScreenType.Settings, true, true);
        }

        public void ExitToMainMenu()
        {
            // From the menu level it changes to the saved previous level; from any other level it
            // restarts the scene. Both paths use the MainMenu start state.
            if (SaveManager.I.Game.CurrentLevel == GameManager.MENU_LEVEL_INDEX)
            {
                GameManager.I.ChangeLevel(SaveManager.I.Game.PreviousLevel, -1, 0, StartGameStateType.MainMenu);
            }
            else
            {
                GameManager.I.RestartScene(StartGameStateType.MainMenu);
            }
        }

        public void OpenDebugPanel()
        {
            GameUI.I.OpenDebug();
        }
    }
}
