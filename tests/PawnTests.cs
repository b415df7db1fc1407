using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Repositories.AbilityRepository.Abilities;
using Data.Repositories.BoosterRepository.Boosters;
using Data.Repositories.EffectRepository.Effects.Entities;
using Data.Repositories.EffectRepository.Effects.Records;
using Pawns;
using Pawns.Attributes;
using Pawns.Behaviours;
using Start;
using Steamworks;
using UI.PerPlayerUI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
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

        static void Press(Player player, string action, InputActionPhase phase = InputActionPhase.Performed)
            => player.Input.actions.FindAction(action).Raise(phase, Keyboard.current);

        [Fact]
        public void LevelUpOffersCardsAndThePickedCardRaisesHealthAcrossAReload()
        {
            game.Logged.Clear();
            var player = game.Play();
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
            var player = game.Play();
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
            game.Play();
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

        /// <summary>A loot product of the shipped resource data of this type, loadable under the key NPC loot names.</summary>
        static string Product(ResourceType type)
        {
            ResourceData resource = null;
            AssetManager.LoadAsset<ResourceData>($"LevelResources/ResourceData{type}.asset", loaded => resource = loaded, true);
            Host.TickUntil(() => resource, 10);
            var product = Boot.Asset<ProductData>(type + "Loot" + System.Guid.NewGuid().ToString("N"));
            Boot.Set(product, "resourceData", resource);
            Addressables.Register($"{AssetData.GetType(product.name)}/{product.name}.asset", product);
            return product.name;
        }

        static PawnLootDrops Outcome(params (string key, float min, float max)[] drops) =>
            new PawnLootDrops { lootDrops = drops.Select(d => new PawnLootDrop(d.key, new RangeF(d.min, d.max))).ToArray() };

        /// <summary>
        /// Level content, as a level scene holds it: an NPC body prefab (on the player's plain skin), its data with its
        /// loot and ability, and a spawner at the player that spawns one at a time, again after each death.
        /// </summary>
        static NPCData NpcSpawner(Player player, int health, Optional<PawnLootDrops[]> loot, AbilityRecord ability = null, Gang gang = Gang.Enemy, PawnType type = PawnType.Enemy)
        {
            string name = "Npc" + System.Guid.NewGuid().ToString("N");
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

            var data = Boot.Asset<NPCData>(name);
            Boot.Set(data, "pawnName", name);
            Boot.Set(data, "type", type);
            Boot.Set(data, "gang", gang);
            Boot.Set(data, "pawnPrefabReference", new AssetReference(name));
            Boot.Set(data, "pawnSkinPrefabReference", new AssetReference(Skin(holder.transform, name + "Skin")));
            Boot.Set(data, "movementDatas.ground", Boot.Asset<MovementData>("Ground"));
            Boot.Set(data, "experienceForKilling", new RangeI(0, 0));
            data.BaseAttributes.Health = new BaseAttribute(health);
            data.BaseAttributes.Damage = new BaseAttribute(1f);
            Boot.Set(data, "lootDrops", loot);
            if (ability)
            {
                Addressables.Register($"AbilityRecords/{ability.Id}.asset", ability);
                data.Abilities.Add(ability);
            }
            Boot.Set(data, "initialAbilityCastingCooldown", 0f);
            var behaviour = Boot.Asset<NPCBehaviourData>(name + "Behaviour");
            Boot.Set(behaviour, "combat", false);
            Boot.Set(data, "behaviourData", behaviour);

            var wave = new PawnSpawner.WaveData(null);
            Boot.Set(wave, "pawnDatas", new PawnData[] { data });
            // Its spawn point: a step ahead of the player, facing the same way, so the player's swings reach it.
            var point = new GameObject(name + "Point").transform;
            point.SetParent(player.Level.transform, false);
            point.SetPositionAndRotation(player.Skin.transform.TransformPoint(Vector3.forward), player.Skin.transform.rotation);
            Boot.Set(wave, "spawnPoints", new[] { point });
            Boot.Set(wave, "pawns", new RangeI(1, 1));
            Boot.Set(wave, "onAllSpawned", new UnityEvent());
            Boot.Set(wave, "onWaveStarted", new UnityEvent());
            var spawner = new GameObject(name + "Spawner").AddComponent<PawnSpawner>();
            spawner.transform.SetParent(player.Level.transform, false);
            spawner.transform.position = player.transform.position;
            Boot.Set(spawner, "waves", new[] { wave });
            foreach (var e in new[] { "onAllWavesComplete", "onAllWavesCompleted", "onResetToInitialState" }) Boot.Set(spawner, e, new UnityEvent());
            spawner.Initialize(player.Level);
            return data;
        }

        /// <summary>
        /// An NPC's skin prefab: the player's plain skin with a body that hits meet (its attackable collider, on the
        /// skin's layer), at this address.
        /// </summary>
        static string Skin(Transform holder, string key)
        {
            var load = Addressables.LoadAssetAsync<GameObject>(Boot.PlayerSkinKey);
            Host.TickUntil(() => load.IsDone, 10);
            var skin = UnityEngine.Object.Instantiate(load.Result, holder).GetComponent<PawnSkin>();
            var body = Boot.Component<CapsuleCollider>(skin.gameObject);
            body.center = Vector3.up;
            body.height = 2f;
            body.radius = 0.5f;
            Boot.Set(skin, "attackableColliders", new Collider[] { body });
            Addressables.Register(key, skin.gameObject);
            return key;
        }

        /// <summary>The live NPC of this data the spawner spawned, once it stands in the level (waiting for it).</summary>
        NPC Spawned(Player player, NPCData data)
        {
            NPC Find() => player.Level.GetComponentsInChildren<NPC>().FirstOrDefault(npc => npc.Data == data && npc.State.Alive && npc.SkinSet);
            game.Until(() => Find(), 300, "the spawner spawned no NPC");
            return Find();
        }

        /// <summary>The player's swings land on the NPC until it dies (returns how many).</summary>
        int Kill(Player player, NPC npc)
        {
            int hits = 0;
            while (npc.State.Alive && hits++ < 100)
            {
                int health = npc.Health.HealthCurrent;
                game.Hit(player, () => npc.Health.HealthCurrent < health || !npc.State.Alive);
            }
            game.Tick(3);
            return hits;
        }

        static int Amount(ResourceType type) => SaveManager.I.Resources.GetResourceAmount(type);

        [Fact]
        public void ThePlayersHitsKillASpawnedNpcForItsLootAndItRespawnsItsHitHurtsAndItsAbilityRuns()
        {
            game.Logged.Clear();
            var player = game.Play();
            var ability = Boot.Asset<DefaultAbilityRecord>("NpcRage");
            Boot.Set(ability, "instantModifiers", new List<AttributeModifier> { new AttributeModifier(AttributeModifierType.Damage, Core.ValueType.Flat, 4f) });
            var data = NpcSpawner(player, 25, new Optional<PawnLootDrops[]>(new[] { Outcome((Product(ResourceType.Wood), 3, 3)) }), ability);
            var npc = Spawned(player, data);

            // Its ability record loads.
            game.Until(() => npc.Combat.Abilities.Count == 1, 60, "the NPC's ability never loaded");
            Assert.Equal(ability.Id, npc.Combat.Abilities[0].Id);

            // Its hit takes its damage off the player's health; its ability runs, locking it and raising its damage.
            int health = player.Health.HealthCurrent;
            npc.Combat.Attack(player.Skin, AttackType.Melee);
            Assert.Equal(health - 1, player.Health.HealthCurrent);
            Assert.True(npc.Combat.HasAvailableAbility(out var ready));
            npc.Combat.UseAbility(ready);
            game.Tick(2);
            Assert.True(npc.Combat.AbilityInProgress && npc.Locked, "the ability isn't running");
            npc.Combat.Attack(player.Skin, AttackType.Melee);
            Assert.Equal(health - 1 - 5, player.Health.HealthCurrent);

            // The player's hits (its damage each) kill it: its loot is banked, and the spawner spawns it again.
            int wood = Amount(ResourceType.Wood);
            Assert.Equal(Mathf.CeilToInt(25f / player.Attributes.Damage.Value), Kill(player, npc));
            Assert.Equal(wood + 3, Amount(ResourceType.Wood));
            Assert.True(Spawned(player, data).State.Alive);
            game.Clean();
        }

        [Fact]
        public void EachKillBanksOneLootOutcomeWithAmountsInItsRanges()
        {
            game.Logged.Clear();
            var player = game.Play();
            string wood = Product(ResourceType.Wood), rock = Product(ResourceType.Rock), plank = Product(ResourceType.Plank);
            var data = NpcSpawner(player, 1, new Optional<PawnLootDrops[]>(new[] { Outcome((wood, 2, 5), (rock, 3, 3)), Outcome((plank, 1, 2)) }));
            int woodRolls = 0, plankRolls = 0;
            var woodAmounts = new HashSet<int>();
            UnityEngine.Random.InitState(7);

            for (int i = 0; i < 24; i++)
            {
                int woodBefore = Amount(ResourceType.Wood), rockBefore = Amount(ResourceType.Rock), plankBefore = Amount(ResourceType.Plank);
                Kill(player, Spawned(player, data));
                int woodGot = Amount(ResourceType.Wood) - woodBefore, rockGot = Amount(ResourceType.Rock) - rockBefore, plankGot = Amount(ResourceType.Plank) - plankBefore;

                if (plankGot == 0)
                {
                    woodRolls++;
                    Assert.InRange(woodGot, 2, 5);
                    woodAmounts.Add(woodGot);
                    Assert.Equal(3, rockGot);
                }
                else
                {
                    plankRolls++;
                    Assert.InRange(plankGot, 1, 2);
                    Assert.Equal(0, woodGot + rockGot);
                }
            }

            Assert.True(woodRolls > 0 && plankRolls > 0, $"wood outcome {woodRolls}, plank outcome {plankRolls}");
            Assert.True(woodAmounts.Count > 1, "amounts are rolled, not fixed");
            game.Clean();
        }

        [Fact]
        public void BountiesRaiseTheKillersDropsAndAddTheirOwn()
        {
            game.Logged.Clear();
            var player = game.Play();
            string wood = Product(ResourceType.Wood), rock = Product(ResourceType.Rock);
            var data = NpcSpawner(player, 1, new Optional<PawnLootDrops[]>(new[] { Outcome((wood, 2, 2)) }));
            foreach (var (key, type, value) in new[] { (wood, Core.ValueType.Flat, 1f), (wood, Core.ValueType.Percentage, 100f), (rock, Core.ValueType.Flat, 2f) })
            {
                var bounty = Boot.Asset<BountyEffectRecord>("Bounty" + key + type);
                Boot.Set(bounty, "LifeTime", new Optional<float>(0f, false));
                Boot.Set(bounty, "productDataResourceKey", key);
                Boot.Set(bounty, "valueType", type);
                Boot.Set(bounty, "value", value);
                player.Effects.Add(bounty.CreateEntity());
            }
            int woodBefore = Amount(ResourceType.Wood), rockBefore = Amount(ResourceType.Rock);

            Kill(player, Spawned(player, data));

            // Flat first, then the percentage: (2 + 1) * 2, given once; the rock bounty alone drops 0 + 2.
            Assert.Equal(woodBefore + 6, Amount(ResourceType.Wood));
            Assert.Equal(rockBefore + 2, Amount(ResourceType.Rock));
            game.Clean();
        }

        [Fact]
        public void SomeKillsBankNothing()
        {
            game.Logged.Clear();
            var player = game.Play();
            foreach (var (enabled, type) in new[]
                     {
                         (false, ResourceType.Wood),    // loot switched off for this NPC
                         (true, ResourceType.None),     // the only outcome is an empty entry: nothing drops
                         (true, ResourceType.EventCoin), // event coins are not banked as resources
                     })
            {
                var outcome = type == ResourceType.None ? null : Outcome((Product(type), 4, 4));
                var data = NpcSpawner(player, 1, new Optional<PawnLootDrops[]>(new[] { outcome }, enabled));
                int before = Amount(type);
                Kill(player, Spawned(player, data));
                Assert.Equal(before, Amount(type));
            }
            game.Clean();
        }

        static Optional<PawnLootDrops[]> NoLoot => new Optional<PawnLootDrops[]>(new PawnLootDrops[0], false);

        [Fact]
        public void HitsSpareTheAttackersGangAndFriends()
        {
            game.Logged.Clear();
            var player = game.Play();
            var spared = new[] { (Gang.Player, PawnType.Enemy), (Gang.Enemy, PawnType.Friend) }
                .Select(pawn => Spawned(player, NpcSpawner(player, 5, NoLoot, gang: pawn.Item1, type: pawn.Item2))).ToList();
            var enemy = Spawned(player, NpcSpawner(player, 100, NoLoot));

            // One swing reaches all three, standing together ahead: only the enemy is hurt.
            game.Hit(player, () => enemy.Health.HealthCurrent < 100);
            game.Tick(3);
            foreach (var npc in spared) Assert.True(npc.State.Alive && npc.Health.HealthCurrent == 5, $"{npc.Gang} {npc.Data.Type} was hurt");
            game.Clean();
        }

        [Fact]
        public void ADeathCostsALevelAndDropsTheOffersElseABooster()
        {
            game.Logged.Clear();
            var player = game.Play();
            var data = NpcSpawner(player, 100, NoLoot);
            void LevelUp() => player.Attributes.Experience = player.Attributes.ExperienceRequirementForNextLevel;
            void Die()
            {
                var npc = Spawned(player, data);
                while (player.State.Alive) npc.Combat.Attack(player.Skin, AttackType.Melee);
                game.Until(() => player.State.Alive, 600, "the player never respawned");
            }
            LevelUp();
            player.Boosters.AddUpgradeBooster(player.Boosters.GetUpgradeBoosters()[0]);
            int level = player.Attributes.Level, boosters = player.Boosters.Values.Count;

            // Offers pending: the death drops them and keeps the boosters.
            LevelUp();
            Assert.True(player.Boosters.HasUpgradeBoosters);
            Die();
            Assert.Equal(level, player.Attributes.Level);
            Assert.False(player.Boosters.HasUpgradeBoosters);
            Assert.Equal(boosters, player.Boosters.Values.Count);
            Assert.Equal(player.Health.HealthFull, player.Health.HealthCurrent);

            // None pending: a booster is lost.
            Die();
            Assert.Equal(level - 1, player.Attributes.Level);
            Assert.Equal(boosters - 1, player.Boosters.Values.Count);
            game.Clean();
        }

        #endregion

        [Fact]
        public void APlayerFallsByItsPlanetsGravity()
        {
            // A planet whose gravity is not its radius, set on its asset before play loads the level again.
            game.Play();
            var planet = LevelManager.I.CurrentLevel.PlanetData;
            var gravity = planet.Gravity;
            Boot.Set(planet, "gravity", planet.Radius / 10f);
            var player = game.Play();
            player.transform.position *= 2f;
            game.Tick(30);
            // Up in the air, a fixed step adds gravity x 10 x the step downward and damping takes its share back: the fall
            // settles at gravity x 10 / damping.
            Assert.Equal(-planet.Gravity * 10f / player.Movement.MovementData.Damping, player.Movement.LocalVelocity.y, 1);
            Boot.Set(planet, "gravity", gravity);
            game.Clean();
        }
    }
}
