// The presentation's scene data: the leaderboard screen the game UI holds among its screens.
using UnityEngine;

namespace Start
{
    public static partial class Boot
    {
        /// <summary>
        /// The leaderboard screen placed in the game UI's screen holder, among the screens it registers at start. It has
        /// no GameScreenType of its own, so it sits under Null, the type of a screen with none.
        /// </summary>
        static void LeaderboardScreen(GameUI gameUI)
        {
            var screen = Wire(MenuPart<LeaderboardScreen>((Component)Get(gameUI, "screenHolder"), nameof(LeaderboardScreen)), "animator", "titleText");
            Component<CanvasGroup>(screen.gameObject);
            Set(gameUI, "initialScreens", new System.Collections.Generic.List<GameScreen>((GameScreen[])Get(gameUI, "initialScreens")) { screen }.ToArray());
        }
    }
}
