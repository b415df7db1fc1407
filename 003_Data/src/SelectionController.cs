using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

/// <summary>
/// One player's UI selection, held in that player's own event system. The default selectable is
/// what a screen starts on; when the selection is lost, navigating selects it again.
/// </summary>
public class SelectionController
{
    private readonly PlayerControls _controls;

    public MultiplayerEventSystem MultiplayerEventSystem { get; }

    /// <summary>
    /// The selectable last set as default; cleared by Deselect.
    /// </summary>
    public Selectable DefaultSelectable { get; private set; }

    public SelectionController(PlayerControls controls, MultiplayerEventSystem multiplayerEventSystem)
    {
        _controls = controls;
        MultiplayerEventSystem = multiplayerEventSystem;

        _controls.AddListener("UIMove", OnNavigate);
        _controls.AddListener("Navigate", OnNavigate);
    }

    /// <summary>
    /// Remembers the selectable as the default and selects it.
    /// </summary>
    public void SetDefaultSelectable(Selectable selectable)
    {
        DefaultSelectable = selectable;
        SetSelectedObject(selectable);
    }

    /// <summary>
    /// Skipped while the event system is already selecting, since selection handlers call back
    /// here.
    /// </summary>
    public void SetSelectedObject(Selectable selectable)
    {
        if (!MultiplayerEventSystem || MultiplayerEventSystem.alreadySelecting)
            return;

        GameObject target = selectable ? selectable.gameObject : null;

        if (MultiplayerEventSystem.currentSelectedGameObject == target)
            return;

        MultiplayerEventSystem.SetSelectedGameObject(target);
    }

    /// <summary>
    /// Clears both the selection and the default.
    /// </summary>
    public void Deselect()
    {
        DefaultSelectable = null;
        SetSelectedObject(null);
    }

    private void OnNavigate(InputAction.CallbackContext context)
    {
        if (context.phase != InputActionPhase.Performed || !MultiplayerEventSystem)
            return;

        GameObject selected = MultiplayerEventSystem.currentSelectedGameObject;

        if (selected && selected.activeInHierarchy)
            return;

        if (DefaultSelectable && DefaultSelectable.isActiveAndEnabled)
            SetSelectedObject(DefaultSelectable);
    }
}
