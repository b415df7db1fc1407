/*
 * Shows level-up effects on the booster slot while its radial menu is enabled, but only when the
 * target player has upgrade boosters. Initialize hooks the menu's enable and disable events, and
 * OnDestroy unhooks them.
 */
using Managers.Effect;
using UnityEngine;

namespace UI.Elements.Radial
{
    public class BoosterRadialMenuSlot : PlayerUIRadialMenuSlot
    {
        [SerializeField]
        private Effect[] levelUpVFX;

        public override void Initialize(RadialMenu radialMenu)
        {
            base.Initialize(radialMenu);
            RadialMenu.OnEnable += SpawnLevelUpVFX;
            RadialMenu.OnDisable += DestroyLevelUpVFX;
        }

        private void OnDestroy()
        {
            RadialMenu.OnEnable -= SpawnLevelUpVFX;
            RadialMenu.OnDisable -= DestroyLevelUpVFX;
        }

        private void SpawnLevelUpVFX()
        {
            if(!RadialMenu.TargetPlayer.Boosters.HasUpgradeBoosters)
                return;
            
            // The class name is the key the effect is spawned under, and DestroyLevelUpVFX removes
            // it by that same key.
            EffectManager.Spawn(new EffectBuilder(levelUpVFX, nameof(BoosterRadialMenuSlot)));
        }
        
        private void DestroyLevelUpVFX()
        {
            EffectManager.Destroy(nameof(BoosterRadialMenuSlot));
        }
    }
}
