/*
 * Passes each collision-stay Collision to redirectTarget.Invoke every physics step the contact
 * lasts, one per GameObject.
 */
using Sirenix.OdinInspector;
using UnityEngine;

[DisallowMultipleComponent]
public class RedirectOnCollisionStay : RedirectCollisionEventBase
{
    private void OnCollisionStay(Collision collision)
    {
        redirectTarget.Invoke(collision);
    }
}
