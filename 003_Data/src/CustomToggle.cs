/*
 * Toggle that mirrors selection in a SelectableAnimator and plays sounds: Settings on select,
 * Select on click and submit. Selection goes through the current level's main player's selection
 * controller, and Select does nothing with no level or player or while that player's event system
 * is already selecting.
 */
using UI.Elements.Selectable;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CustomToggle : Toggle
{
    [Header("CustomToggle")]
    [SerializeField] private SelectableAnimator selectableAnimator;
    
    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        
        selectableAnimator.SetSelected();
        SoundManager.I.ButtonClick(SoundManager.ButtonType.Settings);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        
        selectableAnimator.SetNormal();
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        // The base handler flips the value before the click selects the toggle.
        base.OnPointerClick(eventData);

        Select();
        
        SoundManager.I.ButtonClick(SoundManager.ButtonType.Select);
    }

    public override void OnSubmit(BaseEventData eventData)
    {
        base.OnSubmit(eventData);
        
        SoundManager.I.ButtonClick(SoundManager.ButtonType.Select);
    }

    public override void Select()
    {
        if (LevelManager.I.CurrentLevel == null)
            return;

        var player = LevelManager.I.CurrentLevel.MainPlayer;
        if (player == null || player.Controls.SelectionController.MultiplayerEventSystem.alreadySelecting)
            return;

        player.Controls.SelectionController.SetSelectedObject(this);
    }
}
