/*
 * Radial menu slot that runs one player UI action, set in the inspector, when it is pressed. The
 * action opens the inventory, the level map or a booster screen on the target player's canvas.
 */
using UnityEngine;

namespace UI.Elements.Radial
{
    public class PlayerUIRadialMenuSlot : RadialMenuSlot
    {
        [SerializeField]
        private PlayerUIRadialActionType targetAction;
        
        public PlayerUIRadialActionType TargetAction => targetAction;
        protected override void OnPressed()
        {
            switch (targetAction)
            {
                case PlayerUIRadialActionType.Inventory:
                    RadialMenu.TargetPlayer.PlayerCanvas.OpenInventoryScreen();
                    break;
                case PlayerUIRadialActionType.Map:
                    RadialMenu.TargetPlayer.PlayerCanvas.TryOpenLevelMapScreen();
                    break;
                case PlayerUIRadialActionType.Boosters:
                    // Opens the booster selection when upgrade boosters are available, and the
                    // plain booster screen otherwise.
                    RadialMenu.TargetPlayer.PlayerCanvas.Screens.Open(RadialMenu.TargetPlayer.Boosters.HasUpgradeBoosters ? PerPlayerUI.PlayerScreenType.SelectBoosterScreen : PerPlayerUI.PlayerScreenType.BoosterCardScreen);
                    break;
                case PlayerUIRadialActionType.None:
                    // The None action opens nothing and only plays the radial menu sound with
                    // argument 1.
                    SoundManager.I.RadialMenu(1);
                    break;
            }
        }

        protected override void OnSelected()
        {
        }

        protected override void OnDeselected()
        {
        }
    }
}
