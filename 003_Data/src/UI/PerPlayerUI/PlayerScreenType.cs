/*
 * Eleven per-player screen kinds, serializable and numbered by position; Unity stores enum fields
 * as integers, so reordering members changes what serialized values mean.
 */
using System;
using UnityEngine;

namespace UI.PerPlayerUI
{
    [Serializable]
    public enum PlayerScreenType
    {
        InventoryScreen,
        RefineryResourceScreen, 
        RefineryTraderScreen,
        RefineryToolScreen, 
        RefineryArmorScreen, 
        RefineryMountableScreen,
        BoosterCardScreen,
        SelectBoosterScreen,
        FishingMiniGame,
        LevelMapScreen,
        FishShopScreen
    }
}
