/*
 * Routes every PlayerInput action callback for one player to game code through a per-action list
 * of priority buckets, so that for each event only the last bucket in the list that still holds a
 * delegate receives it. Other components register with AddListener and RemoveListener using one of
 * the fixed action names in _priorityEvents. OnActionTriggered is subscribed to the PlayerInput
 * only while Enabled is true. Initialize must run before Enable or Disable, because Disable reads
 * the cached Player. Each triggered action also updates the player's detected device type and can
 * feed the debug panel, and SwitchActionMap keeps the UI input module's click and point actions on
 * the current map.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

/// <summary>
/// Bundles a callback with its priority so the public AddListener and RemoveListener overloads can
/// pass both to the private ones as one value.
/// </summary>
public struct PriorityAction
{
    public int Priority { get; private set; }
    public Action<InputAction.CallbackContext> UnityAction { get; private set; }

    public PriorityAction(int priority, Action<InputAction.CallbackContext> unityAction)
    {
        Priority = priority;
        UnityAction = unityAction;
    }
}

public sealed class PlayerControls : PawnComponent
{
    /// <summary>
    /// One bucket per distinct priority for an action. UnityEvent is a multicast delegate that
    /// collects every callback added at that priority; it can become null after removals while the
    /// bucket stays in the list.
    /// </summary>
    private class PriorityEvent
    {
        public int Priority { get; }
        public Action<InputAction.CallbackContext> UnityEvent { get; set; }

        public PriorityEvent(int priority, Action<InputAction.CallbackContext> unityEvent)
        {
            Priority = priority;
            UnityEvent = unityEvent;
        }
    }

    [SerializeField, Space] private PlayerInput input;

    [SerializeField] private MultiplayerEventSystem multiplayerEventSystem;
    [SerializeField] private InputSystemUIInputModule inputSystemUIInputModule;

    [SerializeField] private string actionMap;

    /// <summary>
    /// Fixed set of action names that accept listeners. AddListener and RemoveListener throw for
    /// any other name, while OnActionTriggered silently ignores actions not listed here. Each list
    /// is kept sorted by Priority and holds one bucket per priority.
    /// </summary>
    private readonly Dictionary<string, List<PriorityEvent>> _priorityEvents = new()
    {
        { "View", new List<PriorityEvent>() },
        { "Menu", new List<PriorityEvent>() },
        { "Move", new List<PriorityEvent>() },
        { "Look", new List<PriorityEvent>() },
        { "MoveToggle", new List<PriorityEvent>() },
        { "LookToggle", new List<PriorityEvent>() },
        { "Up", new List<PriorityEvent>() },
        { "Down", new List<PriorityEvent>() },
        { "Left", new List<PriorityEvent>() },
        { "Right", new List<PriorityEvent>() },
        { "ButtonUp", new List<PriorityEvent>() },
        { "ButtonRight", new List<PriorityEvent>() },
        { "ButtonDown", new List<PriorityEvent>() },
        { "ButtonLeft", new List<PriorityEvent>() },
        { "LeftShoulder", new List<PriorityEvent>() },
        { "RightShoulder", new List<PriorityEvent>() },
        { "LeftTrigger", new List<PriorityEvent>() },
        { "RightTrigger", new List<PriorityEvent>() },
        { "Scroll", new List<PriorityEvent>() },
        { "SwitchPickaxe", new List<PriorityEvent>() },
        { "SwitchSword", new List<PriorityEvent>() },
        { "SwitchAxe", new List<PriorityEvent>() },
        { "Map", new List<PriorityEvent>() },
        { "Inventory", new List<PriorityEvent>() },
        { "InventoryHold", new List<PriorityEvent>() },
        { "BoosterCards", new List<PriorityEvent>() },
        { "SwitchTool", new List<PriorityEvent>() },
        { "UIView", new List<PriorityEvent>() },
        { "UIMenu", new List<PriorityEvent>() },
        { "UIMove", new List<PriorityEvent>() },
        { "UILook", new List<PriorityEvent>() },
        { "UIMoveToggle", new List<PriorityEvent>() },
        { "UILookToggle", new List<PriorityEvent>() },
        { "UIUp", new List<PriorityEvent>() },
        { "UIDown", new List<PriorityEvent>() },
        { "UILeft", new List<PriorityEvent>() },
        { "UIRight", new List<PriorityEvent>() },
        { "UIButtonRight", new List<PriorityEvent>() },
        { "UIButtonDown", new List<PriorityEvent>() },
        { "UIButtonLeft", new List<PriorityEvent>() },
        { "UIButtonUp", new List<PriorityEvent>() },
        { "UILeftShoulder", new List<PriorityEvent>() },
        { "UIRightShoulder", new List<PriorityEvent>() },
        { "UILeftTrigger", new List<PriorityEvent>() },
        { "UIRightTrigger", new List<PriorityEvent>() },
        { "UIScroll", new List<PriorityEvent>() },
        { "Navigate", new List<PriorityEvent>() },
        { "UIMap", new List<PriorityEvent>() },
        { "UIBoosterCards", new List<PriorityEvent>() },
        { "Submit", new List<PriorityEvent>() },
        { "Cancel", new List<PriorityEvent>() },
    };

    private Player _player;

    public bool Enabled { get; private set; }

    public SelectionController SelectionController { get; private set; }

    /// <summary>
    /// Unsubscribes in case the component is destroyed while still enabled; the check skips this
    /// when the PlayerInput reference is already gone.
    /// </summary>
    private void OnDestroy()
    {
        if (input)
            input.onActionTriggered -= OnActionTriggered;
    }

    public override void Initialize(Pawn pawn)
    {
        base.Initialize(pawn);

        // The explicit cast throws InvalidCastException if the pawn is not a Player.
        _player = (Player)pawn;
        SelectionController = new SelectionController(this, multiplayerEventSystem);
    }

    public override void Setup()
    {
        base.Setup();

        Enable();
    }

    public override void OnDeath()
    {
        Disable();
    }

    public void Enable()
    {
        // The Enabled flag makes Enable and Disable idempotent, so OnActionTriggered is never
        // subscribed twice and never unsubscribed without first being subscribed.
        if (Enabled)
            return;

        Enabled = true;
        input.onActionTriggered += OnActionTriggered;
        // Resets every action so none stays in a started or performed state carried over from
        // earlier input.
        ResetActions();
    }

    public void Disable()
    {
        if (!Enabled)
            return;

        Enabled = false;
        // Clears movement and look before unsubscribing, since no further input callbacks will
        // arrive to stop them.
        _player.PlayerMovement.ResetMove();
        _player.CameraController.ResetLook();
        input.onActionTriggered -= OnActionTriggered;
        ResetActions();
    }

    public void ResetActions()
    {
        // Returns without resetting until the owning pawn exists and reports Initialized.
        if (!Pawn || !Pawn.Initialized)
            return;

        foreach (var action in input.actions)
            action.Reset();
    }

    /// <summary>
    /// Will immediately switch the action map
    /// </summary>
    public void SwitchActionMap(string actionMap)
    {
        // Null or empty names throw instead of being passed to the input system.
        if (string.IsNullOrEmpty(actionMap))
            throw new ArgumentException("Please provide a valid action map");

        switchActionMap(actionMap);

        void switchActionMap(string actionMap)
        {
            // The switch is skipped when there is no PlayerInput, no current map yet, or the
            // requested map is already current, so repeated calls with the same name do nothing.
            if (!input) return;
            if (input.currentActionMap == null) return;
            if (input.currentActionMap.name == actionMap) return;

            this.actionMap = actionMap;
            input.SwitchCurrentActionMap(actionMap);
            SetMouseInputs(actionMap);
        }
    }

    private void SetMouseInputs(string actionMap)
    {
        // Looks up the map by name in the UI module's own actions asset and points its left click
        // and pointer position at that map's "Click" and "Point" actions, so UI pointer input
        // follows the active map.
        var inputActionMap = inputSystemUIInputModule.actionsAsset.FindActionMap(actionMap);

        var clickAction = inputActionMap.FindAction("Click");
        var clickReference = InputActionReference.Create(clickAction);
        inputSystemUIInputModule.leftClick = clickReference;

        var pointAction = inputActionMap.FindAction("Point");
        var pointReference = InputActionReference.Create(pointAction);
        inputSystemUIInputModule.point = pointReference;
    }

    public void AddListener(string action, Action<InputAction.CallbackContext> call, int priority = 0)
    {
        AddListener(action, new PriorityAction(priority, call));
    }

    private void AddListener(string action, PriorityAction priorityAction)
    {
        // Unknown action names throw rather than creating a new list.
        if (!_priorityEvents.TryGetValue(action, out var unityEvents))
            throw new Exception($"Failed to add listener, action not found ({action})");

        // A callback at an existing priority is combined into that bucket's delegate. Callbacks
        // that share a priority therefore all fire together in subscription order, and adding the
        // same callback twice makes it fire twice.
        foreach (var unityEvent in unityEvents)
        {
            if (unityEvent.Priority == priorityAction.Priority)
            {
                unityEvent.UnityEvent += priorityAction.UnityAction;
                return;
            }
        }

        var priorityEvent = new PriorityEvent(priorityAction.Priority, priorityAction.UnityAction);
        if (unityEvents.Contains(priorityEvent))
            return;
        // A new priority gets its own bucket, and the list is re-sorted by Priority so that
        // dispatch can rely on the order.
        unityEvents.Add(priorityEvent);
        unityEvents.SortBy(priorityEvent => priorityEvent.Priority);
    }

    public void RemoveListener(string action, Action<InputAction.CallbackContext> call, int priority = 0)
    {
        RemoveListener(action, new PriorityAction(priority, call));
    }

    private void RemoveListener(string action, PriorityAction priorityAction)
    {
        if (!_priorityEvents.TryGetValue(action, out var unityEvents))
            throw new Exception($"Failed to remove listener, action not found ({action})");

        // The priority must match the one used when adding; otherwise no bucket matches and
        // nothing is removed. A bucket emptied this way stays in the list and is skipped at
        // dispatch.
        foreach (var unityEvent in unityEvents)
        {
            if (unityEvent.Priority == priorityAction.Priority)
            {
                unityEvent.UnityEvent -= priorityAction.UnityAction;
                return;
            }
        }
    }


    private void OnActionTriggered(InputAction.CallbackContext context)
    {
        // Pointer position updates are dropped before any other work, so they neither change the
        // device type nor reach listeners.
        if (context.action.name == "Point")
            return;

        updateCurrentDevice();
        void updateCurrentDevice()
        {
            // The triggering control's device decides the player's device type. Only an actual
            // change raises the UI event and refreshes the controls overlay, and the overlay only
            // when the game UI exists.
            if (_player.User.TryGetTarget(out var inputUser))
            {
                var previousPCDeviceType = inputUser.PCDeviceType;
                inputUser.SetPCDeviceType(context.control.device);

                if (previousPCDeviceType != inputUser.PCDeviceType)
                {
                    EventManager.UI.OnMainPlayerDeviceTypeChanged.Invoke();
                    if (GameUI.I)
                        GameUI.I.ControlsOverlay.Refresh();
                }
            }
        }

        if (!_priorityEvents.TryGetValue(context.action.name, out var unityEvents))
            return;

        // With debug mode on, the debug panel is told of performed, started and canceled phases
        // for listed actions, even when no listener is registered.
        if (DebugManager.I && DebugManager.I.DebugMode)
        {
            switch (context.phase)
            {
                case InputActionPhase.Performed:
                    DebugPanel.I.OnButtonPressed(context.action.name, _player);
                    break;
                case InputActionPhase.Started:
                    DebugPanel.I.OnButtonHold(context.action.name, _player);
                    break;
                case InputActionPhase.Canceled:
                    DebugPanel.I.OnButtonUp(context.action.name);
                    break;
            }
        }

        if (unityEvents.Count == 0)
            return;

        // Walks from the last bucket back, skipping buckets whose delegate is null or empty, and
        // invokes only the first one found before stopping. For example, with buckets at
        // priorities 0 and 10 on "Menu" in that list order, only the priority 10 callbacks run;
        // once all of them are removed, the priority 0 callbacks receive the event again.
        for (var i = unityEvents.Count - 1; i >= 0; i--)
        {
            if (unityEvents[i].UnityEvent == null || unityEvents[i].UnityEvent.GetInvocationList().Length == 0)
                continue;

            unityEvents[i].UnityEvent.Invoke(context);
            return;
        }
    }
}
