/*
 * Serializable containers for resource amounts edited in the inspector. ResourceCollection pairs a
 * resource list with two UnityEvents. Requirement and RequirementTier describe a resource cost
 * plus a Tickets count, and the tier also carries an item count. DynamicAmount tracks a current
 * count and a saved count that grow independently but shrink together.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class ResourceCollection
{
    public ResourceInfo[] resources;
    #region Event Handlers
    /// <summary>
    /// These are two distinct serialized events, and nothing in this code invokes either one.
    /// </summary>
    [SerializeField] private UnityEvent onComplete;
    [SerializeField] private UnityEvent onCompleted;
    public UnityEvent OnComplete { get => onComplete; set => onComplete = value; }
    public UnityEvent OnCompleted { get => onCompleted; set => onCompleted = value; }

    #endregion
}

[Serializable]
public class ResourceCollections
{
    public ResourceCollection[] resourceCollections;
}

[Serializable]
public class Requirement
{
    [SerializeField] private int tickets;
    [SerializeField] private ResourceInfo[] resources;
    public int Tickets => tickets;
    public ResourceInfo[] Resources => resources;

    public Requirement(int tickets, ResourceInfo[] resources)
    {
        this.tickets = tickets;
        this.resources = resources;
    }
}

[Serializable]
public class RequirementTier
{
    [SerializeField] private int items;
    [SerializeField] private int requiredTickets;

    [SerializeField] private ResourceInfo[] requirements;
    
    public int Items => items;
    public int RequiredTickets => requiredTickets;
    public ResourceInfo[] Requirements => requirements;
    
    /// <summary>
    /// This overload leaves items at its default of zero.
    /// </summary>
    public RequirementTier(int requiredTickets, ResourceInfo[] requirements)
    {
        this.requiredTickets = requiredTickets;
        this.requirements = requirements;
    }

    public RequirementTier(int items, int requiredTickets, ResourceInfo[] requirements)
    {
        this.items = items;
        this.requiredTickets = requiredTickets;
        this.requirements = requirements;
    }
}

[Serializable]
public class DynamicAmount
{
    [SerializeField] private int current;
    [SerializeField] private int saved;

    public int Current => current;
    public int Saved => saved;
    /// <summary>
    /// Both counts must be zero, so a current of 3 with a saved of 0 is not empty.
    /// </summary>
    public bool Empty => current == 0 && saved == 0;
    
    public DynamicAmount(int amount)
    {
        // Both counts start at the same amount.
        current = saved = amount;
    }
    
    public DynamicAmount(int current, int saved)
    {
        this.current = current;
        this.saved = saved;
    }

    /// <summary>
    /// Nothing clamps here, so only Remove keeps the counts at zero or above.
    /// </summary>
    public void Add(int amount)
    {
        current += amount;
    }

    public void Save(int amount)
    {
        saved += amount;
    }

    /// <summary>
    /// Subtracts the same amount from both counts and floors each at zero: with current 5 and saved
    /// 2, Remove(3) leaves current 2 and saved 0.
    /// </summary>
    public void Remove(int amount)
    {
        current = Mathf.Max(0, current - amount);
        saved = Mathf.Max(0, saved - amount);
    }
}
