/*
 * Invokes one UnityEvent on Awake, on each OnEnable, or whenever RemoteInvoke is called, as two
 * flags choose. With both flags set, the first activation invokes it twice.
 */
using UnityEngine;
using UnityEngine.Events;

public class SimpleRemoteEvent : MonoBehaviour
{
    [Tooltip("Invokes once, when created")]
    [SerializeField] private bool eventOnAwake;

    [Tooltip("Invokes every time the parent object is enabled")]
    [SerializeField] private bool eventOnEnable;
    [SerializeField] private UnityEvent remoteEvent;

    private void Awake()
    {
        if (eventOnAwake)
        {
            remoteEvent.Invoke();
        }
    }

    private void OnEnable()
    {
        if (eventOnEnable)
        {
            remoteEvent.Invoke();
        }
    }

    public void RemoteInvoke()
    {
        remoteEvent.Invoke();
    }
}
