// The start's part that the engine plays: registering what the game scene holds, creating the first scene, running frames.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Start
{
    /// <summary>
    /// Starts the game as the player does: the first scene's LoadingScene loads "GameScene" through Addressables, and the
    /// objects of that scene start the game. The scenes and the assets the game loads by address are registered with the
    /// engine stand-in (GameScene.cs holds their data); the game's own classes do the rest.
    /// </summary>
    public static partial class Boot
    {
        public const string GameSceneName = "Game";
        public const string LevelKey = "Level_1";
        public const string PlayerSkinKey = "PlayerSkin";
        public const string SharkKey = "Shark";

        /// <summary>
        /// Boots as the player does: registers the scenes and assets, creates the first scene and runs frames until the
        /// main menu shows. Each step is reported as the game reaches it. Returns null, or why the boot failed: the
        /// first exception the game logged, else its first error once the frame budget is spent.
        /// </summary>
        public static string Run(int frameBudget, Action<string> report = null)
        {
            string exception = null, error = null;
            void Log(string message, string stackTrace, LogType type)
            {
                if (type == LogType.Exception) exception ??= message;
                else if (type == LogType.Error || type == LogType.Assert) error ??= message;
            }
            Application.logMessageReceived += Log;
            try
            {
                Register();
                var versionText = (TMP_Text)Get(CreateLoadingScene(), "versionText");
                var steps = new List<(Func<bool> reached, Func<string> text)>
                {
                    (() => !string.IsNullOrEmpty(versionText.text), () => $"loading scene shows {versionText.text} and loads GameScene"),
                    (() => GameManager.I, () => "game scene loaded: its managers woke"),
                    (() => SaveManager.I && SaveManager.I.Settings != null, () => $"settings loaded from {SaveManager.I.LocalDirectory} (save slot {SaveManager.I.Settings.SaveSlotIndex})"),
                    (() => SaveManager.I && SaveManager.I.CurrentLevel != null, () => $"saves loaded from {SaveManager.I.RemoteDirectory}/{SaveManager.I.Settings.SaveSlotIndex}: level {SaveManager.I.Game.CurrentLevel}, playtime {SaveManager.I.Time.TotalPlaytime}"),
                    (() => GameUI.I && GameUI.I.CurrentLevelData, () => $"level {GameUI.I.CurrentLevelData.Index} is '{GameUI.I.CurrentLevelData.Key}', loading its scene '{GameUI.I.CurrentLevelData.Prefab}'"),
                    (() => GameUI.I && GameUI.I.Level, () => $"level loaded: {GameUI.I.Level.name} with {GameUI.I.Level.PlayerCount} player(s)"),
                    (() => GameUI.I && GameUI.I.PortalScreen, () => $"screens preloaded: {string.Join(", ", GameUI.I.Screens.Keys)}"),
                    (() => GameManager.I && GameManager.I.GameLoaded, () => "game loaded"),
                    (AtMainMenu, () => "main menu open"),
                };
                for (var frame = 0; frame <= frameBudget && exception == null; frame++)
                {
                    while (steps.Count > 0 && steps[0].reached())
                    {
                        report?.Invoke($"frame {Time.frameCount,4}: {steps[0].text()}");
                        steps.RemoveAt(0);
                    }
                    if (steps.Count == 0) return null;
                    Host.Tick();
                }
                return exception ?? error ?? $"no main menu within {frameBudget} frames";
            }
            finally
            {
                Application.logMessageReceived -= Log;
            }
        }

        /// <summary>True once the game has loaded and shows its main menu.</summary>
        public static bool AtMainMenu()
            => GameManager.I && GameManager.I.GameLoaded && GameUI.I && GameUI.I.CurrentScreen && GameUI.I.CurrentScreen.Type == GameScreenType.MainMenu;

        /// <summary>Registers the game scene, each level's scene and the prefabs the boot loads by address.</summary>
        public static void Register()
        {
            // Prefabs are templates kept under an inactive holder, so they never run, and their clones do.
            var holder = new GameObject("Prefabs");
            holder.SetActive(false);
            Object.DontDestroyOnLoad(holder);
            prefabs = holder.transform;
            assetData = AssetData();

            // The game loads its scene by the address "GameScene"; the scene itself is "Game", the name LevelManager
            // makes active again once a level is in.
            SceneManager.Register(GameSceneName, BuildGameScene);
            Addressables.RegisterScene("GameScene", GameSceneName);
            foreach (var (key, number, title) in Levels) SceneManager.Register(key, () => BuildLevelScene(key, number, title));
        }

        /// <summary>The first scene: its LoadingScene, with the version text it fills.</summary>
        public static LoadingScene CreateLoadingScene()
        {
            var gameObject = new GameObject("LoadingScene");
            gameObject.SetActive(false);
            var loadingScene = Wire(gameObject.AddComponent<LoadingScene>(), "versionText");
            gameObject.SetActive(true);
            return loadingScene;
        }
    }
}
