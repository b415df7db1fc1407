using System.IO;
using System.Linq;
using Cinemachine;
using InputManagement;
using Start;
using TMPro;
using UI.Elements.Selectable;
using UI.Screens.MainMenuScreen;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The menus: the boot's main menu, and the screens the player goes through from it.</summary>
    [Collection(Game.Collection)]
    public class MenuTests
    {
        readonly Game game;

        public MenuTests(Game game) => this.game = game;

        static GameUI UI => GameUI.I;

        /// <summary>Raises an input action of the main user's player, from the keyboard.</summary>
        static void Press(string action, InputActionPhase phase = InputActionPhase.Performed)
            => Assert.True(InputManager.I.MainUser.Player.Input.actions.FindAction(action).Raise(phase, Keyboard.current), action);

        bool On(GameScreenType type) => UI.CurrentScreen && UI.CurrentScreen.Type == type && UI.CurrentScreen.Opened && !UI.CurrentScreen.Toggling;

        /// <summary>A click on the screen's button linked to the method: the pointer's press selects it, its click uses it.</summary>
        internal static void Click(GameScreen screen, string method)
        {
            var button = screen.GetComponentsInChildren<CustomButton>(true)
                .Single(b => b.OnClick.GetPersistentEventCount() > 0 && b.OnClick.GetPersistentMethodName(0) == method);
            button.OnPointerDown(null);
            button.OnPointerClick(null);
        }

        /// <summary>Start game, the main menu's first button: the save-slot screen.</summary>
        void OpenSaveSlots()
        {
            game.Select();
            game.Until(() => On(GameScreenType.SaveSlot), what: "no save-slot screen");
        }

        /// <summary>Start game, then the slot in use: the co-op screen.</summary>
        void OpenCoop()
        {
            OpenSaveSlots();
            UI.SaveSlotScreen.UseSaveSlot(UI.SaveSlotScreen.SelectedSaveSlotElement);
            game.Until(() => On(GameScreenType.Coop), what: "no co-op screen");
        }

        /// <summary>In play: Menu pauses, and the pause screen's Exit goes back to the main menu.</summary>
        void PauseAndExit()
        {
            Press("Menu");
            game.Until(() => On(GameScreenType.Pause), what: "no pause screen");
            Assert.Equal(0f, Time.timeScale);
            Click(UI.PauseScreen, nameof(UI.PauseScreen.ExitToMainMenu));
            game.Until(() => Boot.AtMainMenu() && !GameManager.Restarting && !GameManager.I.GameStarted, what: "no main menu after Exit");
        }

        [Fact]
        public void BootShowsTheMainMenuWithTheKeyboardPlayer()
        {
            game.ToMainMenu();
            Assert.Equal(Boot.LevelKey, LevelManager.I.CurrentLevel.Data.Key);
            Assert.Same(LevelManager.I.CurrentLevel.MainPlayer, InputManagement.InputManager.I.MainUser.Player);
            game.Clean();
        }

        [Fact]
        public void MenusLeadToTheSlotsSettingsQuitPopUpPauseAndCredits()
        {
            game.Logged.Clear();
            game.ToMainMenu();
            var menu = UI.MainMenuScreen;

            Click(menu, nameof(menu.SettingsButton));
            game.Until(() => On(GameScreenType.Settings), what: "no settings screen");
            UI.SettingsScreen.Back();
            game.Until(() => On(GameScreenType.MainMenu), what: "settings' Back didn't return");

            // Quit asks first: the release of the press that opened the pop-up answers nothing, a click on Cancel closes
            // it, and a press and release of UIButtonDown in it does too.
            var quits = 0;
            System.Action quit = () => quits++;
            Application.quitting += quit;
            var popUp = menu.GetComponentInChildren<ExitPopUp>(true);
            Press("UIButtonDown");
            Press("UIButtonDown", InputActionPhase.Canceled);
            Assert.True(popUp.gameObject.activeSelf);
            Click(menu, nameof(popUp.Cancel));
            Assert.False(popUp.gameObject.activeSelf);
            InputManager.I.MainUser.Player.Controls.SelectionController.MultiplayerEventSystem.SetSelectedGameObject((GameObject)Boot.Get(menu, "exitButton"));
            game.Select();
            Press("UIButtonRight", InputActionPhase.Canceled);
            Assert.True(popUp.gameObject.activeSelf);
            Press("UIButtonDown", InputActionPhase.Started);
            Press("UIButtonDown", InputActionPhase.Canceled);
            Application.quitting -= quit;
            Assert.Equal(0, quits);
            Assert.False(popUp.gameObject.activeSelf);
            Assert.True(Boot.AtMainMenu());

            OpenSaveSlots();
            Press("UIButtonDown", InputActionPhase.Started);
            game.Until(() => On(GameScreenType.MainMenu), what: "the slots' back didn't return");

            game.Clean();
            game.Play();
            Assert.Equal(1f, Time.timeScale);
            // The pause screen's first button, Back to game, resumes play.
            Press("Menu");
            game.Until(() => On(GameScreenType.Pause), what: "no pause screen");
            game.Select();
            game.Until(() => On(GameScreenType.Gameplay), what: "Back to game didn't resume play");
            Assert.Equal(1f, Time.timeScale);
            PauseAndExit();

            menu = UI.MainMenuScreen;
            Click(menu, nameof(menu.CreditsButton));
            game.Until(() => GameManager.I.GameStarted && LevelManager.I.CurrentLevel.Data.Key == Boot.CreditsLevelKey, what: "no credits level");
            PauseAndExit();
            Assert.Equal(Boot.LevelKey, LevelManager.I.CurrentLevel.Data.Key);
            game.Clean();
        }

        [Fact]
        public void PlayIsWrittenToItsSlotAnotherSlotStartsEmptyAndDeletingASlotRemovesItsFolder()
        {
            game.Logged.Clear();
            game.ToMainMenu();
            var slot = SaveManager.I.Settings.SaveSlotIndex;
            // Rock, which a release build's load never checks (more than 10 wood, say, is cleared as cheated).
            var rock = SaveManager.I.Resources.GetResourceAmount(ResourceType.Rock);
            var playtime = Mathf.Max(0f, SaveManager.I.Time.TotalPlaytime);

            game.Play();
            SaveManager.I.Resources.AddResource(ResourceType.Rock, 7);
            game.Tick(120);
            PauseAndExit();

            // The slot's files hold the play, and the slot screen shows it filled.
            var folder = $"{SaveManager.I.RemoteDirectory}/{slot}";
            Assert.True(SaveManager.I.LoadSaveFile(SaveManager.I.GetFileInfo(folder, ResourceSave.FileName), out ResourceSave resources));
            Assert.Equal(rock + 7, resources.GetResourceAmount(ResourceType.Rock));
            Assert.True(SaveManager.I.LoadSaveFile(SaveManager.I.GetFileInfo(folder, TimeSave.FileName), out TimeSave time));
            Assert.InRange(time.TotalPlaytime, playtime + 2f, playtime + 10f);
            OpenSaveSlots();
            var filled = UI.SaveSlotScreen.SelectedSaveSlotElement;
            Assert.Equal(slot, filled.Index);
            Assert.False(filled.IsEmpty);
            Assert.Equal(PlaytimeCounter.I.GetText(), filled.GetComponentsInChildren<TMP_Text>(true).First(text => text.name == "playtimeText").text);

            // Another slot, never played: a press selects it, the next uses it, and play restarts on its empty saves.
            var empty = UI.SaveSlotScreen.GetComponentsInChildren<SaveSlotElement>(true).First(element => element.Index != slot && element.IsEmpty);
            Assert.Equal("Empty", empty.GetComponentsInChildren<TMP_Text>(true).First(text => text.name == "planetNameText").text);
            empty.OnPointerDown(null);
            empty.OnPointerDown(null);
            game.Until(() => !GameManager.Restarting && GameManager.I.GameStarted, what: "no play on the other slot");
            Assert.Equal(empty.Index, SaveManager.I.Settings.SaveSlotIndex);
            Assert.Equal(0, SaveManager.I.Resources.GetResourceAmount(ResourceType.Rock));
            Assert.True(SaveManager.I.Time.TotalPlaytime < 1f);

            // Deleting the slot in use: Delete opens the pop-up, whose back keeps the slot; holding Delete removes the
            // slot's folder and empties its saves in memory, and using it again starts it over.
            SaveManager.I.Resources.AddResource(ResourceType.Rock, 3);
            PauseAndExit();
            OpenSaveSlots();
            var inUse = UI.SaveSlotScreen.SelectedSaveSlotElement;
            Assert.Equal(empty.Index, inUse.Index);
            Press("UIButtonUp", InputActionPhase.Started);
            game.Tick(15);
            Press("UIButtonDown", InputActionPhase.Started);
            game.Tick(15);
            Assert.False(inUse.IsEmpty);
            Press("UIButtonUp", InputActionPhase.Started);
            game.Tick(15);
            Press("UIButtonUp", InputActionPhase.Started);
            game.Until(() => inUse.IsEmpty, 120, "holding Delete didn't delete the slot");
            Press("UIButtonUp", InputActionPhase.Canceled);
            Assert.False(Directory.Exists(Path.Combine(Application.persistentDataPath, $"{SaveManager.I.RemoteDirectory}/{inUse.Index}")));
            Assert.True(Directory.Exists(Path.Combine(Application.persistentDataPath, folder)));
            Assert.Equal(0, SaveManager.I.Resources.GetResourceAmount(ResourceType.Rock));
            UI.SaveSlotScreen.UseSaveSlot(inUse);
            game.Until(() => !GameManager.Restarting && GameManager.I.GameStarted, what: "the deleted slot didn't start over");
            Assert.Equal(inUse.Index, SaveManager.I.Settings.SaveSlotIndex);
            Assert.Equal(0, SaveManager.I.Resources.GetResourceAmount(ResourceType.Rock));
            game.ToMainMenu();
            game.Clean();
        }

        /// <summary>A control of the settings screen, named after its field.</summary>
        static T Control<T>(string name) where T : Component
            => UI.SettingsScreen.GetComponentsInChildren<T>(true).First(control => control.name == name);

        static CinemachineFreeLook FreeLook => LevelManager.I.CurrentLevel.MainPlayer.CameraController.GetComponentInChildren<CinemachineFreeLook>(true);

        [Fact]
        public void SettingsReachTheMixerFrameRateCameraAndScreenAndTheNextStartReadsThemBack()
        {
            game.Logged.Clear();
            game.ToMainMenu();
            var saved = SaveManager.I.Settings;
            var volume = saved.MasterVolume > 0.5f ? 0.25f : 0.75f;
            var rateIndex = saved.FrameRate == 120 ? 1 : 3;
            var frameRate = new[] { 30, 60, 90, 120 }[rateIndex];
            var sensitivity = Mathf.InverseLerp(30f, 100f, saved.CameraSensitivity.x) > 0.5f ? 0.2f : 0.8f;

            UI.MainMenuScreen.SettingsButton();
            game.Until(() => On(GameScreenType.Settings), what: "no settings screen");
            UI.SettingsScreen.SelectTab(SettingsTabType.Audio);
            Control<Slider>("masterVolume").value = volume;
            UI.SettingsScreen.SelectTab(SettingsTabType.Graphics);
            // The slider's far end reads the word for no cap, and a step its number.
            Control<Slider>("frameRateSlider").value = Control<Slider>("frameRateSlider").maxValue;
            Assert.Equal("Unlimited", Control<TMP_Text>("frameRateText").text);
            Control<Slider>("frameRateSlider").value = rateIndex;
            Assert.Equal($"{frameRate}", Control<TMP_Text>("frameRateText").text);
            var windowed = !saved.WindowMode;
            Control<SelectableOptions>("resolution").SelectPreviousOption();
            Control<Toggle>("windowModeToggle").isOn = windowed;
            var resolutionIndex = Control<SelectableOptions>("resolution").SelectedOptionIndex;
            var resolution = Screen.resolutions[resolutionIndex];
            UI.SettingsScreen.SelectTab(SettingsTabType.General);
            Control<Slider>("cameraSensitivity").value = sensitivity;

            void AssertApplied()
            {
                Assert.Equal(Mathf.Lerp(-80f, 0f, volume), SoundManager.I.Settings.GetParameter(Sound.MASTER), 3);
                Assert.Equal(frameRate, Application.targetFrameRate);
                Assert.Equal(Mathf.Lerp(30f, 100f, sensitivity), FreeLook.m_XAxis.m_MaxSpeed, 3);
                Assert.Equal(Mathf.Lerp(0.3f, 1f, sensitivity), FreeLook.m_YAxis.m_MaxSpeed, 3);
                Assert.Equal((resolution.width, resolution.height, !windowed), (Screen.width, Screen.height, Screen.fullScreen));
            }
            AssertApplied();
            UI.SettingsScreen.Back();
            game.Until(() => On(GameScreenType.MainMenu), what: "settings' Back didn't return");

            // The next start: the scene restarts, its new SaveManager loads the settings file, and its settings
            // manager, new player camera and settings screen take them. The engine's frame rate cap and display and the
            // sound manager's mixer outlive the scene: they are put back first, so the start must set them again.
            Application.targetFrameRate = -1;
            Screen.SetResolution(Screen.resolutions[^1].width, Screen.resolutions[^1].height, windowed);
            SoundManager.I.Settings.AdjustMaster(1f);
            GameManager.I.RestartScene(StartGameStateType.MainMenu);
            game.Until(() => Boot.AtMainMenu() && !GameManager.Restarting, what: "no main menu after the restart");
            Assert.NotSame(saved, SaveManager.I.Settings);
            AssertApplied();
            UI.MainMenuScreen.SettingsButton();
            game.Until(() => On(GameScreenType.Settings), what: "no settings screen");
            Assert.Equal(volume, Control<Slider>("masterVolume").value, 3);
            Assert.Equal(rateIndex, Control<Slider>("frameRateSlider").value);
            Assert.Equal(sensitivity, Control<Slider>("cameraSensitivity").value, 3);
            UI.SettingsScreen.SelectTab(SettingsTabType.Graphics);
            Assert.Equal(resolutionIndex, Control<SelectableOptions>("resolution").SelectedOptionIndex);
            Assert.Equal(windowed, Control<Toggle>("windowModeToggle").isOn);
            // The display back to its defaults for the other tests.
            UI.SettingsScreen.ResetCurrentTab();
            UI.SettingsScreen.Back();
            game.Until(() => On(GameScreenType.MainMenu), what: "settings' Back didn't return");
            game.Clean();
        }

        /// <summary>On the co-op screen, the pad's join makes it the second user; a few frames pass, as a person takes, for
        /// the joined player's skin preview to load.</summary>
        InputUser Join(Gamepad pad)
        {
            Boot.JoinAction.Raise(InputActionPhase.Performed, pad);
            Assert.True(InputManager.I.TryGetUser(1, out var user));
            game.Tick(5);
            return user;
        }

        [Fact]
        public void AGamepadJoinsSplitsTheScreenPlaysAlongAndLeavingFromThePauseScreenResumesPlay()
        {
            game.Logged.Clear();
            game.ToMainMenu();
            OpenCoop();
            // The save-slot screen's hints went with it.
            Assert.Empty(UI.ControlsOverlay.GetComponentsInChildren<ControlsOverlayButton>());

            var pad = InputSystem.AddDevice<Gamepad>();
            try
            {
                var second = Join(pad);
                Assert.Equal(new InputDevice[] { pad }, second.Devices);
                // A slot shows its state's panel alone: a free one no "Ready", a joined one no join prompt.
                foreach (var slot in UI.CoopScreen.GetComponentsInChildren<CoopScreenPlayer>())
                    Assert.False(((TMP_Text)Boot.Get(slot, slot.Joined ? "infoPanelTitleText" : "characterTitleText")).isActiveAndEnabled, $"slot {slot.Index}");
                var first = InputManager.I.MainUser.Player;
                Rect left = first.Input.camera.rect, right = second.Player.Input.camera.rect;
                Assert.Equal(0.5f, left.width * left.height, 3);
                Assert.Equal(0.5f, right.width * right.height, 3);
                Assert.NotEqual(left, right);

                Press("UIButtonRight");
                Assert.False(GameManager.I.GameStarting);
                Assert.True(second.Player.Input.actions.FindAction("UIButtonRight").Raise(InputActionPhase.Performed, pad));
                game.Until(() => GameManager.I.GameStarted, what: "play never started");
                Assert.Equal(2, LevelManager.I.CurrentLevel.PlayerCount);

                // In play, the pause screen's player settings lead back to the co-op screen, where the pad's back leaves.
                Press("Menu");
                game.Until(() => On(GameScreenType.Pause), what: "no pause screen");
                Click(UI.PauseScreen, nameof(UI.PauseScreen.PlayerSettingsButton));
                game.Until(() => On(GameScreenType.Coop), what: "no co-op screen from the pause screen");
                Assert.True(second.Player.Input.actions.FindAction("UIButtonDown").Raise(InputActionPhase.Performed, pad));
                game.Tick();
                Assert.False(InputManager.I.TryGetUser(1, out _));
                Assert.Equal(1, LevelManager.I.CurrentLevel.PlayerCount);
                Assert.Equal(new Rect(0, 0, 1, 1), first.Input.camera.rect);
                // Ready again: play resumes, the player moves, and Menu pauses again.
                Press("UIButtonRight");
                game.Until(() => On(GameScreenType.Gameplay), what: "no way back to play");
                Assert.Equal(1f, Time.timeScale);
                Assert.True(SoundManager.I.Outputs.AmbientMain[0].isPlaying, "the ambience stayed paused");
                var start = first.transform.position;
                first.Input.actions.FindAction("Move").Raise(InputActionPhase.Performed, Keyboard.current, new Vector2(0, 1));
                game.Tick(30);
                first.Input.actions.FindAction("Move").Raise(InputActionPhase.Canceled, Keyboard.current);
                Assert.True(Vector3.Distance(start, first.transform.position) > 0.5f, "the player didn't move");
                Press("Menu");
                game.Until(() => On(GameScreenType.Pause), what: "Menu no longer pauses");
            }
            finally
            {
                InputSystem.RemoveDevice(pad);
            }
            game.ToMainMenu();
            game.Clean();
        }

        /// <summary>The pause screen's rules co-op rests on: while paused the host holds every device and Back resumes at
        /// the earlier speed with each device back with its player; a pad unplugged while paused takes its player out.</summary>
        [Fact]
        public void PauseLendsEveryDeviceToTheHostAndAPadUnpluggedMeanwhileLeaves()
        {
            game.Logged.Clear();
            game.ToMainMenu();
            OpenCoop();
            var pad = InputSystem.AddDevice<Gamepad>();
            try
            {
                var second = Join(pad);
                Press("UIButtonRight");
                second.Player.Input.actions.FindAction("UIButtonRight").Raise(InputActionPhase.Performed, pad);
                game.Until(() => GameManager.I.GameStarted, what: "play never started");
                var host = InputManager.I.MainUser;

                Press("Menu");
                game.Until(() => On(GameScreenType.Pause), what: "no pause screen");
                Assert.Contains(pad, host.Devices);
                Assert.Empty(second.Devices);
                Press("UIButtonDown");
                Assert.Equal(1f, Time.timeScale);
                Assert.DoesNotContain(pad, host.Devices);
                Assert.Equal(new InputDevice[] { pad }, second.Devices);

                Press("Menu");
                game.Until(() => On(GameScreenType.Pause), what: "no pause screen");
                InputSystem.RemoveDevice(pad);
                Press("UIButtonDown");
                game.Tick();
                Assert.False(InputManager.I.TryGetUser(1, out _));
                Assert.Equal(1, LevelManager.I.CurrentLevel.PlayerCount);
                Assert.Equal(new Rect(0, 0, 1, 1), host.Player.Input.camera.rect);
            }
            finally
            {
                if (pad.added) InputSystem.RemoveDevice(pad);
            }
            game.ToMainMenu();
            game.Clean();
        }

        /// <summary>The settings screen's rules: opened from the pause screen its Back returns there; holding reset puts the
        /// open tab back to its defaults, applied and saved.</summary>
        [Fact]
        public void SettingsFromPauseGoBackToPauseAndHoldingResetRestoresTheTabsDefaults()
        {
            game.Play();
            Press("Menu");
            game.Until(() => On(GameScreenType.Pause), what: "no pause screen");
            Click(UI.PauseScreen, nameof(UI.PauseScreen.OpenSettings));
            game.Until(() => On(GameScreenType.Settings), what: "no settings screen");
            UI.SettingsScreen.SelectTab(SettingsTabType.Audio);
            var volume = Control<Slider>("masterVolume");
            volume.value = 0.3f;
            Assert.Equal(0.3f, SaveManager.I.Settings.MasterVolume, 3);

            Press("UIButtonUp", InputActionPhase.Started);
            game.Until(() => volume.value == 1f, 120, "holding reset didn't reset the tab");
            Press("UIButtonUp", InputActionPhase.Canceled);
            Assert.Equal(1f, SaveManager.I.Settings.MasterVolume);
            Assert.Equal(0f, SoundManager.I.Settings.GetParameter(Sound.MASTER), 3);

            UI.SettingsScreen.Back();
            game.Until(() => On(GameScreenType.Pause), what: "settings' Back didn't return to the pause screen");
            Assert.True(SaveManager.I.LoadSaveFile(SaveManager.I.Settings.FileInfo, out SettingsSave written));
            Assert.Equal(1f, written.MasterVolume);
            Assert.Equal(0f, Time.timeScale);
            UI.PauseScreen.BackToGame();
            Assert.Equal(1f, Time.timeScale);
            game.ToMainMenu();
            game.Clean();
        }
    }
}
