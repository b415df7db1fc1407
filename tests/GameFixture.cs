using System;
using System.Collections.Generic;
using System.IO;
using Pawns.Player;
using Start;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Tests
{
    /// <summary>The jobs' tests: they share one boot of the game, as start/ boots it.</summary>
    [CollectionDefinition(Game.Collection)]
    public class GameCollection : ICollectionFixture<Game>
    {
    }

    /// <summary>
    /// One boot per test process (the game's static caches outlive the engine world), in a persistent data folder of
    /// its own. Tests go from the main menu the way the player goes, and back to it the way the game does.
    /// </summary>
    public sealed class Game : IDisposable
    {
        public const string Collection = "Game";

        public readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>The exceptions and errors the game logged since the last <see cref="Clean"/>.</summary>
        public readonly List<string> Logged = new List<string>();

        public Game()
        {
            System.Environment.SetEnvironmentVariable(Application.PersistentDataPathVariable, DataPath);
            Host.Reset();
            Application.logMessageReceived += (message, stackTrace, type) =>
            {
                // The one error each game scene logs: the Steam client is not running, and the game plays on without it.
                if (message.Contains("SteamAPI_Init() failed")) return;
                if (type == LogType.Exception || type == LogType.Error || type == LogType.Assert) Logged.Add($"{type}: {message}\n{stackTrace}");
            };
            var failure = Boot.Run(Program.FrameBudget);
            if (failure != null) throw new InvalidOperationException(failure);
        }

        public Player Player => LevelManager.I.CurrentLevel.MainPlayer;

        public void Tick(int frames = 1, float deltaTime = 1f / 60f)
        {
            for (var i = 0; i < frames; i++) Host.Tick(deltaTime);
        }

        /// <summary>Runs frames until the condition holds, failing the test when it doesn't within the budget.</summary>
        public void Until(Func<bool> condition, int maxFrames = 3000, string what = null)
            => Assert.True(Host.TickUntil(condition, maxFrames), what ?? "the game never got there");

        /// <summary>Asserts that the game logged no exception or error since the last call, and forgets what it logged.</summary>
        public void Clean()
        {
            var logged = string.Join("\n", Logged);
            Logged.Clear();
            Assert.True(logged.Length == 0, logged);
        }

        /// <summary>Back to the main menu the way the game goes there: the scene restarts into the main menu.</summary>
        public void ToMainMenu()
        {
            if (Boot.AtMainMenu() && !GameManager.I.GameStarted) return;
            GameManager.I.Unpause();
            GameManager.I.RestartScene(StartGameStateType.MainMenu);
            Until(() => Boot.AtMainMenu() && !GameManager.Restarting, what: "no main menu after the restart");
        }

        /// <summary>
        /// From the main menu into play the way the player goes: Start game, the save slot in use, then ready on the co-op
        /// screen; returns once play has started. <paramref name="frame"/> runs before each frame from the ready on.
        /// </summary>
        public Player Play(Action frame = null)
        {
            ToMainMenu();
            // What the restart logged, tearing down an earlier test's scene, belongs to that test.
            Logged.Clear();
            // Start game, the main menu's selected button.
            Select();
            var slots = GameUI.I.SaveSlotScreen;
            Until(() => slots.Opened && !slots.Toggling, what: "no save-slot screen");
            slots.UseSaveSlot(slots.SelectedSaveSlotElement);
            Until(() => GameUI.I.CurrentScreen.Type == GameScreenType.Coop && GameUI.I.CurrentScreen.Opened && !GameUI.I.CurrentScreen.Toggling,
                what: "no co-op screen");
            // The keyboard user is joined from the start: its select readies it.
            Player.Input.actions.FindAction("UIButtonRight").Raise(InputActionPhase.Performed, Keyboard.current);
            Until(() => { frame?.Invoke(); return GameManager.I.GameStarted; }, what: "play never started");
            return Player;
        }

        /// <summary>UIButtonRight, a frame after the screen shows its selection: the main menu or the pause screen uses its selected button.</summary>
        public void Select()
        {
            Tick();
            Assert.True(Player.Input.actions.FindAction("UIButtonRight").Raise(InputActionPhase.Performed, Keyboard.current), "UIButtonRight is not enabled");
        }

        /// <summary>
        /// Swings the equipped tool: ButtonLeft held. The skin's animator (whose controller would enter the swing's
        /// state on its action layer) plays a swing state there, as the stand-in animator has no controller.
        /// </summary>
        public static void Swing(Player player)
        {
            player.Skin.Animator.Play("Swing", 1, 0f);
            Assert.True(player.Input.actions.FindAction("ButtonLeft").Raise(InputActionPhase.Performed, Keyboard.current), "ButtonLeft is not enabled");
        }

        /// <summary>
        /// One swing of the player's at what is in reach, until it lands (ButtonLeft then released). A smash tool (the
        /// sword the player takes in combat) hits on its swing clip's SmashHit event, which the stand-in animator, playing
        /// no clips, doesn't call: it is called as the clip would, once the swing runs.
        /// </summary>
        public void Hit(Player player, Func<bool> landed)
        {
            Swing(player);
            Tick(2);
            Until(() => player.Actions.CurrentState == PawnActions.State.UsingTool, 120, "the player never swung");
            if (player.Inventory.Tool.ToolData.Type is ToolType.Sword or ToolType.Pickaxe or ToolType.Universal)
                player.Skin.AnimatorEventHandler.CallCustomEvent("SmashHit");
            Until(landed, 120, "the swing never landed");
            player.Input.actions.FindAction("ButtonLeft").Raise(InputActionPhase.Canceled, Keyboard.current);
        }

        public void Dispose()
        {
            Host.Reset();
            if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
        }
    }
}
