/*
 * Passes each collision-exit Collision to redirectTarget.Invoke, with only one such component
 * allowed per GameObject.
 */
using Sirenix.OdinInspector;
using UnityEngine;

[DisallowMultipleComponent]
public class RedirectOnCollisionExit : RedirectCollisionEventBase
{
    private void OnCollisionExit(Collision collision)
    {
        redirectTarget.Invoke(collision);
    }
}
