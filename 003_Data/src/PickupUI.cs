/*
 * Pickup prompt that, after base setup, prefixes the localized interaction text with the
 * right-button sprite for the player's input user and re-localizes it so the prefix appears.
 */
using I2.Loc;
using InputManagement;
using TMPro;
using UnityEngine;

public class PickupUI : BillboardUI
{
    [SerializeField]
    private Localize interactionText;
    
    public void Setup(Pickup pickup, Player player)
    {
        base.Setup(player);
        
        UpdateText();
    }

    private void UpdateText()
    {
        if (!Player.User.TryGetTarget(out InputUser user))
        {
            return;
        }
        
        interactionText.TermPrefix = $"{InputSpriteHandler.GetSpriteString(user, "ButtonRight")} ";
        interactionText.OnLocalize(true);
    }
}
