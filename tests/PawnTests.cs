using System.Linq;
using Data.Repositories.BoosterRepository.Boosters;
using Data.Repositories.EffectRepository.Effects.Records;
using Start;
using Steamworks;
using UI.PerPlayerUI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using VALLALIO.Achievements;
using Xunit;

namespace Tests
{
    /// <summary>The pawns in play: the player's level and boosters, effects, combat with NPCs, and Steam achievements.</summary>
    [Collection(Game.Collection)]
    public class PawnTests
    {
        readonly Game game;

        public PawnTests(Game game) => this.game = game;

        /// <summary>Into play as the co-op screen goes there: its players' input back on the gameplay map.</summary>
        Player Play()
        {
            var player = game.Play();
            InputManagement.InputManager.I.MainUser.SetActionMap("Player");
            return player;
        }

        static void Press(Player player, string action, InputActionPhase phase = InputActionPhase.Performed)
            => player.Input.actions.FindAction(action).Raise(phase, Keyboard.current);

        [Fact]
        public void LevelUpOffersCardsAndThePickedCardRaisesHealthAcrossAReload()
        {
            game.Logged.Clear();
            var player = Play();
            int level = player.Attributes.Level, health = player.Health.HealthFull;

            player.Attributes.Experience = player.Attributes.ExperienceRequirementForNextLevel;
            Assert.Equal(level + 1, player.Attributes.Level);
            Press(player, "BoosterCards", InputActionPhase.Started);
            game.Until(() => player.PlayerCanvas.Screens.SelectBoosterScreen?.Opened == true, 300, "the booster cards never opened");
            var offered = player.Boosters.GetUpgradeBoosters().ToList();
            Assert.Equal(3, offered.Count);

            // The middle card is preselected; ButtonRight picks it.
            Press(player, "UIButtonRight");
            game.Tick(5);
            var effect = (AttributeModifiersEffectRecord)((EffectBoosterRecord)offered[1]).EffectRecord;
            int raise = (int)effect.AttributeModifiers.Single().Value.min;
            Assert.Equal(health + raise, player.Health.HealthFull);
            Assert.False(player.Boosters.HasUpgradeBoosters);

            GameManager.I.RestartScene();
            game.Until(() => !GameManager.Restarting && GameManager.I.GameStarted, what: "no play after the restart");
            Assert.Equal(health + raise, game.Player.Health.HealthFull);
            Assert.Equal(level + 1, game.Player.Attributes.Level);
            game.Clean();
        }
    }
}
