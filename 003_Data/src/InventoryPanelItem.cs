/*
 * Base class for one entry in an inventory panel. Subclasses decide whether the item is owned,
 * supply its sprite through a callback, and give its level. Refresh hides the entry when the item
 * is not in the inventory; otherwise it shows the entry, requests the sprite and writes the level
 * into the localized label.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public abstract class InventoryPanelItem : MonoBehaviour
{
    protected PlayerInventory PlayerInventory { get; private set; }
    
    [Space]
    [Header("Components")]
    [SerializeField] protected Image icon;
    [SerializeField] protected LocalizationParamsManager labelParams;


    public void Initialize(PlayerInventory playerInventory)
    {
        PlayerInventory = playerInventory;
        Refresh();

        var labelRect = labelParams.GetComponent<RectTransform>();
        // Resets the label's horizontal anchored offset to 0 and keeps its vertical offset.
        labelRect.anchoredPosition = new Vector2(0, labelRect.anchoredPosition.y);
    }
    
    public virtual void Refresh()
    {
        if (InsideInventory() == false)
        {
            gameObject.SetActive(false);
            return;
        }
        
        gameObject.SetActive(true);
        GetItemSprite(SetSprite);

        // The level is shown one-based with a leading space: GetItemLevel returning 0 writes " 1".
        labelParams.SetParameterValue("param1", $" {GetItemLevel() + 1}", true);
    }
    
    private void SetSprite(Sprite sprite)
    {
        icon.sprite = sprite;

        // Scale is reset only the first time the icon is turned on; later sprite changes leave it
        // alone.
        if (icon.enabled) 
            return;
        
        icon.enabled = true;
        icon.transform.localScale = Vector3.one;
    }

    protected abstract bool InsideInventory();
    protected abstract void GetItemSprite(Action<Sprite> callBack);
    protected abstract int GetItemLevel();
}
