using System.Collections.Generic;
using System.Linq;
using Data.Repositories.AbilityRepository.Abilities;
using Pawns;
using Pawns.Behaviours;
using Pawns.Attributes;
using UnityEngine.Events;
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

        #region Combat

        /// <summary>
        /// Level content, as a level scene holds it: an NPC body prefab (the player's plain skin), its data with its
        /// loot (wood) and ability, and a spawner in reach of the player that spawns one at a time.
        /// </summary>
        static (PawnSpawner spawner, NPCData data) NpcSpawner(Player player, string name, int health, int wood, AbilityRecord ability)
        {
            var holder = new GameObject(name + "Prefabs");
            holder.SetActive(false);
            holder.transform.SetParent(player.Level.transform, false);
            var npc = new GameObject(name).AddComponent<NPC>();
            npc.transform.SetParent(holder.transform, false);
            Boot.Set(npc, "billboard", new Optional<Transform>(null, false));
            Boot.Set(npc, "pawnUIOverride", new Optional<AssetReference>(null, false));
            Boot.Set(npc, "levelElements", new LevelElement[0]);
            Boot.Link(npc, "attributes", "effects", "health", "combat", "state", "rigidbody", "collider");
            npc.gameObject.AddComponent<NPCActions>();
            npc.gameObject.AddComponent<NPCMovement>();
            npc.gameObject.AddComponent<NPCInventory>();
            Boot.Link(npc, "actions", "movement", "inventory");
            Boot.Set(npc, "components", npc.GetComponentsInChildren<PawnComponent>(true));
            Addressables.Register(name, npc.gameObject);

            ResourceData woodData = null;
            AssetManager.LoadAsset<ResourceData>("LevelResources/ResourceDataWood.asset", loaded => woodData = loaded, true);
            Host.TickUntil(() => woodData, 10);
            var product = Boot.Asset<ProductData>(name + "Wood");
            Boot.Set(product, "resourceData", woodData);
            Addressables.Register($"{AssetData.GetType(product.name)}/{product.name}.asset", product);
            Addressables.Register($"AbilityRecords/{ability.Id}.asset", ability);

            var data = Boot.Asset<NPCData>(name);
            Boot.Set(data, "pawnName", name);
            Boot.Set(data, "type", PawnType.Enemy);
            Boot.Set(data, "gang", Gang.Enemy);
            Boot.Set(data, "pawnPrefabReference", new AssetReference(name));
            Boot.Set(data, "pawnSkinPrefabReference", new AssetReference(Boot.PlayerSkinKey));
            Boot.Set(data, "movementDatas.ground", Boot.Asset<MovementData>("Ground"));
            data.BaseAttributes.Health = new BaseAttribute(health);
            data.BaseAttributes.Damage = new BaseAttribute(1f);
            Boot.Set(data, "lootDrops", new Optional<PawnLootDrops[]>(new[]
            {
                new PawnLootDrops { lootDrops = new[] { new PawnLootDrop(product.name, new RangeF(wood, wood)) } },
            }));
            data.Abilities.Add(ability);
            Boot.Set(data, "initialAbilityCastingCooldown", 0f);
            var behaviour = Boot.Asset<NPCBehaviourData>(name + "Behaviour");
            Boot.Set(behaviour, "combat", false);
            Boot.Set(data, "behaviourData", behaviour);

            var wave = new PawnSpawner.WaveData(null);
            Boot.Set(wave, "pawnDatas", new PawnData[] { data });
            Boot.Set(wave, "spawnPoints", new[] { player.transform });
            Boot.Set(wave, "pawns", new RangeI(1, 1));
            Boot.Set(wave, "onAllSpawned", new UnityEvent());
            Boot.Set(wave, "onWaveStarted", new UnityEvent());
            var spawner = new GameObject(name + "Spawner").AddComponent<PawnSpawner>();
            spawner.transform.SetParent(player.Level.transform, false);
            spawner.transform.position = player.transform.position;
            Boot.Set(spawner, "waves", new[] { wave });
            foreach (var e in new[] { "onAllWavesComplete", "onAllWavesCompleted", "onResetToInitialState" }) Boot.Set(spawner, e, new UnityEvent());
            spawner.Initialize(player.Level);
            return (spawner, data);
        }

        [Fact]
        public void ThePlayersHitsKillASpawnedNpcForItsLootAndItRespawnsItsHitHurtsAndItsAbilityRuns()
        {
            game.Logged.Clear();
            var player = Play();
            var ability = Boot.Asset<DefaultAbilityRecord>("NpcRage");
            Boot.Set(ability, "instantModifiers", new List<AttributeModifier> { new AttributeModifier(AttributeModifierType.Damage, Core.ValueType.Flat, 4f) });
            var (spawner, data) = NpcSpawner(player, "Grunt", 25, 3, ability);
            NPC Spawned() => player.Level.GetComponentsInChildren<NPC>().FirstOrDefault(npc => npc.Data == data && npc.State.Alive && npc.SkinSet);
            game.Until(() => Spawned(), 300, "the spawner spawned no NPC");
            var first = Spawned();

            // Its ability record loads.
            game.Until(() => first.Combat.Abilities.Count == 1, 60, "the NPC's ability never loaded");
            Assert.Equal(ability.Id, first.Combat.Abilities[0].Id);

            // Its hit takes its damage off the player's health; its ability runs, locking it and raising its damage.
            int health = player.Health.HealthCurrent;
            first.Combat.Attack(player.Skin, AttackType.Melee);
            Assert.Equal(health - 1, player.Health.HealthCurrent);
            Assert.True(first.Combat.HasAvailableAbility(out var ready));
            first.Combat.UseAbility(ready);
            game.Tick(2);
            Assert.True(first.Combat.AbilityInProgress && first.Locked, "the ability isn't running");
            first.Combat.Attack(player.Skin, AttackType.Melee);
            Assert.Equal(health - 1 - 5, player.Health.HealthCurrent);

            // The player's hits (its damage each) kill it: its loot is banked.
            int wood = SaveManager.I.Resources.GetResourceAmount(ResourceType.Wood), hits = 0;
            while (first.State.Alive && hits++ < 10) player.Combat.Attack(first.Skin, AttackType.Melee);
            Assert.Equal(Mathf.CeilToInt(25f / player.Attributes.Damage.Value), hits);
            game.Tick(5);
            Assert.Equal(wood + 3, SaveManager.I.Resources.GetResourceAmount(ResourceType.Wood));

            game.Until(() => Spawned() && Spawned() != first || Spawned() == first && first.State.Alive, 300, "the spawner never respawned the NPC");
            game.Clean();
        }

        #endregion
    }
}
