/*
 * Drives one inventory tile for a special resource, either tickets or crates, chosen by a
 * serialized enum rather than by resource data. Initialize subscribes a ticket tile to the
 * ticket-count event and hides a crate tile, and OnDestroy removes that subscription. SelectButton
 * queues the matching offer pop-up. IsResourceActive tells the inventory module whether the tile
 * takes a grid slot.
 */
using TMPro;
using UnityEngine;

public class InventoryCustomResourceItem : MonoBehaviour
{
    [SerializeField]
    private CustomResourceItemType type;
    [SerializeField]
    private TextMeshProUGUI amountText;

    public void SelectButton()
    {
        switch (type)
        {
            case CustomResourceItemType.Tickets:
            
                GameUI.I.PopUpManager.AddPopUpToSequence(PopUpType.TicketOfferExt);
                break;
            case CustomResourceItemType.Crates:
                
                GameUI.I.PopUpManager.AddPopUpToSequence(PopUpType.CrateOffer);
                break;
        }
    }

    public void Initialize()
    {
        switch (type)
        {
            case CustomResourceItemType.Tickets:
                // Paired with RemoveListener in OnDestroy so the event stops calling Setup on a
                // destroyed tile.
                EventManager.Events.TicketCountChanged.AddListener(Setup);
                break;
            case CustomResourceItemType.Crates:
                gameObject.SetActive(false);
                break;
        }
    }

    private void OnDestroy()
    {
        switch (type)
        {
            case CustomResourceItemType.Tickets:
                EventManager.Events.TicketCountChanged.RemoveListener(Setup);
                break;
            default:
            case CustomResourceItemType.Crates:
                return;
        }
    }

    public void Setup()
    {
        if (type == CustomResourceItemType.Crates)
        {
            // The crate count comes straight from save data and is shown as a plain integer,
            // without a suffix.
            var resourceAmount = SaveManager.I.Resources.GetResourceAmount(ResourceType.ResourceCrate);

            amountText.text = $"{resourceAmount}";
        }
    }

    /// <summary>
    /// Only Tickets returns true. The module counts these results to offset sorted resource tiles
    /// and to size its filler cells.
    /// </summary>
    public bool IsResourceActive()
    {
        switch (type)
        {
            case CustomResourceItemType.Tickets:
                return true;
            default:
            case CustomResourceItemType.Crates:
                return false;
        }
    }

    private enum CustomResourceItemType
    {
        Tickets,
        Crates,
    }
}
