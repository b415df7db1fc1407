/*
 * Counts the catalogue skins that are neither default nor secret and that the save data marks as
 * unlocked, then passes that count to Set. It also declares a serializable record holding a stat
 * id, a level index and a pickup index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennotra.Achievements;
using Sirenix.OdinInspector;
using UnityEngine;

namespace VALLALIO.Achievements.Updaters
{
    public class AssembledAchievementUpdater : AchievementUpdater
    {
        protected override void ExecuteUpdate()
        {
	        List<AssetData.PlayerSkinData> nonDefaultNonSecretSkins = AssetManager.I.Assets.PlayerSkins
		        .Where((skin) => !skin.Default && !skin.Secret)
		        .ToList();
            int skinCount = 0;
            // Unlock state is looked up by each skin's asset GUID, so three unlocked out of eight
            // eligible gives Set(3).
            foreach(AssetData.PlayerSkinData nonDefaultNonSecretSkin in nonDefaultNonSecretSkins)
                if (SaveManager.I.Skins.SkinUnlocked(nonDefaultNonSecretSkin.AssetReference.AssetGUID))
                    skinCount++;
            Set(skinCount);
        }
    }
    
    [Serializable]
    public class ChallengeAchievementData
	{
		[field: SerializeField]
		public string StatId { get; private set; }
		[field: SerializeField]
		public int LevelIndex { get; private set; }
		[field: SerializeField]
		public int PickupIndex { get; private set; }
	}
}
