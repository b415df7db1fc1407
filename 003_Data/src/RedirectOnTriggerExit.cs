/*
 * Passes the exiting Collider to redirectTarget.Invoke, with only one such component per
 * GameObject.
 */
using Sirenix.OdinInspector;
using UnityEngine;

[DisallowMultipleComponent]
public class RedirectOnTriggerExit : RedirectColliderEventBase
{
    private void OnTriggerExit(Collider other)
    {
        redirectTarget.Invoke(other);
    }
}
