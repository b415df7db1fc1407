/*
 * Watches a set of resources and fires events as the share of depleted ones rises.
 * CheckAllGathered must be called from outside; it works out the share, fires each GatherEvent
 * whose threshold is reached once, and fires the main event when gatherAmount is reached. An
 * optional delayed event fires after executionDelay.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class ResourcesGatheredEvent : MonoBehaviour
{
    [Range(0,1)]
    [SerializeField] private float          gatherAmount = 1f;
    [SerializeField] private UnityEvent     resourcesGatheredEvent = new UnityEvent();

    [Header("Delayed Event")]
    [SerializeField] private bool           delayedEvent;
    [SerializeField] private float          executionDelay = 0.5f;
    [SerializeField] private UnityEvent     resourcesGatheredEventDelayed = new UnityEvent();

    [SerializeField] private GatherEvent[]  gatherEvents;

    [SerializeField] private Resource[]     resources;

    private bool                            executed;

    public void CheckAllGathered()
    {
        // Once the main event has fired, later calls change nothing, including gather events.
        if (executed) return;

        int gatheredResources = 0;
        float currentGathered;
        for (int i = 0; i < resources.Length; i++)
        {
            // A resource counts as gathered when its current health is zero or less.
            if (resources[i].HealthCurrent <= 0)
            {
                gatheredResources++;
            }
        }
        // InverseLerp gives gathered over total, for example 3 of 4 gives 0.75. With no resources
        // it returns 0, so a gatherAmount of 0 still fires.
        currentGathered = Mathf.InverseLerp(0, resources.Length, gatheredResources);

        if (gatherEvents.Length != 0)
        {
            for (int i = 0; i < gatherEvents.Length; i++)
            {
                if (currentGathered >= gatherEvents[i].GatherPercent)
                {
                    // Each gather event fires once per run; several can fire in one call.
                    if (!gatherEvents[i].Executed)
                    {
                        gatherEvents[i].Executed = true;
                        gatherEvents[i].OnGatherChanged.Invoke();
                    }
                }
            }
        }

        if (currentGathered >= gatherAmount)
        {
            // Set before the active check in ExecuteEvents, so an inactive object at this moment
            // skips the events for good.
            executed = true;
            ExecuteEvents();
        }
    }


    private void ExecuteEvents()
    {
        if (!gameObject.activeInHierarchy || !this.enabled)
            return;
        
        if (delayedEvent)
        {
            // The immediate event fires as well; the delayed one follows after executionDelay.
            StartCoroutine(DelayedExecuteSequence());
            resourcesGatheredEvent?.Invoke();
            return;
        }
        resourcesGatheredEvent?.Invoke();
    }

    private IEnumerator DelayedExecuteSequence()
    {
        // Wait for [delay] seconds
        if (executionDelay > 0)
        {
            yield return new WaitForSeconds(executionDelay);
        }
        resourcesGatheredEventDelayed?.Invoke();
    }
}

[System.Serializable]
public class GatherEvent
{
    public float                GatherPercent { get { return gatherPercent; } }
    public UnityEvent           OnGatherChanged { get { return onGatherChanged; } }
    public bool                 Executed { get; set; }

    [Range(0,1)]
    [SerializeField] private float          gatherPercent = 1f;
    [SerializeField] private UnityEvent     onGatherChanged;
}
