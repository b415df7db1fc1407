/*
 * Per-player registry that loads each screen type on demand and reopens cached instances after
 * that. Open refuses while any screen is open or a load is pending. An uncached type is loaded by
 * its enum name, instantiated under the screen holder, initialized, hooked to the close
 * notification, cached, exposed through its typed property and then opened. OnScreenOpen and
 * OnScreenClosed are invoked without a null check, so both need subscribers before any screen
 * opens or closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI.PerPlayerUI.BoosterCardScreen;
using UI.PerPlayerUI.FishingMinigame;
using UnityEngine;

namespace UI.PerPlayerUI
{
    public class ScreenModule
    {
        /// <summary>
        /// These typed properties stay null until a screen of that type has been loaded once
        /// through Open.
        /// </summary>
        public RefineryResourceScreen RefineryResourceScreen { get; private set; }
        public RefineryTraderScreen RefineryTraderScreen { get; private set; }
        public RefineryToolScreen RefineryToolScreen { get; private set; }
        public RefineryArmorScreen RefineryArmorScreen { get; private set; }
        public RefineryMountableScreen RefineryMountableScreen { get; private set; }
        public InventoryScreen InventoryScreen { get; private set; }
        public BoosterCardScreen.BoosterCardScreen BoosterCardScreen { get; private set; }
        public SelectBoosterScreen SelectBoosterScreen { get; private set; }
        public FishingScreen FishingScreen { get; private set; }
        public FishShopScreen FishShopScreen { get; private set; }
        public LevelMapScreen LevelMapScreen { get; private set; }
        /// <summary>
        /// True from the start of an asset load until the new screen's onOpen has run.
        /// </summary>
        public bool ScreenLoading => _screenLoading;
        
        private readonly Dictionary<PlayerScreenType, PlayerScreen> _screens = new Dictionary<PlayerScreenType, PlayerScreen>();
        
        private readonly Player _player;
        private readonly Transform _screenHolder;

        public Action<Player> OnScreenClosed;
        public Action<Player> OnScreenOpen; 

        private bool _screenLoading;
        
        public ScreenModule(Player player, Transform screenHolder)
        {
            _player = player;
            _screenHolder = screenHolder;
        }
        
        public void CloseAllOpened()
        {
            // Closes only open screens, using their default animated close.
            foreach (PlayerScreen playerScreen in _screens.Values.Where(playerScreen => playerScreen.Opened))
            {
                playerScreen.Close();
            }
        }

        public void ForceCloseAllScreens()
        {
            // Calls Close(false) on every cached screen, open or not, and leaves it to each
            // screen's own guard to ignore a close when it is not open.
            foreach (PlayerScreen screen in _screens.Values)
            {
                screen.Close(false);
            }
        }

        public void Open(PlayerScreenType playerScreenType, bool animate = true, Action onOpen = null, Action onPreOpen = null)
        {
            // Only one screen per player at a time; calls made while another screen is open or
            // loading are dropped.
            if (IsAnyScreenOpened() || _screenLoading)
            {
                return;
            }

            _player.PlayerCanvas.ToggleLevelUpText(false);
            
            if (_screens.TryGetValue(playerScreenType, out PlayerScreen playerScreen))
            {
                Open(playerScreen, animate, onOpen, onPreOpen);
            }
            else
            {
                // The asset address is the enum member's name.
                string screenAddress = playerScreenType.ToString();

                _screenLoading = true;
                
                AssetManager.LoadAsset<PlayerScreen>(screenAddress, screen =>
                {
                    PlayerScreen newPlayerScreen = UnityEngine.Object.Instantiate(screen, _screenHolder);
                    newPlayerScreen.Initialize(_player);
                    newPlayerScreen.OnClosed.AddListener(ScreenClosed);

                    // Appended to the caller's callback, so the loading flag clears only after the
                    // new screen's Open has returned.
                    onOpen += () => _screenLoading = false;
                    
                    // Added before opening; the loading flag blocks a second load for the same
                    // type, so Add does not meet a duplicate key.
                    _screens.Add(playerScreenType, newPlayerScreen);
                    SetScreen(newPlayerScreen);
                    Open(newPlayerScreen, animate, onOpen, onPreOpen);
                }, false, false);
            }
        }

        public bool IsAnyScreenOpened()
        {
            return _screens.Values.Any(screen => screen.Opened);
        }

        /// <summary>
        /// Order: onPreOpen, the screen's Open, onOpen, then the OnScreenOpen broadcast.
        /// </summary>
        private void Open(PlayerScreen playerScreen, bool animate = true, Action onOpen = null, Action onPreOpen = null)
        {
            onPreOpen?.Invoke();
            playerScreen.Open(animate);
            onOpen?.Invoke();
            OnScreenOpen.Invoke(_player);
        }

        private void SetScreen(PlayerScreen screen)
        {
            // Matches on runtime type; a screen type not listed here is still cached in `_screens`
            // but gets no typed property.
            switch (screen)
            {
                case RefineryResourceScreen refineryResourceScreen:
                    RefineryResourceScreen = refineryResourceScreen;
                    break;
                case RefineryTraderScreen refineryTraderScreen:
                    RefineryTraderScreen = refineryTraderScreen;
                    break;
                case RefineryToolScreen refineryToolScreen:
                    RefineryToolScreen = refineryToolScreen;
                    break;
                case RefineryArmorScreen refineryArmorScreen:
                    RefineryArmorScreen = refineryArmorScreen;
                    break;
                case RefineryMountableScreen refineryMountableScreen:
                    RefineryMountableScreen = refineryMountableScreen;
                    break;
                case InventoryScreen inventoryScreen:
                    InventoryScreen = inventoryScreen;
                    break;
                case BoosterCardScreen.BoosterCardScreen boosterScreen:
                    BoosterCardScreen = boosterScreen;
                    break;
                case SelectBoosterScreen selectBoosterScreen:
                    SelectBoosterScreen = selectBoosterScreen;
                    break;
                case FishingScreen fishingScreen:
                    FishingScreen = fishingScreen;
                    break;
                case LevelMapScreen levelMapScreen:
                    LevelMapScreen = levelMapScreen;
                    break;
                case FishShopScreen fishShopScreen:
                    FishShopScreen = fishShopScreen;
                    break;
            }
        }

        private void ScreenClosed()
        {
            // Invoked without a null check, so OnScreenClosed must have a subscriber whenever a
            // cached screen closes.
            OnScreenClosed(_player);
        }
    }
}
