using System.Linq;
using Data;
using Data.Repositories.BoosterRepository.Boosters;
using Data.Repositories.EffectRepository.Effects.Entities;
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

        [Fact]
        public void ABuffRaisesHealthWhileItLastsAndShowsInTheBuffBarAndAnImmunityRefusesItsDebuff()
        {
            game.Logged.Clear();
            var player = Play();
            int health = player.Health.HealthFull;
            EffectEntity buff = null;
            AssetManager.I.Assets.EffectRepository.Get(Boot.BuffEffectId, entity => player.Effects.Add(buff = entity));
            game.Until(() => buff != null, 60, "the buff record never loaded");

            var record = (AttributeModifiersEffectRecord)buff.Record;
            Assert.Equal(health + (int)record.AttributeModifiers.Single().Value.min, player.Health.HealthFull);
            var slot = player.PlayerCanvas.PlayerBuffs.GetParticleTarget(Boot.BuffEffectId);
            Assert.True(slot.EffectSet && slot.ID == Boot.BuffEffectId, "the buff bar doesn't show the buff");
            game.Tick((int)(record.LifeTime.Value / 0.5f) - 2, 0.5f);
            Assert.NotEqual(health, player.Health.HealthFull);
            game.Tick(4, 0.5f);
            Assert.Equal(health, player.Health.HealthFull);
            Assert.False(slot.EffectSet);

            // Immune to fire: the fire debuff is refused, poison still takes hold.
            var immunity = Boot.Asset<ImmunityEffectRecord>("FireImmunity");
            Boot.Set(immunity, "ImmunityType", PawnDebuffType.Fire);
            var immune = immunity.CreateEntity();
            player.Effects.Add(immune);
            player.Effects.AddDefaultDebuff(PawnDebuffType.Fire);
            player.Effects.AddDefaultDebuff(PawnDebuffType.Poison);
            game.Tick(2);
            Assert.Equal(new[] { PawnDebuffType.Poison }, player.Effects.Get<DebuffEffectRecord>().Select(debuff => debuff.DebuffType));
            player.Effects.Remove(immune);
            game.Clean();
        }

        static int Gathered() => System.Enum.GetValues(typeof(ResourceType)).Cast<ResourceType>().Sum(type => SaveManager.I.Resources.GetTotal(type));

        [Fact]
        public void WithSteamGatheringRaisesTheStatAndUnlocksTheAchievementWithoutItNothingIsSent()
        {
            game.Logged.Clear();
            Play();
            int gathered = Gathered();
            SaveManager.I.Resources.AddResource(ResourceType.Wood, 3);
            SaveManager.I.CheckSave(null);
            game.Tick(5);
            Assert.False(AchievementManager.I.Initialized);
            Assert.Equal(gathered + 3, Gathered());
            Assert.False(SteamUserStats.GetStat("ResourcesGathered", out float _));

            try
            {
                // Steam starts with the game scene: the scene restarts the way the game restarts it.
                SteamClientStandIn.LogOn(76561198000000000, 480);
                GameManager.I.RestartScene();
                game.Until(() => !GameManager.Restarting && GameManager.I.GameStarted && AchievementManager.I.Initialized, what: "no achievements after the restart");
                Assert.True(SteamUserStats.GetAchievement("GatherWood", out bool achieved) && !achieved);

                SaveManager.I.Resources.AddResource(ResourceType.Wood, 2);
                SaveManager.I.CheckSave(null);
                game.Until(() => SteamUserStats.GetAchievement("GatherWood", out achieved) && achieved, 120, "the achievement never unlocked");
                Assert.True(SteamUserStats.GetStat("ResourcesGathered", out float stat));
                Assert.Equal(gathered + 5, stat);
            }
            finally
            {
                SteamClientStandIn.LogOff();
                GameManager.I.RestartScene(StartGameStateType.MainMenu);
                game.Until(() => Boot.AtMainMenu() && !GameManager.Restarting, what: "no main menu after the restart");
            }
            Assert.False(AchievementManager.I.Initialized);
            game.Clean();
        }
    }
}
