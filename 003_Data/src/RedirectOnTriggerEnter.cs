/*
 * Passes the entering Collider to redirectTarget.Invoke, with only one such component per
 * GameObject.
 */
using Sirenix.OdinInspector;
using UnityEngine;

[DisallowMultipleComponent]
public class RedirectOnTriggerEnter : RedirectColliderEventBase
{
    private void OnTriggerEnter(Collider other)
    {
        redirectTarget.Invoke(other);
    }
}
