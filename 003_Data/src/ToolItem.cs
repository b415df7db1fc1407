/*
 * Inventory entry for one tool type. It refreshes when that tool's event in
 * EventManager.RefreshTools fires, reports whether the player's inventory holds the tool, and
 * reads the tool's sprite and level from it. The sprite and level overrides index Tools directly,
 * so callers check InsideInventory first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using InputManagement;

public class ToolItem : InventoryPanelItem
{
    [Space]
    [SerializeField] private ToolType toolType;
    public ToolType ToolType => toolType;

    protected void Awake()
    {
        // The event list is indexed by the tool type's integer value.
        EventManager.Events.RefreshTools[(int)ToolType].AddListener(GamePlayScreenRefreshTools);
    }

    private void OnDestroy()
    {
        EventManager.Events.RefreshTools[(int)ToolType].RemoveListener(GamePlayScreenRefreshTools);
    }

    protected override bool InsideInventory()
    {
        return PlayerInventory != null && PlayerInventory.Tools.ContainsKey(ToolType);
    }

    protected override void GetItemSprite(System.Action<Sprite> callBack)
    {
        AssetManager.LoadAsset(PlayerInventory.Tools[ToolType].ToolData.SpriteReference, callBack);
    }

    protected override int GetItemLevel()
    {
        return PlayerInventory.Tools[ToolType].ToolData.Level;
    }

    #region Callbacks
    private void GamePlayScreenRefreshTools()
    {
        Refresh();
    }
    #endregion
}
