/*
 * Provides a public CanShowShop method whose body is empty, so calling it has no effect.
 */
using UnityEngine;

public class CanShowShopTrigger : MonoBehaviour
{
    public void CanShowShop()
    {
    }
}
