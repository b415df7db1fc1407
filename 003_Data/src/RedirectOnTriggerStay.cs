/*
 * Passes the overlapping Collider to redirectTarget.Invoke each physics step, one component per
 * GameObject.
 */
using Sirenix.OdinInspector;
using UnityEngine;

[DisallowMultipleComponent]
public class RedirectOnTriggerStay : RedirectColliderEventBase
{
    private void OnTriggerStay(Collider other)
    {
        redirectTarget.Invoke(other);
    }
}
