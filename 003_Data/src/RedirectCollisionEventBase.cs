/*
 * Abstract base that holds a serialized UnityEvent taking a Collision, and the concrete
 * [Serializable] subclass lets Unity store and show that event.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

public abstract class RedirectCollisionEventBase : MonoBehaviour
{
    [Space, SerializeField]
    protected UnityEventCollision redirectTarget = new UnityEventCollision();

    public UnityEventCollision Event { get { return redirectTarget; } }

    [Serializable]
    public class UnityEventCollision : UnityEvent<Collision> { }
}
