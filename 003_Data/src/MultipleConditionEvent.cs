/*
 * Fires an event once every tracked condition has reported done. Other components register a
 * ConditionExecutedCheck through AddTrackedEvent, then report with EventExecuted or withdraw with
 * UnExecuteEvent. Firing also needs the number of checks to equal connectedEventCount and the
 * component to be active. An optional delay adds a second event that fires later. The latch holds
 * until ResetEvents.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class MultipleConditionEvent : MonoBehaviour
{

    [Space]
    [SerializeField] private int                connectedEventCount; // Event count is checked for possible failure (fewer than expected events were connected)
    [SerializeField] private UnityEvent         allConditionsExecutedEvent = new UnityEvent();
    [Header("Delayed Event")]
    public Optional<float>                      executionDelay = new Optional<float>(0.5f);
    [SerializeField] private UnityEvent         allConditionsExecutedEventDelayed = new UnityEvent();


    /// <summary>
    /// Latch set on firing; only ResetEvents clears it, so nothing fires twice before that.
    /// </summary>
    private bool                                    _executed;
    private List<ConditionExecutedCheck>            _trackedEvents = new List<ConditionExecutedCheck>();

    /// <summary>
    /// This does not run the check, so a check added already executed only counts at the next
    /// EventExecuted or OnEnable. Adding the same object twice makes two checks that each need a
    /// report.
    /// </summary>
    public void AddTrackedEvent(ConditionExecutedCheck check)
    {
        _trackedEvents.Add(check);
    }

    public void EventExecuted(MonoBehaviour monoBeh)
    {
        // Matching checks already marked are skipped, so an object added twice needs two calls; an
        // unregistered object changes nothing.
        foreach (var check in _trackedEvents)
        {
            if (check.referenceObject == monoBeh)
            {
                if (!check.executed)
                {
                    check.executed = true;
                    CheckAllEventsExecuted();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Only the first matching check is cleared, even if it was already false. The latch stays set,
    /// so after firing this cannot cause a second firing.
    /// </summary>
    public void UnExecuteEvent(MonoBehaviour monoBeh)
    {
        foreach (var check in _trackedEvents)
        {
            if (check.referenceObject == monoBeh)
            {
                check.executed = false;
                break;
            }
        }
    }

    public void ResetEvents()
    {
        foreach (var check in _trackedEvents)
        {
            check.executed = false;
        }
        _executed = false;
    }

    /// <summary>
    /// Reruns the check, so conditions completed while disabled fire on enabling.
    /// </summary>
    private void OnEnable()
    {
        CheckAllEventsExecuted();
    }

    private void CheckAllEventsExecuted()
    {
        // The check stays marked, so firing waits until the component is enabled again.
        if (!gameObject.activeInHierarchy || !enabled)
            return;

        // All is true on an empty list, so with connectedEventCount 0 and no checks it fires on
        // enabling. With connectedEventCount 3 and two checks it never fires.
        if (_trackedEvents.All(x => x.executed) && !_executed && _trackedEvents.Count == connectedEventCount)
        {
            _executed = true;
            // The immediate event fires in both branches; the delay only adds the second event.
            if (executionDelay.Enabled)
            {
                StartCoroutine(DelayedExecuteSequence(executionDelay.Value));
                allConditionsExecutedEvent?.Invoke();
                return;
            }
            allConditionsExecutedEvent?.Invoke();
        }
    }

    // Delayed
    private IEnumerator DelayedExecuteSequence(float delay)
    {
        // Wait for [delay] seconds
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        allConditionsExecutedEventDelayed?.Invoke();
    }
}

// This class is used to track all objects that are connected to the event trigger component
public class ConditionExecutedCheck
{
    public MonoBehaviour    referenceObject;
    public bool             executed;

    /// <summary>
    /// A check can start executed, counting as done without a report.
    /// </summary>
    public ConditionExecutedCheck(MonoBehaviour referenceObject, bool executed = false)
    {
        this.referenceObject = referenceObject;
        this.executed = executed;
    }
}
