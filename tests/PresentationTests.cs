using System.Collections.Generic;
using System.Linq;
using Start;
using TMPro;
using UI.Elements;
using UI.Elements.Selectable;
using UI.Screens.MainMenuScreen;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Tests
{
    /// <summary>What the player sees and hears: audio, the visual systems, language and controls, skins and the leaderboard screen.</summary>
    [Collection(Game.Collection)]
    public class PresentationTests
    {
        readonly Game game;

        public PresentationTests(Game game) => this.game = game;

        static void Press(Player player, string action, InputActionPhase phase = InputActionPhase.Performed, object value = null)
            => player.Input.actions.FindAction(action).Raise(phase, Keyboard.current, value);

        [Fact]
        public void MenuMusicGivesWayToTheLevelPlaylistAndClicksPlayOnTheButtonsOutput()
        {
            game.Logged.Clear();
            game.ToMainMenu();
            var outputs = SoundManager.I.Outputs;
            game.Until(() => outputs.MenuMusic.isPlaying, 60, "no menu music");
            Assert.Equal("MenuMusic", outputs.MenuMusic.clip.name);

            // The first click after loading is swallowed; a later one plays at once, one within 0.1 s of it and a suspended one don't.
            GameUI.I.ClickFeedback();
            game.Tick(10);
            GameUI.I.ClickFeedback();
            Assert.True(outputs.Buttons.isPlaying);
            game.Tick();
            GameUI.I.ClickFeedback();
            Assert.False(outputs.Buttons.isPlaying);
            game.Tick(6);
            GameUI.I.ClickFeedback(SoundManager.ButtonType.Suspend);
            Assert.False(outputs.Buttons.isPlaying);
            GameUI.I.ClickFeedback(SoundManager.ButtonType.Select);
            Assert.True(outputs.Buttons.isPlaying);

            game.Play();
            game.Until(() => outputs.GameMusic.isPlaying, 120, "no level music");
            Assert.Equal("LevelMusic", outputs.GameMusic.clip.name);
            Assert.Equal("LevelAmbience", outputs.AmbientMain[0].clip.name);
            Assert.False(outputs.MenuMusic.isPlaying);
            game.Clean();
        }

        [Fact]
        public void SkyLightCameraPanelAndMapMarkerFollowTheirInputs()
        {
            // Sampled each frame from the ready on: the sky blends over the menu-to-play camera blend (1 s).
            var blends = new List<float>();
            void Sample() => blends.Add(Shader.GetGlobalFloat(ShaderHash.SKY_BLEND));
            var player = game.Play(Sample);
            while (blends.Count < 150)
            {
                game.Tick();
                Sample();
            }
            Assert.InRange(blends.Count(blend => blend > 0f && blend < 1f), 55, 65);
            Assert.Equal(0f, blends[^1]);

            // The main player's skylight is on.
            Assert.Contains(player.GetComponentsInChildren<Light>(true), light => light.name == "skylight" && light.enabled);

            // The camera follows the player: moved along the planet, its body keeps the camera at its distance.
            var camera = player.CameraController;
            var distance = Vector3.Distance(camera.Position, player.Skin.transform.position);
            var start = camera.Position;
            player.transform.position = Quaternion.AngleAxis(10f, Vector3.right) * player.transform.position;
            game.Tick(120);
            Assert.True(Vector3.Distance(start, camera.Position) > 5f, "the camera stayed behind");
            Assert.InRange(Vector3.Distance(camera.Position, player.Skin.transform.position), distance - 0.2f, distance + 0.2f);

            // The level map, chosen on the action wheel: held for 0.35 s, the wheel opens; the stick points right, at the
            // map (the slots go clockwise from the top: inventory, map, boosters), and the release opens it. The resource
            // panel fades out over 0.1 s, and the map's marker of the player reads "P1" and turns with the player's camera.
            var panel = GameUI.I.ResourcePanel.GetComponentInChildren<CanvasGroup>();
            var wheel = player.PlayerCanvas.ActionPanel.gameObject;
            void Choose(Vector2 stick)
            {
                Press(player, "InventoryHold");
                game.Tick(18);
                Assert.False(wheel.activeSelf, "the wheel opened before 0.35 s");
                game.Tick(6);
                Assert.True(wheel.activeSelf, "the wheel never opened");
                Press(player, "Move", InputActionPhase.Performed, stick);
                Press(player, "Move", InputActionPhase.Canceled);
                Press(player, "InventoryHold", InputActionPhase.Canceled);
            }
            Choose(new Vector2(1, 0));
            var fades = 0;
            for (var frame = 0; frame < 30; frame++)
            {
                game.Tick();
                if (panel.alpha > 0f && panel.alpha < 1f) fades++;
            }
            Assert.InRange(fades, 4, 8);
            Assert.Equal(0f, panel.alpha);
            game.Tick(150);
            var marker = Object.FindObjectOfType<MapPlayerUI>();
            Assert.Equal("P1", marker.GetComponentInChildren<TextMeshProUGUI>(true).text);
            Assert.True(Quaternion.Angle(camera.Rotation, marker.transform.rotation) < 0.1f, "the marker doesn't face the camera");

            // Back in play, the stick left chooses the boosters: without offers, the booster cards.
            Press(player, "UIMap", InputActionPhase.Canceled);
            game.Tick(30);
            Assert.False(player.Boosters.HasUpgradeBoosters);
            Choose(new Vector2(-1, 0));
            game.Until(() => player.PlayerCanvas.Screens.BoosterCardScreen?.Opened == true, 120, "the booster cards never opened");
            game.Clean();
        }

        [Fact]
        public void TheToolPanelsIndicatorFollowsASwitch()
        {
            game.Logged.Clear();
            var player = game.Play();
            game.Until(() => player.Inventory.ToolEquipped, 120, "no tool equipped");
            // The HUD's indicators, in PlayerInventory's rotation: axe, sword, pickaxe.
            var indicators = player.PlayerCanvas.GetComponentsInChildren<InventoryToolIndicator>(true);
            bool[] Active() => indicators.Select(indicator => indicator.Active).ToArray();
            Press(player, "SwitchAxe", InputActionPhase.Canceled);
            Assert.Equal(new[] { true, false, false }, Active());
            Press(player, "SwitchPickaxe", InputActionPhase.Canceled);
            Assert.Equal(new[] { false, false, true }, Active());
            // The axe's item reads its level, counted from 1.
            var axe = player.PlayerCanvas.GetComponentsInChildren<ToolItem>(true).First(item => item.ToolType == ToolType.Axe);
            Assert.Matches("^Lvl [1-9]", axe.GetComponentInChildren<TMPro.TMP_Text>(true).text);
            game.Tick(5);
            game.Clean();
        }

        [Fact]
        public void LanguageAndLastUsedDeviceChangeTheControlHints()
        {
            game.Logged.Clear();
            game.ToMainMenu();
            GameUI.I.MainMenuScreen.SettingsButton();
            var settings = GameUI.I.SettingsScreen;
            game.Until(() => settings.Opened && !settings.Toggling, 120, "no settings screen");
            settings.SelectTab(SettingsTabType.General);
            game.Tick();
            string Hints() => string.Join("|", GameUI.I.ControlsOverlay.GetComponentsInChildren<ControlsOverlayButton>().Select(button => button.MyText.text));
            Assert.Contains("Back", Hints());
            Assert.Contains("ButtonsKeyboardAndMouseSheetUI", Hints());

            var languages = settings.GetComponentsInChildren<SelectableOptions>(true).First(options => options.name == "languages");
            languages.SelectNextOption();
            game.Tick();
            Assert.Contains("Zurück", Hints());
            Assert.DoesNotContain("Back", Hints());

            // The hints show the sheet of the device the player used last.
            var pad = InputSystem.AddDevice<Gamepad>();
            var navigate = game.Player.Input.actions.FindAction("Navigate");
            navigate.Raise(InputActionPhase.Performed, pad, Vector2.zero);
            game.Tick();
            Assert.DoesNotContain("ButtonsKeyboardAndMouseSheetUI", Hints());
            navigate.Raise(InputActionPhase.Performed, Keyboard.current, Vector2.zero);
            game.Tick();
            Assert.Contains("ButtonsKeyboardAndMouseSheetUI", Hints());
            InputSystem.RemoveDevice(pad);

            languages.SelectPreviousOption();
            game.Tick();
            Assert.Contains("Back", Hints());
            settings.Back();
            game.Tick(30);
            game.Clean();
        }

        [Fact]
        public void RedeemCodeUnlocksItsSkinAndTheCoopScreenOffersIt()
        {
            game.Logged.Clear();
            game.ToMainMenu();
            GameUI.I.MainMenuScreen.SettingsButton();
            var settings = GameUI.I.SettingsScreen;
            game.Until(() => settings.Opened && !settings.Toggling, 120, "no settings screen");
            settings.OpenRedeem();
            var popup = settings.GetComponentInChildren<RedeemPopUp>();
            var code = popup.GetComponentInChildren<TMP_InputField>();
            GameObject Part(string name) => popup.transform.Find(name).gameObject;

            code.text = "NOT" + Boot.RedeemCode;
            popup.RedeemSkin();
            Assert.True(Part("incorrectCode").activeSelf);
            Assert.False(Part("redeemedContent").activeSelf);

            // Save state carries over between tests: a skin an earlier test unlocked is refused as already unlocked.
            var unlockedBefore = SaveManager.I.Skins.SkinUnlocked(Boot.RedeemSkinKey);
            code.text = Boot.RedeemCode;
            popup.RedeemSkin();
            Assert.Equal(!unlockedBefore, Part("redeemedContent").activeSelf);
            Assert.True(SaveManager.I.Skins.SkinUnlocked(Boot.RedeemSkinKey));
            SaveManager.I.CheckSave(null);
            Assert.True(SaveManager.I.LoadSaveFile(SaveManager.I.Skins.FileInfo, out SkinSave saved) && saved.SkinUnlocked(Boot.RedeemSkinKey));
            popup.Close();
            settings.Back();
            game.Until(() => GameUI.I.MainMenuScreen.Opened && !GameUI.I.MainMenuScreen.Toggling, 120, "no main menu");

            GameUI.I.MainMenuScreen.StartGameButton();
            var slots = GameUI.I.SaveSlotScreen;
            game.Until(() => slots.Opened && !slots.Toggling, 120, "no save-slot screen");
            slots.UseSaveSlot(slots.SelectedSaveSlotElement);
            game.Until(() => GameUI.I.CoopScreen.Opened && !GameUI.I.CoopScreen.Toggling, 120, "no co-op screen");
            var slot = GameUI.I.CoopScreen.GetComponentsInChildren<CoopScreenPlayer>()[0];
            slot.NextCharacterButton();
            Assert.Equal(Boot.RedeemSkinKey, slot.SkinAssetReference.AssetGUID);
            slot.NextCharacterButton();
            Assert.Equal(Boot.PlayerSkinKey, slot.SkinAssetReference.AssetGUID);
            game.Tick(30);
            // Ready: play starts and the co-op screen closes, as the player leaves it.
            InputManagement.InputManager.I.MainUser.Player.Input.actions.FindAction("UIButtonRight").Raise(InputActionPhase.Performed, Keyboard.current);
            game.Until(() => GameManager.I.GameStarted, what: "play never started");
            game.ToMainMenu();
            game.Clean();
        }

        [Fact]
        public void LeaderboardScreenClosesBackToGameplay()
        {
            game.Logged.Clear();
            game.ToMainMenu();
            var board = (LeaderboardScreen)GameUI.I.Screens[GameScreenType.Null];
            // Closing it while it isn't open leaves the current screen (here the main menu) alone.
            board.CloseButton();
            Assert.Equal(GameScreenType.MainMenu, GameUI.I.CurrentScreen.Type);

            game.Play();
            board.Setup(default);
            GameUI.I.OpenScreen(GameScreenType.Null);
            game.Until(() => board.Opened && !board.Toggling, 60, "the leaderboard never opened");
            Assert.Same(board, GameUI.I.CurrentScreen);
            board.CloseButton();
            Assert.Equal(GameScreenType.Gameplay, GameUI.I.CurrentScreen.Type);
            game.Tick(10);
            game.Clean();
        }
    }
}
