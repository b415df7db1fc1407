/*
 * Level element that fires onConnected when every GenericTrigger in triggers reports Entered and
 * onDisconnected when any does not, checking again on each trigger's enter and exit. Initialize
 * registers the connector with the MultipleConditionEvent targets of both events and subscribes
 * CheckConnection; OnDestroy unsubscribes. Exceptions thrown by either event are logged with the
 * level and object names instead of propagating.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TriggerConnector : LevelElement, IMultipleConditionEventObject
{
    [Space]
    [SerializeField] private GenericTrigger[] triggers;
    
    [SerializeField] private UnityEvent onConnected;
    [SerializeField] private UnityEvent onDisconnected;

    /// <summary>
    /// Limits onConnected to the first connection; onDisconnected is never limited.
    /// </summary>
    [SerializeField] private bool connectOnlyOnce;
    
    private bool connected;
    /// <summary>
    /// Set on the first connection and never cleared.
    /// </summary>
    private bool hadConnected;

    private void OnDestroy()
    {
        for (int i = 0; i < triggers.Length; i++)
        {
            GenericTrigger trigger = triggers[i];

            trigger.OnEnterEvent.RemoveListener(CheckConnection);
            trigger.OnExitEvent.RemoveListener(CheckConnection);
        }
    }

    public override void Initialize(Level level, System.Action onInitialized = null)
    {
        RegisterMultipleConditionEventObject();
        
        for (int i = 0; i < triggers.Length; i++)
        {
            GenericTrigger trigger = triggers[i];
            
            trigger.OnEnterEvent.AddListener(CheckConnection);
            trigger.OnExitEvent.AddListener(CheckConnection);
        }
        
        base.Initialize(level, onInitialized);
    }

    /// <summary>
    /// Runs on every enter and exit of any trigger, so onDisconnected fires on each change while
    /// some trigger is empty: with two triggers, entering the first while the second is empty
    /// invokes it. An empty triggers array skips the loop and goes straight to onConnected.
    /// </summary>
    public void CheckConnection()
    {
        for (int i = 0; i < triggers.Length; i++)
        {
            if (!triggers[i].Entered)
            {
                try
                {
                    onDisconnected.Invoke();
                }
                catch (System.Exception exception)
                {
                    Debug.LogError($"TriggerConnector's OnDisconnected event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {exception}", gameObject);
                }
                
                return;
            }
        }
        
        if (hadConnected && connectOnlyOnce)
            return;

        hadConnected = true;
        
        try
        {
            onConnected.Invoke();
        }
        catch (System.Exception exception)
        {
            Debug.LogError($"TriggerConnector's OnConnected event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {exception}", gameObject);
        }
    }

    public void RegisterMultipleConditionEventObject()
    {
        // Only persistent listeners set in the Inspector are seen; listeners added at runtime with
        // AddListener are not.
        for (int i = 0; i < onConnected.GetPersistentEventCount(); i++)
        {
            if (onConnected.GetPersistentTarget(i) is MultipleConditionEvent multipleConditionEvent)
                multipleConditionEvent.AddTrackedEvent(new ConditionExecutedCheck(this, false));
        }

        for (int i = 0; i < onDisconnected.GetPersistentEventCount(); i++)
        {
            if (onDisconnected.GetPersistentTarget(i) is MultipleConditionEvent multipleConditionEvent)
                multipleConditionEvent.AddTrackedEvent(new ConditionExecutedCheck(this, false));
        }
    }

    /// <summary>
    /// onConnected targets come first; a target used twice, or by both events, appears more than
    /// once.
    /// </summary>
    public List<MultipleConditionEvent> GetMultipleConditionEvents()
    {
        List<MultipleConditionEvent> conditionEvents = new List<MultipleConditionEvent>();

        for (int i = 0; i < onConnected.GetPersistentEventCount(); i++)
        {
            if (onConnected.GetPersistentTarget(i) is MultipleConditionEvent multipleConditionEvent)
                conditionEvents.Add(multipleConditionEvent);
        }
        
        for (int i = 0; i < onDisconnected.GetPersistentEventCount(); i++)
        {
            if (onDisconnected.GetPersistentTarget(i) is MultipleConditionEvent multipleConditionEvent)
                conditionEvents.Add(multipleConditionEvent);
        }
        
        return conditionEvents;
    }
}
