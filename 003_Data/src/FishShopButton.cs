/*
 * Selectable UI element for the fish shop whose Buy action does nothing unless overridden.
 */
using UnityEngine;
using UnityEngine.UI;

public class FishShopButton : Selectable
{
    public virtual void Buy() { }
}
