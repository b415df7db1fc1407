/*
 * Base behaviour for canvas popups. Open activates the object, sets its canvas sorting, records
 * whether the resource panel was active, hides the panel for most popup types and raises the
 * opened event. Close reverses this and reports to the PopUpManager passed to Initialize, which
 * must run first.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas))]
public class PopUp : MonoBehaviour
{
    public PopUpType Type => type;
    public Canvas Canvas => canvas;
    public bool Opened { get; protected set;}

    public bool Skip { get; protected set;}


    [SerializeField] PopUpType type;
    [SerializeField] Canvas canvas;

    protected PopUpManager PopUpManager;
    protected bool ButtonsEnabled = false;

    private bool _previousResourcePanelState;

    public virtual void Initialize(PopUpManager popUpManager)
    {
        PopUpManager = popUpManager;
    }

    public virtual void Open(bool onTop = false, int orderInLayer = 0)
    {
        // An open popup returns early unless Skip is set, in which case Open runs again and clears
        // Skip.
        if (Opened  && !Skip)
        {
            return;
        }

        Skip = false;
        Opened = true;
        gameObject.SetActive(true);
        if (onTop)
        {
            PopUpManager.PopUpOpened(this);
        }
        else if (orderInLayer > 0)
        {
            Canvas.overrideSorting = true;
            Canvas.sortingOrder = orderInLayer;
        }
        else
        {
            Canvas.sortingOrder = 0;
            Canvas.overrideSorting = false;
        }

        // This is recorded before hiding, so Close knows the panel's state from before this popup
        // opened.
        _previousResourcePanelState = GameUI.I.ResourcePanel.Active;

        // Collect, PrestigeCollect and GrandPrizeChestBoost popups leave the panel alone, and
        // every other type hides it.
        switch (type)
        {
            case PopUpType.TicketOfferExt:
                GameUI.I.ResourcePanel.Hide(true);
                break;
            case PopUpType.CollectPopUp:
                break;
            case PopUpType.PrestigeCollectPopUp:
                break;
            case PopUpType.GrandPrizeChestBoostPopUp:
                break;
            default:
                GameUI.I.ResourcePanel.Hide(true);
                break;
        }

        EventManager.UI.OnPopUpOpened.Invoke();
    }

    public virtual void Close()
    {
        if (!Opened)
        {
            return;
        }

        if (type != PopUpType.CollectPopUp)
        {
            ToggleResourcePanel();
        }

        EventManager.UI.OnPopUpClosed.Invoke();
        PopUpManager.PopUpClose(this);
        gameObject.SetActive(false);
        Opened = false;
    }

    protected void ToggleResourcePanel()
    {
        // If the panel was active when the popup opened, nothing is done here. Hide(false) runs
        // only when it was inactive then.
        if (_previousResourcePanelState)
        {
            return;
        }
        
        GameUI.I.ResourcePanel.Hide(false);
    }
}
