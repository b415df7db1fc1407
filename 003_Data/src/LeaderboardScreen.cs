/*
 * A game screen that stores the leaderboard group passed to Setup and returns to the gameplay
 * screen when Exit or the close button is used.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LeaderboardScreen : GameScreen
{
    [SerializeField, Space]
    private TextMeshProUGUI titleText;

    private const string ACCENT_COLOR = "#ffe400";

    public override void Initialize(GameUI gameUI)
    {
        base.Initialize(gameUI);
    }

    private LeaderboardGroupType leaderboardGroupType;
    private LeaderboardType leaderboardType;

    public void Setup(LeaderboardGroupType groupType)
    {
        leaderboardGroupType = groupType;
    }

    /// <summary>
    /// Does nothing while the screen is not open, so a repeated close does not reopen gameplay.
    /// </summary>
    public void Exit()
    {
        if (!Opened)
        {
            return;
        }
        _gameUI.OpenScreen(GameScreenType.Gameplay);
    }

    public void CloseButton()
    {
        Exit();
    }
}
