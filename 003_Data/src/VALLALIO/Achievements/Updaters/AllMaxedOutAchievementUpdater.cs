/*
 * Sets the achievement to 1 only when every tool refinery, and every armor type of every armor
 * refinery, has enough unlocked items. The first shortfall sets 0 and ends the check.
 */
using UnityEngine;
using Rennotra.Achievements;
using Rennotra.Achievements.Commands;

namespace VALLALIO.Achievements.Updaters {
    public class AllMaxedOutAchievementUpdater : AchievementUpdater {
        [SerializeField]
        private RefineryData[] toolRefineryDatas = default;
        [SerializeField]
        private RefineryData[] armorRefineryDatas = default;

        protected override void ExecuteUpdate() {
            ItemSave save = SaveManager.I.Items;

            foreach(var refineryData in toolRefineryDatas) {
                ItemSave.ToolSaveData[] unlocked = save.GetUnlockedTools(refineryData.ToolType);

                // Enough means the unlocked count plus one reaches the tier count. With 4 tiers, 2
                // unlocked fails (3 < 4) and 3 unlocked passes.
                if(unlocked.IsNullOrEmpty() || unlocked.Length + 1 < refineryData.ProductTiers.Length) {
                    // Set(0) never lowers a value already reached, because the entity only accepts
                    // increases.
                    Set(0);
                    return;
                }
            }

            foreach(var refineryData in armorRefineryDatas) {
                foreach(var armorType in refineryData.ArmorTypes) {
                    ItemSave.ArmorSaveData[] unlocked = save.GetUnlockedArmor(armorType);

                    if(unlocked.IsNullOrEmpty() || unlocked.Length + 1 < refineryData.ProductTiers.Length) {
                        Set(0);
                        return;
                    }
                }
            }

            Set(1);
            return;
        }
    }
}
