/*
 * Subscribes to the booster-added event in Initialize and unsubscribes in OnDestroy. On each event
 * it sets the achievement to 1 if any player in the current level has ten or more saved boosters.
 */
using System;
using Rennotra.Achievements;
using UnityEngine;

namespace VALLALIO.Achievements.Updaters
{
    public class DeckedOutAchievementUpdater : AchievementUpdater
    {
        protected void OnDestroy()
        {
	        EventManager.Events.OnBoosterAdded.RemoveListener(OnBoosterAdded);
        }
        
        public override void Initialize()
        {
            base.Initialize();
            EventManager.Events.OnBoosterAdded.AddListener(OnBoosterAdded);
        }
        
        protected void OnBoosterAdded()
        {
            var players = LevelManager.I.CurrentLevel.Players;
            foreach (Player player in players)
	            if (SaveManager.I.Player.GetBoosters(player.Index).Count >= 10)
	            {
		            Set(1.0f);
		            // One qualifying player is enough, so the remaining players are not checked.
		            return;
	            }
        }
    }
}
