using System;
using System.Collections.Generic;
using UI.Elements;
using UI.PerPlayerUI;
using UnityEngine;
using UnityEngine.InputSystem;

namespace UI.Screens.MainMenuScreen
{
    /// <summary>
    /// Settings menu opened from the main menu or the pause screen. It shows one settings page
    /// (SettingsModule) per tab; the triggers switch tabs, back returns to the screen it was opened
    /// from, and holding the reset button puts the open page back to its defaults. Pages apply and
    /// save every change themselves.
    /// </summary>
    public class SettingsScreen : GameScreen
    {
        [Header("Settings Screen")]
        [SerializeField] private SettingsTab[] tabs = Array.Empty<SettingsTab>();
        [SerializeField] private RedeemPopUp redeemPopUp;

        private ControlsOverlay _controlsOverlay;
        private int _currentTabIndex;
        private GameScreenType _returnScreenType = GameScreenType.MainMenu;
        private bool _redeemOpened;
        private bool _listenersAdded;

        public SettingsTabType CurrentTab => CurrentSettingsTab != null ? CurrentSettingsTab.Type : SettingsTabType.Controls;

        private SettingsTab CurrentSettingsTab => tabs.Length > 0 ? tabs[_currentTabIndex] : null;
        private SettingsModule CurrentModule => CurrentSettingsTab?.Module;

        #region GameScreen
        /// <summary>
        /// Every page loads its saved values once here, while the screen is still hidden.
        /// </summary>
        public override void Initialize(GameUI gameUI)
        {
            base.Initialize(gameUI);

            _controlsOverlay = gameUI.ControlsOverlay;

            foreach (SettingsTab tab in tabs)
            {
                if (tab.Module)
                    tab.Module.Initialize(this);
            }

            ShowTab(0);
        }

        /// <summary>
        /// Remembers the screen it was opened from, so Back can return there.
        /// </summary>
        public override void Open(bool animate = true)
        {
            if (Opened) return;

            GameScreen previousScreen = _gameUI.PreviousScreen;
            _returnScreenType = previousScreen && previousScreen != this && previousScreen.Type != GameScreenType.Null
                ? previousScreen.Type
                : GameScreenType.MainMenu;

            base.Open(animate);

            _redeemOpened = false;
            if (redeemPopUp)
            {
                redeemPopUp.Initialize(MainPlayer, this);
                redeemPopUp.gameObject.SetActive(false);
            }

            ShowTab(_currentTabIndex);
            AddListeners();
            SelectDefault();
            UpdateControlsOverlayText(HasChanges(), animate);
        }

        public override void Close(bool animate = true)
        {
            if (!Opened) return;

            RemoveListeners();
            _controlsOverlay.Hide();
            MainPlayer.Controls.SelectionController.Deselect();

            // Changes are written when the menu is left rather than waiting for the save delay.
            SaveManager.I.CheckSettingsSave(null);

            base.Close(animate);
        }
        #endregion

        #region Tabs
        /// <summary>
        /// For tab buttons; the index wraps around both ends.
        /// </summary>
        public void SelectTab(int index)
        {
            if (tabs.Length == 0) return;

            ShowTab(index);

            if (!Opened) return;

            GameUI.I.ClickFeedback(SoundManager.ButtonType.Select);
            SelectDefault();
            UpdateControlsOverlayText(HasChanges(), false);
        }

        public void SelectTab(SettingsTabType type)
        {
            for (int i = 0; i < tabs.Length; i++)
            {
                if (tabs[i].Type == type)
                {
                    SelectTab(i);
                    return;
                }
            }
        }

        public void NextTab() => SelectTab(_currentTabIndex + 1);
        public void PreviousTab() => SelectTab(_currentTabIndex - 1);

        private void ShowTab(int index)
        {
            if (tabs.Length == 0) return;

            _currentTabIndex = (index % tabs.Length + tabs.Length) % tabs.Length;

            for (int i = 0; i < tabs.Length; i++)
            {
                if (tabs[i].Module)
                    tabs[i].Module.gameObject.SetActive(i == _currentTabIndex);
            }
        }

        private void SelectDefault()
        {
            SettingsTab tab = CurrentSettingsTab;
            if (tab == null || MainPlayer == null) return;

            UnityEngine.UI.Selectable selectable = tab.DefaultSelectable;
            if (!selectable && tab.Module)
                selectable = tab.Module.GetComponentInChildren<UnityEngine.UI.Selectable>();

            if (selectable)
                MainPlayer.Controls.SelectionController.SetDefaultSelectable(selectable);
        }
        #endregion

        #region Modules
        /// <summary>
        /// Loads the saved values into every page again, after a setting was changed outside this
        /// screen.
        /// </summary>
        public void UpdateModules()
        {
            foreach (SettingsTab tab in tabs)
            {
                if (tab.Module)
                    tab.Module.SetSavedValues();
            }

            UpdateControlsOverlayText(HasChanges(), false);
        }

        /// <summary>
        /// Puts the open page back to its defaults and saves them.
        /// </summary>
        public void ResetCurrentTab()
        {
            SettingsModule module = CurrentModule;
            if (!module) return;

            module.SetToDefaults();
            module.ApplySettings();
            SaveManager.I.Settings.Save();

            EventManager.Events.OnSettingsChanged.Invoke();
            UpdateControlsOverlayText(module.HasChanges(), false);
        }

