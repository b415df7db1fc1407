/*
 * Switches one image between a selected sprite and a default sprite. When activeStateSwitch is
 * enabled and the caller passes active as true, the active variant of that sprite is used instead.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class FishShopButtonState
{
    [SerializeField] private Image image;
    [SerializeField] private Sprite selectedSprite;
    [SerializeField] private Sprite defaultSprite;
    [SerializeField] private bool activeStateSwitch;
    [SerializeField] private Sprite activeSelected;
    [SerializeField] private Sprite defaultActive;

    public void SetSelected(bool active)
    {
        if (activeStateSwitch && active)
            image.sprite = activeSelected;
        else image.sprite = selectedSprite;
    }

    public void SetDefault(bool active)
    {
        if (activeStateSwitch && active)
            image.sprite = defaultActive;
        else image.sprite = defaultSprite;
    }
}
