/*
 * Sets the achievement to 1 when the save data reports the inspector-assigned skin as unlocked,
 * looked up by its asset GUID; otherwise it does nothing.
 */
using Rennotra.Achievements;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace VALLALIO.Achievements.Updaters
{
    public class FishingSkinAchievementUpdater : AchievementUpdater
    {
        [SerializeField] protected AssetReferenceT<GameObject> skin;
        
        protected override void ExecuteUpdate()
        {
	        if (SaveManager.I.Skins.SkinUnlocked(skin.AssetGUID))
		        Set(1);
        }
    }
}
