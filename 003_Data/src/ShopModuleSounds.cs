/*
 * Inspector container of shop sounds: booster screen and cards, level down, the portal screen, UI
 * particle counters and the radial menu.
 */
using System;
using UnityEngine;

[Serializable]
public class ShopModuleSounds
{
    public SoundData boosterScreen;
    public SoundData boosterCardPop;
    public SoundData boosterCardRemove;
    public SoundData levelDown;
    public SoundData portalScreenSelection;
    public SoundData portalScreenOpen;

    [Header("UI particle")] public SoundData spriteCounter;
    public SoundData spriteLandCounter;

    [Header("RadialMenu")]
    public SoundData radialMenu;
}
