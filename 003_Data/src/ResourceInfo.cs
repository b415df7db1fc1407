using System;
using UnityEngine;

/// <summary>
/// An amount of one resource type: a cost, a requirement or a reward.
/// </summary>
[Serializable]
public class ResourceInfo
{
    [SerializeField] private ResourceType type;
    [SerializeField] private int amount;

    /// <summary>
    /// Name of a TMP sprite asset shown instead of the resource's own sprite when enabled. May be
    /// null on entries that were never serialized with it, so readers check for null first.
    /// </summary>
    public Optional<string> overrideSprite;

    public ResourceType Type => type;
    public int Amount => amount;

    public ResourceInfo(ResourceType type, int amount)
    {
        this.type = type;
        this.amount = amount;
    }
}
