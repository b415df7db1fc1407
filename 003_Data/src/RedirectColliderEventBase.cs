/*
 * Abstract base for components that pass a Collider to a serialized UnityEvent, which is set up in
 * the inspector and exposed through Event.
 */
using System;

using UnityEngine;
using UnityEngine.Events;

public abstract class RedirectColliderEventBase : MonoBehaviour
{
    [Space, SerializeField]
    protected UnityEventCollider redirectTarget = new UnityEventCollider();

    public UnityEventCollider Event { get { return redirectTarget; } }

    [Serializable]
    public class UnityEventCollider : UnityEvent<Collider> { }
}
