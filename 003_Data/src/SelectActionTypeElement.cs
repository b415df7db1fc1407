/*
 * One of the two choices on SelectActionTypeScreen, holding a serialized flag for manual actions.
 * Selecting it reports it to the screen. Pressing it again once it is selected confirms that
 * choice.
 */
using UI.Elements.Selectable;
using UnityEngine;
using UnityEngine.EventSystems;

public class SelectActionTypeElement : CustomSelectable
{
    /// <summary>
    /// Passed by UseActionType into the manual actions setting.
    /// </summary>
    [SerializeField] private bool manualActions;

    private SelectActionTypeScreen _selectActionTypeScreen;

    public bool ManualActions => manualActions;

    public void Initialize(SelectActionTypeScreen selectActionTypeScreen)
    {
        _selectActionTypeScreen = selectActionTypeScreen;
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);

        _selectActionTypeScreen.SetSelected(this);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        if (_selectActionTypeScreen.SelectedActionTypeElement == this)
        {
            _selectActionTypeScreen.UseActionType(this);
            return;
        }

        base.OnPointerDown(eventData);
        _selectActionTypeScreen.MainPlayer.Controls.SelectionController.SetSelectedObject(this);
    }
}
