using Start;
using UnityEngine;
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
