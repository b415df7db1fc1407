using Start;
using Xunit;

namespace Tests
{
    /// <summary>The menus: the boot's main menu, and the screens the player goes through from it.</summary>
    [Collection(Game.Collection)]
    public class MenuTests
    {
        readonly Game game;

        public MenuTests(Game game) => this.game = game;

        [Fact]
        public void BootShowsTheMainMenuWithTheKeyboardPlayer()
        {
            game.ToMainMenu();
            Assert.True(Boot.AtMainMenu());
            Assert.Equal(Boot.LevelKey, LevelManager.I.CurrentLevel.Data.Key);
            Assert.Same(LevelManager.I.CurrentLevel.MainPlayer, InputManagement.InputManager.I.MainUser.Player);
            game.Clean();
        }
    }
}
