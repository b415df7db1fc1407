using System.Linq;
using Data.Tutorial;
using Start;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using World.Tutorial;
using Xunit;

namespace Tests
{
    /// <summary>The adventure jobs: fishing, travel, the kraken, the tutorial and the debug panel.</summary>
    [Collection(Game.Collection)]
    public class AdventureTests
    {
        readonly Game game;

        public AdventureTests(Game game) => this.game = game;

        /// <summary>Presses a legacy key for one frame.</summary>
        void Key(KeyCode key)
        {
            UnityEngine.Input.Press(key);
            game.Tick();
            UnityEngine.Input.Release(key);
            game.Tick();
        }

        /// <summary>Raises an action of the player's map as its device does.</summary>
        static void Raise(Player player, string action, InputActionPhase phase = InputActionPhase.Performed)
            => player.Input.actions.FindAction(action).Raise(phase, Keyboard.current);

        /// <summary>
        /// Plays a level scene of the test's own, as the game's level override loads it: the level built on the current
        /// level's planet, with the given content as its preloaded level elements.
        /// </summary>
        Player PlayLevel<T>(string key, System.Func<GameObject, LevelElement[]> content) where T : Level
        {
            var planet = game.Play().Level.PlanetData;
            SceneManager.Register(key, () =>
            {
                var gameObject = new GameObject(key);
                gameObject.SetActive(false);
                var level = Boot.Component<T>(gameObject);
                Boot.Set(level, "planetData", planet);
                Boot.Set(level, "skybox", Boot.Asset<SkyboxData>());
                Boot.Set(level, "environmentData", Boot.Asset<EnvironmentData>());
                Boot.Set(level, "SharkAssetReference", new AssetReferenceT<GameObject>(Boot.SharkKey));
                Boot.Set(level, "preloadedLevelElements", content(gameObject));
                gameObject.SetActive(true);
            });
            LevelManager.SetLevelOverride(key);
            return game.Play();
        }

        [Fact]
        public void TutorialStepCompletesShowsTheNextHintAndSavesTheIndex()
        {
            game.Logged.Clear();
            var steps = new[] { "Move with the stick", "Run with the trigger" }.Select(hint =>
            {
                var step = Boot.Asset<TutorialStepData>(hint);
                Boot.Set(step, "descriptionType", DescriptionType.Direct);
                Boot.Set(step, "directDescription", hint);
                return step;
            }).ToArray();
            var player = PlayLevel<TutorialLevel>("TutorialTest", level =>
            {
                var data = Boot.Asset<TutorialData>();
                Boot.Set(data, "stepDatas", steps);
                var manager = Boot.Component<TutorialManager>(new GameObject("TutorialManager"));
                Boot.Set(manager, "data", data);
                Boot.Set(level.GetComponent<TutorialLevel>(), "tutorialManager", manager);
                var trackers = steps.Select(step =>
                {
                    var tracker = Boot.Component<TutorialMoveStepTracker>(new GameObject(step.name));
                    Boot.Set(tracker, "data", step);
                    return (LevelElement)tracker;
                }).ToArray();
                foreach (var element in trackers.Prepend(manager)) element.transform.SetParent(level.transform, false);
                return trackers.Prepend(manager).ToArray();
            });
            Assert.IsType<TutorialLevel>(LevelManager.I.CurrentLevel);
            var start = SaveManager.I.Game.TutorialStepIndex;
            var hint = GameUI.I.TutorialPanel.GetComponentsInChildren<TextMeshProUGUI>(true).First(t => t.name == "hintLabelTextMeshPro");
            game.Until(() => hint.text == steps[start].DirectDescription, 120, "the first hint never showed");

            // A first tutorial asks for the action type first: the player takes the one the screen selects.
            if (GameUI.I.CurrentScreen is SelectActionTypeScreen select)
            {
                game.Until(() => select.SelectedActionTypeElement, 120, "no action type selected");
                select.UseActionType(select.SelectedActionTypeElement);
                game.Until(() => GameUI.I.CurrentScreen.Type == GameScreenType.Gameplay, 120, "still choosing the action type");
            }
            Raise(player, "Move");
            game.Until(() => SaveManager.I.Game.TutorialStepIndex == start + 1, 60, "the step never completed");
            game.Until(() => hint.text == steps[start + 1].DirectDescription, 120, "the next hint never showed");
            // Back to the main menu, the game writes the marked saves.
            game.ToMainMenu();
            Assert.True(SaveManager.I.LoadSaveFile(SaveManager.I.GetFileInfo(GameSave.FileDirectory, GameSave.FileName), out GameSave saved));
            Assert.Equal(start + 1, saved.TutorialStepIndex);
            game.Clean();
        }

        [Fact]
        public void DebugPanelOpensAddsResourcesAndHoldsHealthInGodMode()
        {
            var player = game.Play();
            game.Logged.Clear();
            // The debug profile of a debug build: the panel's scene loads.
            Boot.Set(DebugManager.I.Profile, "debugMode", true);
            try
            {
                DebugManager.I.Initialize();
                game.Until(() => DebugPanel.I, 60, "no debug panel");

                Key(KeyCode.T);
                Assert.True(DebugPanel.isPanelOpened);
                Assert.Equal(0f, Time.timeScale);
                Key(KeyCode.T);
                Assert.False(DebugPanel.isPanelOpened);

                var wood = SaveManager.I.Resources.GetResourceAmount(ResourceType.Wood);
                Key(KeyCode.Equals);
                Assert.Equal(wood + 100000, SaveManager.I.Resources.GetResourceAmount(ResourceType.Wood));

                var lethal = player.Health.HealthFull + 5;
                Key(KeyCode.Keypad2);
                player.Combat.Damage(lethal, AttackType.None);
                game.Tick();
                Assert.True(DebugPanel.godModeEnabled);
                Assert.Equal(int.MaxValue, player.Health.HealthCurrent);
                Key(KeyCode.Keypad2);
                Assert.Equal(player.Health.HealthFull, player.Health.HealthCurrent);
            }
            finally
            {
                DebugPanel.godModeEnabled = false;
                Boot.Set(DebugManager.I.Profile, "debugMode", false);
            }
            game.Clean();
        }
    }
}