        private bool HasChanges()
        {
            SettingsModule module = CurrentModule;
            return module && module.HasChanges();
        }
        #endregion

        #region Controls Overlay
        /// <summary>
        /// Rebuilds the control hints; the reset hint is shown only while the open page differs
        /// from its defaults. Ignored while the screen is closed or the redeem popup is open.
        /// </summary>
        public void UpdateControlsOverlayText(bool hasChanges, bool animate = true)
        {
            if (!Opened || _redeemOpened || _controlsOverlay == null) return;

            var buttonDatas = new List<ControlsOverlayButtonData>
            {
                new ControlsOverlayButtonData()
                    .AddInputAction("UILeftTrigger")
                    .AddInputAction("UIRightTrigger")
                    .SetInputActionSeparator(" ")
                    .SetTitle("tabs")
                    .SetClickCallback(NextTab)
                    .AlignLeft()
                    .Validate(),
                new ControlsOverlayButtonData()
                    .AddInputAction("UIButtonDown")
                    .SetTitle("back")
                    .SetClickCallback(Back)
                    .Validate(),
                new ControlsOverlayButtonData()
                    .AddInputAction("UIButtonRight")
                    .SetTitle("select")
                    .Validate()
            };

            if (redeemPopUp)
            {
                buttonDatas.Add(new ControlsOverlayButtonData()
                    .AddInputAction("UIButtonLeft")
                    .SetTitle("redeem")
                    .SetClickCallback(OpenRedeem)
                    .AlignLeft()
                    .Validate());
            }

            if (hasChanges)
            {
                buttonDatas.Add(new ControlsOverlayButtonData()
                    .AddInputAction("UIButtonUp")
                    .NeedToHold(new Vector2(64, 64))
                    .SetTitle("(hold) reset")
                    .SetClickCallback(ResetCurrentTab)
                    .AlignLeft()
                    .Validate());
            }

            _controlsOverlay.Show(buttonDatas, false, animate);
        }
        #endregion

        #region Redeem
        public void OpenRedeem()
        {
            if (!Opened || _redeemOpened || !redeemPopUp) return;

            _redeemOpened = true;
            RemoveListeners();
            _controlsOverlay.Hide();
            MainPlayer.Controls.SelectionController.Deselect();

            redeemPopUp.Open();
        }

        /// <summary>
        /// Called by the redeem popup when it closes; gives the controls back to this screen.
        /// </summary>
        public void ClosedRedeem()
        {
            if (!_redeemOpened) return;

            _redeemOpened = false;
            if (!Opened) return;

            AddListeners();
            SelectDefault();
            UpdateControlsOverlayText(HasChanges());
        }
        #endregion

        #region Navigation
        /// <summary>
        /// Returns to the main menu or the pause screen, whichever opened the settings.
        /// </summary>
        public void Back()
        {
            if (!Opened) return;

            GameUI.I.ClickFeedback(SoundManager.ButtonType.Back);

            GameScreenType returnScreenType = _returnScreenType;
            Close();
            _gameUI.OpenScreen(returnScreenType);

            if (returnScreenType == GameScreenType.MainMenu && _gameUI.MainMenuScreen)
                _gameUI.MainMenuScreen.ShowButtons();
        }

        private void AddListeners()
        {
            if (_listenersAdded) return;
            _listenersAdded = true;

            MainPlayer.Controls.AddListener("UIButtonDown", OnBackButton);
            MainPlayer.Controls.AddListener("UILeftTrigger", OnPreviousTabButton);
            MainPlayer.Controls.AddListener("UIRightTrigger", OnNextTabButton);
            MainPlayer.Controls.AddListener("UIButtonLeft", OnRedeemButton);
        }

        private void RemoveListeners()
        {
            if (!_listenersAdded) return;
            _listenersAdded = false;

            MainPlayer.Controls.RemoveListener("UIButtonDown", OnBackButton);
            MainPlayer.Controls.RemoveListener("UILeftTrigger", OnPreviousTabButton);
            MainPlayer.Controls.RemoveListener("UIRightTrigger", OnNextTabButton);
            MainPlayer.Controls.RemoveListener("UIButtonLeft", OnRedeemButton);
        }

        private void OnBackButton(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Performed) return;
            if (DebugPanel.isPanelOpened) return;

            Back();
        }

        private void OnPreviousTabButton(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Started) return;
            PreviousTab();
        }

        private void OnNextTabButton(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Started) return;
            NextTab();
        }

        private void OnRedeemButton(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Started) return;
            OpenRedeem();
        }
        #endregion

        /// <summary>
        /// One tab: its page and the element selected first when the tab opens (the page's first
        /// selectable when left empty).
        /// </summary>
        [Serializable]
        public class SettingsTab
        {
            [SerializeField] private SettingsTabType type;
            [SerializeField] private SettingsModule module;
            [SerializeField] private UnityEngine.UI.Selectable defaultSelectable;

            public SettingsTabType Type => type;
            public SettingsModule Module => module;
            public UnityEngine.UI.Selectable DefaultSelectable => defaultSelectable;
        }
    }
}
