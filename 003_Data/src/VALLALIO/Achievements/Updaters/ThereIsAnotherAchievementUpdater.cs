/*
 * Listens for the game-unpaused event from Initialize until OnDestroy. It sets the achievement to
 * 1 whenever the current level has more than one player at that moment.
 */
using Cinemachine.Utility;
using Rennotra.Achievements;
using UnityEngine;

namespace VALLALIO.Achievements.Updaters
{
    public class ThereIsAnotherAchievementUpdater : AchievementUpdater
    {
        protected void OnDestroy()
        {
	        EventManager.Events.OnGameUnPaused.RemoveListener(OnGameUnPaused);
        }
        
        public override void Initialize()
        {
	        base.Initialize();
	        EventManager.Events.OnGameUnPaused.AddListener(OnGameUnPaused);
        }
        
        protected void OnGameUnPaused()
        {
	        int localPlayerCount = LevelManager.I.CurrentLevel.PlayerCount;
	        if (localPlayerCount > 1)
		        Set(1);
        }
    }
}
