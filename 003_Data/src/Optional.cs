/*
 * Pairs a value with an enabled flag in a form Unity can serialize, and exposes both as read-only
 * properties.
 */
using System;

using UnityEngine;

[Serializable]
public class Optional<T>
{
    [SerializeField]
    private bool enabled;
    [SerializeField]
    private T value;

    public bool Enabled
    {
        get
        {
            return enabled;
        }
    }

    public T Value
    {
        get
        {
            return value;
        }
    }

    public Optional(T initialValue, bool enabled = true)
    {
        Init(initialValue, enabled);
    }

    private void Init(T initialValue, bool enabled)
    {
        // A null value forces Enabled to false whatever was passed, while non-nullable value types
        // always pass the null test.
        this.enabled = enabled && initialValue != null;
        this.value = initialValue;
    }
}
