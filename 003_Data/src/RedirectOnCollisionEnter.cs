/*
 * Forwards each Unity OnCollisionEnter on this object to the inherited event.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class RedirectOnCollisionEnter : RedirectCollisionEventBase
{
    private void OnCollisionEnter(Collision collision)
    {
        redirectTarget.Invoke(collision);
    }
}
