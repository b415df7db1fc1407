/*
 * Checks the save, settings and input managers, each built on its own with no scene around it.
 * Every test class instance gets a fresh engine world and data folder from EngineTest, and this
 * class adds a log hook that collects errors. Build puts a component on an inactive object, fills
 * its private fields and then wakes it. StartSaves replays the save startup order that the save
 * tests depend on. Host.Tick advances time for the delayed and automatic saves.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using InputManagement;
using Managers;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own data folder and reset
    /// world through EngineTest.
    /// </summary>
    public class SaveSettingsInputTests : EngineTest
    {
        /// <summary>
        /// Holds the text of every Error or Exception log raised during the test. Only the first
        /// save test asserts that it is empty.
        /// </summary>
        readonly List<string> errors = new List<string>();

        public SaveSettingsInputTests()
        {
            // The hook is added before EventManager and AssetManager start, so errors from their
            // setup are collected too.
            Application.logMessageReceived += OnLog;
            EventManager.Initialize();
            // AssetManager's private assetData field gets an empty AssetData instance before Awake
            // runs.
            Build<AssetManager>(("assetData", ScriptableObject.CreateInstance<AssetData>()));
        }

        public override void Dispose()
        {
            // The log event is static, so it must be unhooked here. Otherwise it would keep this
            // instance alive and keep filling its list during later tests.
            Application.logMessageReceived -= OnLog;
            base.Dispose();
        }

        void OnLog(string condition, string trace, LogType type)
        {
            // Warnings and plain logs are ignored.
            if (type == LogType.Error || type == LogType.Exception) errors.Add(condition);
        }

        /// <summary>
        /// Adds the component to an inactive object, sets its serialized fields as the scene would,
        /// then activates it (Awake).
        /// </summary>
        static T Build<T>(params (string field, object value)[] fields) where T : MonoBehaviour
        {
            var gameObject = new GameObject(typeof(T).Name);
            // The object starts inactive so that AddComponent doesn't run Awake before the fields
            // below are set.
            gameObject.SetActive(false);
            var component = gameObject.AddComponent<T>();
            foreach (var (field, value) in fields)
                typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
            gameObject.SetActive(true);
            return component;
        }

        /// <summary>
        /// The startup order of GameManager.Start: folders, settings, the slot's saves, the level's.
        /// </summary>
        static SaveManager StartSaves()
        {
            var saves = Build<SaveManager>();
            // The folder check is an enumerator. Running it to the end here does all its steps at
            // once, so the folders exist before settings load.
            for (var hierarchy = saves.CheckSaveFileHierarchy(); hierarchy.MoveNext();) { }
            saves.LoadSettings();
            saves.LoadMainSaves();
            saves.LoadLevelSaves();
            return saves;
        }

        [Fact]
        public void SaveRequestWritesTheProgressAndReloadReadsItBack()
        {
            var saves = StartSaves();
            var saved = 0;
            // Counts the OnGameSaved events, to show that one save request causes exactly one
            // save.
            EventManager.Events.OnGameSaved.AddListener(() => saved++);
            saves.Game.SetLevel(3);
            Assert.True(saves.SaveReady);

            // Raising the event saves at once. The game save is then no longer marked ready, and
            // the .temp file is gone.
            EventManager.Events.OnStartGameSave.Invoke();
            Assert.Equal(1, saved);
            Assert.False(saves.Game.SaveReady);
            Assert.True(File.Exists(saves.Game.FileInfo.path));
            Assert.False(File.Exists(saves.Game.FileInfo.path + ".temp"));

            // This change is never written, so Reload drops it. Both levels read back as the saved
            // 3.
            saves.Game.SetUnlockedLevel(7);
            saves.Reload();
            Assert.Equal(3, saves.Game.CurrentLevel);
            Assert.Equal(3, saves.Game.UnlockedLevel);
            Assert.Equal(3, saves.CurrentLevel.FileInfo.index);
            // A refinery's queue keeps each order's tier: two at tier 1, then one at tier 2.
            saves.CurrentLevel.EnqueueRefineryProducts(0, 1, 2);
            saves.CurrentLevel.EnqueueRefineryProducts(0, 2, 1);
            // The fourth dequeue finds the queue empty and gives -1.
            Assert.Equal(new[] { 1, 1, 2, -1 }, Enumerable.Range(0, 4).Select(_ => saves.CurrentLevel.DequeueRefineryProduct(0)));
            // The save file's cipher keeps text that is not ASCII.
            var service = new PCSaveService(saves);
            Assert.Equal("Zoë", service.AESDecryption(service.AESEncryption("Zoë")));
            Assert.Empty(errors);
        }

        [Fact]
        public void SettingsAreWrittenAfterTheDelayEvenWhileFrozenAndAutoSaveRunsOnGameTime()
        {
            var saves = StartSaves();
            string settingsPath = saves.Settings.FileInfo.path, gamePath = saves.Game.FileInfo.path;
            Assert.False(File.Exists(settingsPath));
            // With time frozen, the settings file still appears between 0.3 and 0.6 s after the
            // change. The game file doesn't appear even after 120 s.
            Time.timeScale = 0f;
            saves.Settings.SetMasterVolume(0.25f);
            saves.Game.SetLevel(2);

            Host.Tick(0.3f);
            Assert.False(File.Exists(settingsPath));
            Host.Tick(0.3f);
            Assert.True(File.Exists(settingsPath));
            Host.Tick(120f);
            Assert.False(File.Exists(gamePath));

            Time.timeScale = 1f;
            // Once time runs again, 61 s of game time are enough for the automatic save.
            Host.Tick(61f);
            Assert.True(File.Exists(gamePath));

            saves.Reload();
            Assert.Equal(0.25f, saves.Settings.MasterVolume);
            Assert.Equal(2, saves.Game.CurrentLevel);
        }

        [Theory]
        [InlineData(true, true, 2)]
        [InlineData(false, true, 2)]
        [InlineData(true, false, 0)]
        [InlineData(false, false, 0)]
        public void LoadFallsBackToTheBackupElseToAFreshSave(bool damageMain, bool keepBackup, int level)
        {
            var saves = StartSaves();
            saves.Game.SetLevel(2);
            // Two saves in a row: the second writes level 4, and the backup then holds level 2.
            saves.CheckSave(null);
            saves.Game.SetLevel(4);
            saves.CheckSave(null);

            var file = saves.Game.FileInfo;
            // For example, damageMain true with keepBackup true reads level 2 from the .bac file.
            // With the backup deleted, the load fails and a fresh save at level 0 is returned at
            // the same path.
            if (damageMain) File.WriteAllText(file.path, "damaged");
            else File.Delete(file.path);
            if (!keepBackup) File.Delete(file.path + ".bac");

            Assert.Equal(level != 0, saves.LoadSaveFile(file, out GameSave game));
            Assert.Equal(level, game.CurrentLevel);
            Assert.Equal(file.path, game.FileInfo.path);
            // With these two extra flags, a failed load gives null instead of a fresh save.
            Assert.Equal(level != 0, saves.LoadSaveFile(file, out GameSave kept, true, false));
            Assert.Equal(level == 0, kept == null);
        }

        [Fact]
        public void MutedMusicAndPostProcessSettingsReachTheMixerAndShaderKeywords()
        {
            var saves = StartSaves();
            var mixer = new AudioMixer();
            // The curve maps volume 0 to -80 dB and volume 1 to 0 dB.
            var audio = Build<AudioConfiguration>(("masterMix", mixer), ("volumeCurve", AnimationCurve.Linear(0f, -80f, 1f, 0f)));
            Build<SoundManager>(("components", new List<AudioComponent> { audio }), ("particleSounds", new ParticleSounds()));
            var settingsManager = Build<SettingsManager>();

            var settings = saves.Settings;
            // Music is at full volume but muted, so the mixer must read -80 dB, not 0.
            settings.SetMusicVolume(1f);
            settings.MusicMuted = true;
            settings.SetBloom(true);
            settings.SetSSAO(false);
            bool? postProcess = null;
            EventManager.Events.PostProcessChange.AddListener(on => postProcess = on);

            // Initialize pushes all the settings at once: the mixer value, the bloom and SSAO
            // shader keywords, and a PostProcessChange event carrying true.
            settingsManager.Initialize(settings);
            Assert.True(mixer.GetFloat(Sound.MUSIC, out var music));
            Assert.Equal(-80f, music, 3);
            Assert.True(Shader.IsKeywordEnabled(SettingsManager.BloomKeyword));
            Assert.False(Shader.IsKeywordEnabled(SettingsManager.SSAOKeyword));
            Assert.True(postProcess);
        }

        [Theory]
        [InlineData(false, 30, 30)]
        [InlineData(true, 30, -1)]
        [InlineData(false, -1, -1)]
        public void VSyncOrNoCapLiftsTheFrameRateCap(bool vSync, int frameRate, int target)
        {
            var settingsManager = Build<SettingsManager>();
            // The frame rate is applied before vsync. Vsync on, or a frame rate of -1, leaves the
            // target at -1; otherwise the frame rate is kept.
            settingsManager.ApplyFrameRate(frameRate);
            settingsManager.ApplyVSync(vSync);
            Assert.Equal(target, Application.targetFrameRate);
        }

        [Fact]
        public void UsersTakeTheLowestFreeIndexRemovalFreesTheirDevicesAndNoPadGetsOnePastTheSlots()
        {
            var input = Build<InputManager>();
            var keyboard = InputSystem.AddDevice<Keyboard>();
            var mouse = InputSystem.AddDevice<Mouse>();
            var padA = InputSystem.AddDevice<Gamepad>();
            var padB = InputSystem.AddDevice<Gamepad>();

            var first = input.AddUser("Keyboard", keyboard, mouse);
            // A null second device isn't added, so this user holds only padA.
            var second = input.AddUser("Gamepad", padA, null);
            var third = input.AddUser("Gamepad", padB);
            Assert.Equal(new[] { 0, 1, 2 }, new[] { first.Index, second.Index, third.Index });
            Assert.Equal(new InputDevice[] { padA }, second.Devices);
            Assert.Same(keyboard, first.ActiveDevice);
            Assert.True(input.DevicePaired(padA));

            // Removing user 1 unpairs padA and marks that user as not joined.
            input.RemoveUser(1);
            Assert.False(input.DevicePaired(padA));
            Assert.Empty(second.Devices);
            Assert.False(second.Joined);

            // Index 1 is the lowest free one again, and the first user stays the main user.
            var again = input.AddUser("Gamepad", padA);
            Assert.Equal(1, again.Index);
            Assert.Same(first, input.MainUser);

            // Removing a device takes it off its user, and adding it back pairs it to the same
            // user again.
            InputSystem.RemoveDevice(padA);
            Assert.Empty(again.Devices);
            InputSystem.AddDevice(padA);
            Assert.Equal(new InputDevice[] { padA }, again.Devices);

            // Pads fill the remaining slots; one past them gets no user and stays unpaired.
            while (input.UserCount < input.MaxUserCount) input.AddUser("Gamepad", InputSystem.AddDevice<Gamepad>());
            var pad = InputSystem.AddDevice<Gamepad>();
            // At MaxUserCount, AddUser returns null and the pad stays unpaired.
            Assert.Null(input.AddUser("Gamepad", pad));
            Assert.Equal(input.MaxUserCount, input.UserCount);
            Assert.False(input.DevicePaired(pad));
        }
    }
}
