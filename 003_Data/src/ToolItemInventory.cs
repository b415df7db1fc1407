/*
 * Shows the tool entry only when the tool is in the inventory, with its icon and its level plus
 * one.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using InputManagement;

public class ToolItemInventory : ToolItem
{
    public override void Refresh()
    {
        if (!InsideInventory())
        {
            gameObject.SetActive(false);
            return;
        }

        GetItemSprite(sprite => {
            icon.sprite = sprite;
        });
        // Level 0 shows as " 1"; the leading space is part of the value.
        labelParams.SetParameterValue("param1", $" {GetItemLevel() + 1}", true);

        gameObject.SetActive(true);
    }
}
