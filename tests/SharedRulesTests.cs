using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rennotra.ProcessManagement;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Tests
{
    public class SharedRulesTests : EngineTest
    {
        /// <summary>A level element that logs the level's calls: "U", "L" or "F" and its name.</summary>
        sealed class Ticked : LevelElement, IUpdate, ILateUpdate, IFixedUpdate
        {
            public int order;
            public List<string> log;
            public Action onUpdate;
            public override int ExecutionOrder => order;
            public void OnUpdate(float deltaTime, bool arg = false) { log.Add("U" + name); onUpdate?.Invoke(); }
            public void OnLateUpdate(float deltaTime, bool arg = false) => log.Add("L" + name);
            public void OnFixedUpdate(float fixedDeltaTime, bool arg = false) => log.Add("F" + name);
        }

        readonly List<string> log = new List<string>();
        Level level;

        /// <summary>
        /// A level with no scene data: LevelElement.Initialize reads AssetManager.I, and the level
        /// keeps the ProcessManager that its Initialize would take from there.
        /// </summary>
        void NewLevel()
        {
            var assets = new GameObject("Assets").AddComponent<AssetManager>();
            Set(assets, "processManager", assets.gameObject.AddComponent<ProcessManager>());
            level = new GameObject("Level").AddComponent<Level>();
            Set(level, "_processManager", AssetManager.I.ProcessManager);
        }

        /// <summary>Sets a private field as the scene, or the level's own Initialize, would.</summary>
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.SetValue(target, value);

        Ticked Element(string name, int order)
        {
            var element = new GameObject(name).AddComponent<Ticked>();
            element.order = order;
            element.log = log;
            element.Initialize(level);
            return element;
        }

        // A 0.02 s frame holds exactly one physics step, so each frame logs F, then U, then L.
        static void Frame() => Host.Tick(0.02f);

        [Fact]
        public void LevelTicksItsElementsInExecutionOrderOnceInitialized()
        {
            NewLevel();
            Element("c", 10);
            var a = Element("a", -1);
            var b = Element("b", 0);

            Frame();
            Assert.Empty(log);

            Set(level, "initialized", true);
            Frame();
            Assert.Equal(new[] { "Fa", "Fb", "Fc", "Ua", "Ub", "Uc", "La", "Lb", "Lc" }, log);

            log.Clear();
            b.gameObject.SetActive(false);
            level.AddLevelElement(a);
            Frame();
            Assert.Equal(new[] { "Fa", "Fc", "Ua", "Uc", "La", "Lc" }, log);

            log.Clear();
            b.gameObject.SetActive(true);
            Frame();
            Assert.Equal(new[] { "Fa", "Fb", "Fc", "Ua", "Ub", "Uc", "La", "Lb", "Lc" }, log);
        }

        [Fact]
        public void AnElementLeavingInItsUpdateLeavesTheOthersTicked()
        {
            NewLevel();
            var a = Element("a", -1);
            Element("b", 0);
            Element("c", 1);
            a.onUpdate = () => a.gameObject.SetActive(false);
            Set(level, "initialized", true);

            Frame();
            Assert.Equal(new[] { "Ua", "Ub", "Uc" }, log.Where(entry => entry[0] == 'U'));

            log.Clear();
            Frame();
            Assert.Equal(new[] { "Ub", "Uc" }, log.Where(entry => entry[0] == 'U'));
        }

        // Costs and requirements are shown with Up, rewards and amounts owned with Down.
        [Theory]
        [InlineData(950, RoundingType.Default, "950")]
        [InlineData(1000, RoundingType.Default, "1K")]
        [InlineData(1234, RoundingType.Default, "1.2K")]
        [InlineData(1050, RoundingType.Default, "1.1K")]
        [InlineData(12345, RoundingType.Default, "12.3K")]
        [InlineData(123456, RoundingType.Default, "123K")]
        [InlineData(2500000, RoundingType.Default, "2.5M")]
        [InlineData(-1234, RoundingType.Default, "-1.2K")]
        [InlineData(1001, RoundingType.Up, "1.1K")]
        [InlineData(100001, RoundingType.Up, "101K")]
        [InlineData(999999, RoundingType.Up, "1M")]
        [InlineData(1099, RoundingType.Down, "1K")]
        [InlineData(999999, RoundingType.Down, "999K")]
        public void NumbersAreShortenedAndRoundedTheWayTheUiAsks(int value, RoundingType rounding, string expected)
        {
            Assert.Equal(expected, value.FormatNumber(rounding));
        }

        [Theory]
        [InlineData(12.4f, RoundingType.Default, "12")]
        [InlineData(12.4f, RoundingType.Up, "13")]
        [InlineData(12.6f, RoundingType.Down, "12")]
        [InlineData(1.0000001f, RoundingType.Up, "1")]
        [InlineData(2.9999998f, RoundingType.Down, "3")]
        public void FractionsRoundToWholeNumbersPastFloatNoise(float value, RoundingType rounding, string expected)
        {
            Assert.Equal(expected, value.FormatNumber(rounding));
        }

        [Theory]
        [InlineData(125.7f, "02:05")]
        [InlineData(59.99f, "00:59")]
        [InlineData(3700f, "61:40")]
        [InlineData(-3f, "00:00")]
        public void TimersShowMinutesAndSeconds(float seconds, string expected)
        {
            Assert.Equal(expected, seconds.FloatToTime());
        }

        [Theory]
        [InlineData(1, 3)]
        [InlineData(3, 1)]
        [InlineData(-2, 2)]
        [InlineData(4, 4)]
        public void RangeIDrawsEveryWholeNumberBetweenItsEnds(int min, int max)
        {
            Random.InitState(7);
            var range = new RangeI(min, max);
            var drawn = Enumerable.Range(0, 300).Select(_ => range.GetRandom()).Distinct().OrderBy(v => v);

            int low = Math.Min(min, max), high = Math.Max(min, max);
            Assert.Equal(Enumerable.Range(low, high - low + 1), drawn);
        }

        [Theory]
        [InlineData(0f, 1f)]
        [InlineData(4f, 4f)]
        [InlineData(0f, 0f)]
        public void RangeFDrawsWithinItsEndsAndOnlyZeroZeroIsDefault(float min, float max)
        {
            Random.InitState(7);
            var range = new RangeF(min, max);

            Assert.All(Enumerable.Range(0, 100).Select(_ => range.GetRandom()), value => Assert.InRange(value, min, max));
            Assert.Equal(min == 0f && max == 0f, range.IsDefault());
        }

        [Theory]
        [InlineData(false, 1f, true)]
        [InlineData(false, 0f, false)]
        [InlineData(true, 0f, true)]
        public void StartDelayedRunsAfterTheDelayInGameOrRealTime(bool unscaled, float timeScale, bool runs)
        {
            var owner = new GameObject("Owner").AddComponent<ProcessManager>();
            Time.timeScale = timeScale;
            var ran = false;
            owner.StartDelayed(() => ran = true, 0.5f, unscaled);

            for (var i = 0; i < 20; i++) Host.Tick(1f / 60f);
            Assert.False(ran);

            for (var i = 0; i < 20; i++) Host.Tick(1f / 60f);
            Assert.Equal(runs, ran);
        }

        [Fact]
        public void AddIfNotContainsTellsWhetherItAddedAndWithoutNullsDropsDestroyedObjects()
        {
            var freeRefineries = new List<string>();
            Assert.True(freeRefineries.AddIfNotContains("mill"));
            Assert.False(freeRefineries.AddIfNotContains("mill"));
            Assert.Equal(new[] { "mill" }, freeRefineries);

            var kept = new GameObject("kept").transform;
            var gone = new GameObject("gone").transform;
            Object.DestroyImmediate(gone.gameObject);

            Assert.Equal(new[] { kept }, new[] { gone, kept, null }.WithoutNulls());
            Assert.True(new[] { gone, null }.WithoutNulls().IsNullOrEmpty());
        }
    }
}
