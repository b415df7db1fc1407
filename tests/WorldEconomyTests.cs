/*
 * Tests refinery tier lookup and upgrade timing, level-up booster offers and their round trip
 * through the save, and which pawn types ground collision ignores. The constructor builds a small
 * engine: an asset manager that holds asset data, curve data and a process manager, with a
 * progression asset chained to a boosters record, and then a save manager that loads settings and
 * main saves. Tests edit the shared progression and boosters record and must call
 * progression.Initialize afterwards, before they read offers. Set fills private serialized fields
 * by reflection, and Pawn and Data build pawns as the game would.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Data;
using Data.Repositories.BoosterRepository.Boosters;
using Data.Repositories.BoosterRepository.Entities;
using Pawns;
using Pawns.Attributes;
using Pawns.Player;
using Rennotra.ProcessManagement;
using UnityEngine;
using VALLALIO.Data;
using World;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Rules of the world, pawn and economy data: refinery tiers and upgrades, level-up booster
    /// offers, pawn-type collision filters. (NPC loot: PawnTests, killing through combat.)
    /// </summary>
    public class WorldEconomyTests : EngineTest
    {
        /// <summary>
        /// The same progression and boosters record are wired into the asset data, so code that
        /// reaches them through the asset manager sees the pools each test writes.
        /// </summary>
        readonly PlayerLevelProgression progression;
        readonly PlayerLevelBoostersRecord levelBoosters;
        readonly SaveManager saves;

        public WorldEconomyTests()
        {
            // Made here, not in field initializers: those run before the base class resets the engine.
            var assetData = ScriptableObject.CreateInstance<AssetData>();
            progression = ScriptableObject.CreateInstance<PlayerLevelProgression>();
            levelBoosters = ScriptableObject.CreateInstance<PlayerLevelBoostersRecord>();
            EventManager.Initialize();
            var assets = new GameObject("Assets").AddComponent<AssetManager>();
            // These private fields would come from the scene; Set stands in for the inspector.
            Set(assets, "processManager", assets.gameObject.AddComponent<ProcessManager>());
            Set(assets, "assetData", assetData);
            Set(assets, "curveData", ScriptableObject.CreateInstance<CurveData>());
            // Chain asset data to progression to boosters record: tests change pools only through
            // levelBoosters and then re-run progression.Initialize.
            Set(assetData, "playerLevelProgression", progression);
            Set(progression, "levelBoosters", levelBoosters);

            saves = new GameObject("Saves").AddComponent<SaveManager>();
            // Settings load before main saves; tests then read and write tiers, upgrade progress
            // and booster offers through saves.Game and saves.Player.
            saves.LoadSettings();
            saves.LoadMainSaves();
        }

        /// <summary>Sets a serialized field (or serialized auto-property) as the scene or asset data would.</summary>
        static T Set<T>(T target, string field, object value)
        {
            // DeclaredOnly finds only fields declared on that exact type, so the loop climbs base
            // classes to reach private fields declared higher up.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                // A serialized auto-property keeps its value in a backing field with this name, so
                // a property name works like a field name.
                var info = type.GetField(field, flags) ?? type.GetField($"<{field}>k__BackingField", flags);
                if (info == null) continue;
                info.SetValue(target, value);
                return target;
            }
            // No type in the chain has the field: the test fails here instead of running with a
            // default value.
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>A pawn body with its components, wired by the pawn's own ForceSetup and initialized as Pawn.Initialize does.</summary>
        static T Pawn<T>(PawnData data, params Type[] components) where T : Pawn
        {
            var pawn = new GameObject(typeof(T).Name).AddComponent<T>();
            foreach (var type in components) pawn.gameObject.AddComponent(type);
            // ForceSetup wires the components before SetData, and the components are initialized
            // only after data is set, in ascending ExecutionOrder, children included.
            pawn.ForceSetup();
            pawn.SetData(data);
            foreach (var component in pawn.GetComponentsInChildren<PawnComponent>().OrderBy(c => c.ExecutionOrder))
                component.Initialize(pawn);
            return pawn;
        }

        static PawnData Data(PawnType type)
        {
            var data = ScriptableObject.CreateInstance<PawnData>();
            // Knockback attributes get explicit zero values; the record is returned with its type
            // set, so callers can chain.
            Set(data.BaseAttributes, "KnockbackUp", new BaseAttribute(0f));
            Set(data.BaseAttributes, "KnockbackBack", new BaseAttribute(0f));
            return Set(data, "type", type);
        }

        #region Refinery

        /// <summary>
        /// Each float becomes one production time upgrade step, in order; refining lasts 10 seconds
        /// before upgrades.
        /// </summary>
        RefineryData Refinery(params float[] decreasePercents)
        {
            // Tier t asks 10 (t + 1) wood and gives t + 1 planks, or 10 (t + 1) for an ad.
            var tiers = new RefineryData.TierTable(
                Enumerable.Range(0, 3).Select(t => new ResourceCollections
                {
                    resourceCollections = new[] { new ResourceCollection { resources = new[] { new ResourceInfo(ResourceType.Wood, 10 * (t + 1)) } } }
                }).ToArray(),
                Enumerable.Range(0, 3).Select(t => new RefineryData.ProductTier(
                    new[] { new ProductInfo { productKey = "Plank", amount = t + 1 } },
                    new[] { new ProductInfo { productKey = "Plank", amount = 10 * (t + 1) } })).ToArray());
            var upgrades = ScriptableObject.CreateInstance<RefineryUpgradeData>();
            Set(upgrades, "productionTimeUpgrades", decreasePercents.Select(p => new ProductionTimeUpgrade { decreasePercent = p }).ToArray());
            var data = ScriptableObject.CreateInstance<RefineryData>();
            Set(data, "refineryType", RefineryType.Wood);
            Set(data, "refiningDuration", 10f);
            Set(data, "refineryTiers", tiers);
            return Set(data, "upgradeData", upgrades);
        }

        [Theory]
        [InlineData(1, 1)]
        [InlineData(7, 2)]
        public void RefineryAsksAndGivesWhatTheSavedTierSays(int savedTier, int usedTier)
        {
            var data = Refinery();
            saves.Game.SetRefineryTier(RefineryType.Wood, savedTier);

            // A saved tier of 7 past the three tiers uses the last tier: 3 planks, 30 for an ad,
            // 30 wood; tier 1 gives 2, 20 and 20.
            Assert.Equal(usedTier + 1, Assert.Single(data.GetProductsCurrent()).amount);
            Assert.Equal(10 * (usedTier + 1), Assert.Single(data.GetProductsForAdCurrent()).amount);
            Assert.Equal(10 * (usedTier + 1), Assert.Single(Assert.Single(data.GetRequirementsCurrent()).resources).Amount);
            // Indexes outside the tier table give null instead of throwing.
            Assert.Null(data.GetProducts(3));
            Assert.Null(data.GetProducts(-1));
        }

        [Fact]
        public void RefineryWithoutTiersAsksAndGivesNothing()
        {
            var data = ScriptableObject.CreateInstance<RefineryData>();
            // The saved tier for RefineryType.None is 4, yet with no tier table the products are
            // null and the requirements are an empty list.
            saves.Game.SetRefineryTier(RefineryType.None, 4);

            Assert.Null(data.GetProductsCurrent());
            Assert.Null(data.GetProductsForAdCurrent());
            Assert.Empty(data.GetRequirementsCurrent());
        }

        // The last case: a step of 100% meets the floor refining never drops below.
        [Theory]
        [InlineData(0, 10f, 10f)]
        [InlineData(2, 10f, 7.2f)]
        [InlineData(9, 10f, 3.6f)]
        [InlineData(1, 100f, 0.1f)]
        public void BoughtUpgradesShortenRefiningOnceEach(int boughtSteps, float firstDecreasePercent, float seconds)
        {
            // Steps of first, 20% and 50% compound: 2 steps give 10 × 0.9 × 0.8 = 7.2, and 9 steps
            // stop after the three listed steps at 7.2 × 0.5 = 3.6.
            var data = Refinery(firstDecreasePercent, 20f, 50f);
            for (int i = 0; i < boughtSteps; i++) saves.Game.RaiseRefineryUpgradeProgress(RefineryType.Wood);

            data.Setup();
            // A second apply must not shorten the time again.
            data.ApplySpeedModifiers();
            data.ApplySpeedModifiers();
            Assert.Equal(seconds, data.RefiningDuration, 3);

            // A level loaded again sets the shared asset up again: still no stacking.
            data.Setup();
            data.ApplySpeedModifiers();
            Assert.Equal(seconds, data.RefiningDuration, 3);
        }

        #endregion

        #region Level boosters

        /// <summary>
        /// The asset name serves as the booster Id; MaxDuplicates 0 means no cap, and the drop
        /// chance defaults to 100.
        /// </summary>
        static BoosterRecord Booster(string id, int maxDuplicates = 1, float dropChance = 100f)
        {
            var booster = ScriptableObject.CreateInstance<AttributeBoosterRecord>();
            booster.name = id;
            Set(booster, "MaxDuplicates", maxDuplicates);
            return Set(booster, "DropChance", dropChance);
        }

        [Fact]
        public void LevelUpOffersBoostersOfTheLevelPoolThatSurviveAReload()
        {
            // Four boosters in the level-1 pool; the offer must hold three distinct ones from it.
            var pool = new[] { Booster("a"), Booster("b"), Booster("c"), Booster("d") };
            levelBoosters.Boosters[1] = pool.ToList();
            progression.Initialize();
            var player = Pawn<Player>(Data(PawnType.Player), typeof(PawnState), typeof(PawnHealth), typeof(PlayerAttributes), typeof(PlayerBoosters));
            // Set up as a spawn sets it up: alive, at full health.
            player.Health.Setup();

            // Experience set to exactly the requirement is enough to raise the level to 1.
            player.Attributes.Experience = player.Attributes.ExperienceRequirementForNextLevel;

            Assert.Equal(1, player.Attributes.Level);
            var offered = player.Boosters.GetUpgradeBoosters();
            Assert.Equal(3, offered.Distinct().Count());
            Assert.Subset(pool.ToHashSet(), offered.ToHashSet());

            // Experience waits while a choice is pending.
            player.Attributes.Experience += 5;
            // While an offer is pending, experience stays at the current level's requirement and
            // the extra 5 is lost.
            Assert.Equal(player.Attributes.ExperienceRequirementForCurrentLevel, player.Attributes.Experience);

            // An update drops one offered booster from the game: the reloaded save leaves it out.
            saves.CheckSave(null);
            levelBoosters.Boosters[1] = pool.Except(offered.Take(1)).ToList();
            progression.Initialize();
            saves.Reload();
            var saved = saves.Player.GetUpgradeBoosters(player.Index);
            Assert.Equal(offered.Skip(1), saved.Select(b => b.Booster));
            Assert.All(saved, b => Assert.Equal(1, b.Level));
        }

        [Theory]
        [InlineData(0, "")]
        [InlineData(3, "low")]
        [InlineData(5, "high")]
        [InlineData(40, "high")]
        public void LevelsOfferThePoolOfTheNearestLevelAtOrBelow(int level, string pool)
        {
            // Pools exist only at levels 1 and 5: level 0 gets nothing, 3 falls back to level 1,
            // and 5 or 40 use level 5.
            levelBoosters.Boosters[1] = new List<BoosterRecord> { Booster("low") };
            levelBoosters.Boosters[5] = new List<BoosterRecord> { Booster("high") };
            progression.Initialize();

            var offered = progression.GetRandomLevelBoosters(null, level);

            Assert.Equal(pool, string.Concat(offered.Select(b => b.Id)));
        }

        [Fact]
        public void OffersSkipMaxedZeroChanceAndRepeatedBoosters()
        {
            var once = Booster("once");
            var twice = Booster("twice", maxDuplicates: 2);
            var unlimited = Booster("unlimited", maxDuplicates: 0);
            var never = Booster("never", dropChance: 0f);
            var fresh = Booster("fresh");
            // With 10 offers allowed there are more slots than eligible boosters, so the offer
            // shows every eligible one. "once" is owned at its cap, "twice" is owned once of two,
            // "unlimited" is owned three times with no cap, and "never" has zero chance. "fresh"
            // appears twice but is offered once, and the null entry is skipped.
            levelBoosters.Boosters[1] = new List<BoosterRecord> { once, twice, unlimited, never, fresh, fresh, null };
            Set(progression, "boostersPerLevel", 10);
            progression.Initialize();
            var owned = new[] { once, twice, unlimited, unlimited, unlimited }
                .GroupBy(b => b.Id).ToDictionary(g => g.Key, g => g.Select(b => (BoosterEntity)b.CreateEntity()).ToList());

            var offered = progression.GetRandomLevelBoosters(owned, 1);

            Assert.Equal(new[] { "fresh", "twice", "unlimited" }, offered.Select(b => b.Id).OrderBy(id => id));

            // Changed after Initialize, so the offer count is read on each call and not cached.
            Set(progression, "boostersPerLevel", 2);
            Assert.Equal(2, progression.GetRandomLevelBoosters(owned, 1).Distinct().Count());
        }

        [Fact]
        public void OffersFavourBoostersWithHigherDropChance()
        {
            // Weights are 10 and 100, so "rare" wins with chance 10 / 110.
            levelBoosters.Boosters[1] = new List<BoosterRecord> { Booster("rare", dropChance: 10f), Booster("common") };
            Set(progression, "boostersPerLevel", 1);
            progression.Initialize();
            // A fixed seed makes the 220 draws the same on every run.
            UnityEngine.Random.InitState(11);

            int rare = Enumerable.Range(0, 220).Count(_ => progression.GetRandomLevelBoosters(null, 1).Single().Id == "rare");

            Assert.InRange(rare, 5, 40); // 1 in 11 expected: 20
        }

        [Fact]
        public void BoostersAreFoundByIdOnlyWhenALevelOffersThem()
        {
            // Two records share one Id; level 2 is filled first, yet lookup must return the
            // level-1 record.
            var first = Booster("shared");
            levelBoosters.Boosters[2] = new List<BoosterRecord> { Booster("shared") };
            levelBoosters.Boosters[1] = new List<BoosterRecord> { first };
            progression.Initialize();

            Assert.Same(first, progression.GetBooster("shared"));
            Assert.Null(progression.GetBooster("gone"));
            // Unknown and null ids both give null.
            Assert.Null(progression.GetBooster(null));
        }

        #endregion

        #region Pawn types

        [Theory]
        [InlineData(true, PawnType.None, PawnType.Player, true)]
        [InlineData(false, PawnType.Enemy | PawnType.Boss, PawnType.Boss, true)]
        [InlineData(false, PawnType.Enemy | PawnType.Boss, PawnType.Player, false)]
        [InlineData(false, PawnType.None, PawnType.Enemy, false)]
        public void GroundIgnoresOnlyThePawnTypesItNames(bool ignoreAll, PawnType ignored, PawnType pawnType, bool ignores)
        {
            // Either every pawn is ignored, or a pawn whose type shares a flag with
            // ignoredPawnTypes: Enemy | Boss matches Boss but not Player, and None matches
            // nothing.
            var ground = new GameObject("Ground").AddComponent<PawnMoveCollisionIgnore>();
            Set(ground, "ignoreAllPawns", ignoreAll);
            Set(ground, "ignoredPawnTypes", ignored);
            var pawn = new GameObject("Pawn").AddComponent<Pawn>();
            pawn.SetData(Data(pawnType));

            Assert.Equal(ignores, ground.Ignore(pawn));
            // A pawn without data is ignored only under ignoreAllPawns, and a null pawn is never
            // ignored.
            Assert.Equal(ignoreAll, ground.Ignore(new GameObject("NoData").AddComponent<Pawn>()));
            Assert.False(ground.Ignore(null));
        }

        #endregion
    }
}
