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
        public void ABuffRaisesHealthWhileItLastsAndShowsInTheBuffBar()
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

        static PawnLootDrops Outcome(params (ResourceType type, float min, float max)[] drops) =>
            new PawnLootDrops { lootDrops = drops.Select(d => new PawnLootDrop(d.type.ToString(), new RangeF(d.min, d.max))).ToArray() };

        /// <summary>
        /// Level content, as a level scene holds it: a crab's body prefab (with its billboard point on, if asked), its data
        /// (the player's plain skin, the shipped axe as its claws, its damage, loot and ability), and a spawner that spawns
        /// one at a time, again after each death, the given distance ahead of the player and facing it.
        /// </summary>
        internal static NPCData NpcSpawner(Player player, int health, Optional<PawnLootDrops[]> loot, AbilityRecord ability = null, Gang gang = Gang.Enemy,
            PawnType type = PawnType.Enemy, float distance = 1f, float damage = 1f, bool billboard = false)
        {
            string name = "Crab" + System.Guid.NewGuid().ToString("N");
            var holder = new GameObject(name + "Prefabs");
            holder.SetActive(false);
            holder.transform.SetParent(player.Level.transform, false);
            var npc = new GameObject(name).AddComponent<NPC>();
            npc.transform.SetParent(holder.transform, false);
            var billboardPoint = new GameObject("Billboard").transform;
            billboardPoint.SetParent(npc.transform, false);
            Boot.Set(npc, "billboard", new Optional<Transform>(billboardPoint, billboard));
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
            Boot.Set(data, "pawnSkinPrefabReference", new AssetReference(Boot.PlayerSkinKey));
            Boot.Set(data, "toolsDefault", new[] { AssetManager.I.Assets.PlayerData.ToolsDefault.First(tool => tool.Type == ToolType.Axe) });
            Boot.Set(data, "movementDatas.ground", Boot.Asset<MovementData>("Ground"));
            Boot.Set(data, "experienceForKilling", new RangeI(0, 0));
            data.BaseAttributes.Health = new BaseAttribute(health);
            data.BaseAttributes.Damage = new BaseAttribute(damage);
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
            var point = new GameObject(name + "Point").transform;
            point.SetParent(player.Level.transform, false);
            point.SetPositionAndRotation(player.Skin.transform.TransformPoint(Vector3.forward * distance),
                Quaternion.LookRotation(-player.Skin.transform.forward, player.Skin.transform.up));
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

        /// <summary>The live NPC of this data the spawner spawned, once it stands in the level (waiting for it).</summary>
        NPC Spawned(Player player, NPCData data)
        {
            NPC Find() => player.Level.GetComponentsInChildren<NPC>().FirstOrDefault(npc => npc.Data == data && npc.State.Alive && npc.SkinSet);
            game.Until(() => Find(), 300, "the spawner spawned no NPC");
            return Find();
        }

        /// <summary>
        /// The NPC swings at the player on its own, until the player's health drops. Its skin's animator plays the
        /// swing on its action layer and raises the swing clip's FinishAction event, as its controller would.
        /// </summary>
        void Struck(NPC npc, Player player)
        {
            int health = player.Health.HealthCurrent;
            npc.Skin.Animator.Play("Swing", 1, 0f);
            game.Until(() => player.Health.HealthCurrent < health || !player.State.Alive, 300, "the NPC never hit the player");
            npc.Skin.AnimatorEventHandler.CallCustomEvent("FinishAction");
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

        /// <summary>A pawn's health bar that a player sees, and how full it shows.</summary>
        static PawnUI Bar(Pawn pawn) => pawn.PawnBillboardController.GetAllEntities().OfType<PawnUI>().Single();
        static float Fill(PawnUI bar) => bar.GetComponentInChildren<UnityEngine.UI.Image>(true).fillAmount;

        /// <summary>The damage number last shown above a pawn, once one shows.</summary>
        string DamageNumber(Pawn pawn)
        {
            InfoPopup popup = null;
            game.Until(() => popup = pawn.Billboard.Value.GetComponentsInChildren<InfoPopup>().LastOrDefault(), 60, "no damage number");
            return popup.GetComponentInChildren<TMPro.TMP_Text>().text;
        }

        [Fact]
        public void ThePlayersHitsKillASpawnedNpcForItsLootRaisedByBountiesAndItRespawnsItsHitHurtsAndItsAbilityRuns()
        {
            game.Logged.Clear();
            var player = game.Play();
            var ability = Boot.Asset<DefaultAbilityRecord>("CrabRage");
            // The crab spawns out of reach but in its aggro range: it comes for the player.
            var data = NpcSpawner(player, 25, new Optional<PawnLootDrops[]>(new[] { Outcome((ResourceType.Wood, 3, 3)) }), ability, distance: 3f, billboard: true);
            var npc = Spawned(player, data);

            // On its way its ability runs, locking it until the ability's clip ends.
            game.Until(() => npc.Combat.AbilityInProgress && npc.Locked, 300, "the NPC's ability never ran");
            Assert.Equal(ability.Id, npc.Combat.Abilities.Single().Id);
            npc.Skin.AnimatorEventHandler.CallCustomEvent("AbilityEnded");
            game.Until(() => !npc.Combat.AbilityInProgress, 120, "the ability never ended");

            // In reach, its hit takes its damage off the player's health.
            int health = player.Health.HealthCurrent;
            Struck(npc, player);
            Assert.Equal(health - 1, player.Health.HealthCurrent);

            // The player's hits (its damage each) kill it: its loot is banked, raised by the player's bounties (flat
            // first, then the percentage: (3 + 1) * 2; the rock bounty alone drops 0 + 2), and the spawner spawns it again.
            foreach (var (resource, valueType, value) in new[] { (ResourceType.Wood, Core.ValueType.Flat, 1f), (ResourceType.Wood, Core.ValueType.Percentage, 100f), (ResourceType.Rock, Core.ValueType.Flat, 2f) })
            {
                var bounty = Boot.Asset<BountyEffectRecord>($"Bounty{resource}{valueType}");
                Boot.Set(bounty, "LifeTime", new Optional<float>(0f, false));
                Boot.Set(bounty, "productDataResourceKey", resource.ToString());
                Boot.Set(bounty, "valueType", valueType);
                Boot.Set(bounty, "value", value);
                player.Effects.Add(bounty.CreateEntity());
            }
            int wood = Amount(ResourceType.Wood), rock = Amount(ResourceType.Rock);
            // Its health bar, which the player in its reach sees, drops on the first hit, and the damage shows above it.
            var bar = Bar(npc);
            game.Hit(player, () => npc.Health.HealthCurrent < 25);
            game.Until(() => bar.HealthBarEnabled && Fill(bar) < 1f, 60, "the NPC's bar never dropped");
            Assert.Equal($"-{25 - npc.Health.HealthCurrent}", DamageNumber(npc));
            Assert.Equal(Mathf.CeilToInt(25f / player.Attributes.Damage.Value), 1 + Kill(player, npc));
            Assert.Equal(wood + 8, Amount(ResourceType.Wood));
            Assert.Equal(rock + 2, Amount(ResourceType.Rock));
            Assert.True(Spawned(player, data).State.Alive);
            game.Clean();
        }

        [Fact]
        public void EachKillBanksOneLootOutcomeWithAmountsInItsRangesAndSomeKillsBankNothing()
        {
            game.Logged.Clear();
            var player = game.Play();
            // Some kills bank nothing (these NPCs, respawning in the same place, fall to the swings below too).
            foreach (var (enabled, type) in new[]
                     {
                         (false, ResourceType.Wood),    // loot switched off for this NPC
                         (true, ResourceType.None),     // the only outcome is an empty entry: nothing drops
                         (true, ResourceType.EventCoin), // event coins are not banked as resources
                     })
            {
                var outcome = type == ResourceType.None ? null : Outcome((type, 4, 4));
                var data = NpcSpawner(player, 1, new Optional<PawnLootDrops[]>(new[] { outcome }, enabled));
                int before = Amount(type);
                Kill(player, Spawned(player, data));
                Assert.Equal(before, Amount(type));
            }

            var rolled = NpcSpawner(player, 1, new Optional<PawnLootDrops[]>(new[] { Outcome((ResourceType.Wood, 2, 5), (ResourceType.Rock, 3, 3)), Outcome((ResourceType.Plank, 1, 2)) }));
            int woodRolls = 0, plankRolls = 0;
            var woodAmounts = new HashSet<int>();
            UnityEngine.Random.InitState(7);

            for (int i = 0; i < 24; i++)
            {
                int woodBefore = Amount(ResourceType.Wood), rockBefore = Amount(ResourceType.Rock), plankBefore = Amount(ResourceType.Plank);
                Kill(player, Spawned(player, rolled));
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
            // A crab whose hit is deadly.
            var data = NpcSpawner(player, 100, NoLoot, damage: 100000f);
            void LevelUp() => player.Attributes.Experience = player.Attributes.ExperienceRequirementForNextLevel;
            void Die()
            {
                Struck(Spawned(player, data), player);
                Assert.False(player.State.Alive);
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

            // None pending: a booster is lost, and so is the level, keeping the progress made into it.
            player.Attributes.Experience += 10;
            var progress = player.Attributes.GetCurrentLevelProgress();
            Die();
            Assert.Equal(level - 1, player.Attributes.Level);
            Assert.Equal(progress, player.Attributes.GetCurrentLevelProgress(), 2);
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

        /// <summary>Level content: lava ground under the player.</summary>
        internal static GameObject Lava(Player player)
        {
            var lava = new GameObject("Lava");
            lava.transform.SetParent(player.Level.transform, false);
            lava.transform.SetPositionAndRotation(player.transform.position - player.transform.up * 0.1f, player.transform.rotation);
            Boot.Component<BoxCollider>(lava).size = new Vector3(4f, 0.2f, 4f);
            lava.SetLayer(AssetManager.I.Assets.Layers.lava);
            return lava;
        }

        [Fact]
        public void LavaGroundUnderThePlayerSetsItOnFireAndOffItTheHealthRegeneratesAndItsBarShowsIt()
        {
            game.Logged.Clear();
            var player = game.Play();
            int health = player.Health.HealthCurrent;
            // At full health the player sees no bar of its own.
            game.Tick(2);
            Assert.DoesNotContain(player.PawnBillboardController.GetAllEntities().OfType<PawnUI>(), own => own.HealthBarEnabled);
            var lava = Lava(player);

            game.Until(() => player.Effects.Get<DebuffEffectRecord>().Any(debuff => debuff.DebuffType == PawnDebuffType.Fire), 60, "the lava never set the player on fire");
            game.Until(() => player.Health.HealthCurrent < health, 120, "the fire never burned");
            // The hurt player sees its own bar drop, and the damage above it.
            var bar = Bar(player);
            game.Until(() => bar.HealthBarEnabled && Fill(bar) < 1f, 60, "the player's bar never dropped");
            Assert.Equal($"-{health - player.Health.HealthCurrent}", DamageNumber(player));

            // On fire, the health never climbs; off the lava, once the fire is out and the delay has passed, it is full again.
            for (int lowest = player.Health.HealthCurrent, frame = 0; frame < 300; frame++, lowest = player.Health.HealthCurrent)
            {
                game.Tick();
                Assert.True(player.Health.HealthCurrent <= lowest, "the health climbed while burning");
            }
            Object.Destroy(lava);
            game.Until(() => player.Health.HealthCurrent == player.Health.HealthFull, 900, "the health never came back");
            game.Until(() => Fill(bar) > 0.99f, 60, "the player's bar never refilled");
            game.Clean();
        }

        [Fact]
        public void WithSteamTheChallengesPickupCompletesItsChallengeAndAfterARestartItStaysCompleted()
        {
            game.Logged.Clear();
            game.Play();
            try
            {
                SteamClientStandIn.LogOn(76561198000000000, 480);
                GameManager.I.RestartScene();
                game.Until(() => !GameManager.Restarting && GameManager.I.GameStarted && AchievementManager.I.Initialized, what: "no achievements after the restart");
                var player = game.Player;
                var record = AchievementManager.I.Data.Records.Single(achievement => achievement.Id == "AllChallengesCompleted");
                Assert.False(AchievementManager.I.System.Get(record).Completed);

                // The challenge's pickup, where the first level's scene holds it: at the player.
                var pickup = WorldTests.Pickup(player.transform.position, nameof(ResourceType.Wood), 1, Boot.ChallengePickupIndex);
                game.Tick(2);
                Press(player, "ButtonRight");
                game.Until(() => !pickup.gameObject.activeSelf, 120, "the pickup was never taken");
                SaveManager.I.CheckSave(null);
                game.Until(() => SteamUserStats.GetAchievement(record.Id, out bool achieved) && achieved, 120, "the challenge was never completed");
                Assert.True(SteamUserStats.GetStat(Boot.ChallengeStat, out float stat) && stat == 1f);

                GameManager.I.RestartScene();
                game.Until(() => !GameManager.Restarting && GameManager.I.GameStarted && AchievementManager.I.Initialized, what: "no achievements after the second restart");
                Assert.True(AchievementManager.I.System.Get(record).Completed);
            }
            finally
            {
                SteamClientStandIn.LogOff();
                GameManager.I.RestartScene(StartGameStateType.MainMenu);
                game.Until(() => Boot.AtMainMenu() && !GameManager.Restarting, what: "no main menu after the restart");
            }
            game.Clean();
        }
    }
}
