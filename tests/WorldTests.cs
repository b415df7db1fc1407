using System.Linq;
using Pawns.Player;
using Start;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The world as the player goes through it: moving and looking, teleports, gathering, construction and refineries,
    /// with the level content placed in the level scene as a level scene holds it.
    /// </summary>
    [Collection(Game.Collection)]
    public class WorldTests
    {
        readonly Game game;

        public WorldTests(Game game) => this.game = game;

        static InputAction Action(Player player, string name) => player.Input.actions.FindAction(name);

        static void Raise(Player player, string name, InputActionPhase phase, InputControl device, object value = null)
            => Assert.True(Action(player, name).Raise(phase, device, value), $"{name} is not enabled");

        /// <summary>
        /// From the main menu into play the way the player goes: start game, the save slot in use, ready on the co-op
        /// screen; returns once the player's controls are on.
        /// </summary>
        Player Playing()
        {
            game.ToMainMenu();
            game.Logged.Clear();
            GameUI.I.MainMenuScreen.StartGameButton();
            var slots = GameUI.I.SaveSlotScreen;
            game.Until(() => slots.Opened && !slots.Toggling, what: "no save slot screen");
            slots.UseSaveSlot(slots.SelectedSaveSlotElement);
            var player = game.Player;
            game.Until(() => GameUI.I.CurrentScreen.Type == GameScreenType.Coop, what: "no co-op screen");
            // Join, then ready (a player already joined is ready at the first press).
            game.Tick();
            Raise(player, "UIButtonRight", InputActionPhase.Performed, Keyboard.current);
            game.Tick();
            Action(player, "UIButtonRight").Raise(InputActionPhase.Performed, Keyboard.current);
            game.Until(() => GameManager.I.GameStarted && player.Controls.Enabled && GameUI.I.CurrentScreen.Type == GameScreenType.Gameplay,
                what: "play never started");
            return player;
        }

        [Fact]
        public void ForwardInputMovesThePlayerAndLookTurnsTheCamera()
        {
            var player = Playing();
            var start = player.transform.position;
            var yaw = player.CameraController.FreeLookValueX;

            Raise(player, "Move", InputActionPhase.Performed, Keyboard.current, new Vector2(0, 1));
            game.Tick(30);
            Raise(player, "Move", InputActionPhase.Canceled, Keyboard.current);

            var moved = player.transform.position - start;
            Assert.True(moved.magnitude > 0.5f, $"moved {moved}");
            Assert.True(Vector3.Dot(moved, player.Input.camera.transform.forward) > 0, $"moved {moved} against the view");

            Raise(player, "LookToggle", InputActionPhase.Performed, Mouse.current);
            Raise(player, "Look", InputActionPhase.Performed, Mouse.current, new Vector2(1, 0));
            game.Tick(10);
            Assert.True(player.CameraController.FreeLookValueX > yaw, $"yaw {yaw} -> {player.CameraController.FreeLookValueX}");
            game.Clean();
        }
    }
}
