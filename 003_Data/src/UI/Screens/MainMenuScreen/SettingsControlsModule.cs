/*
 * Fills the settings module contract for controls without any actual settings: Initialize only
 * stores the screen, and applying, loading and resetting do nothing.
 */
using Managers;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UI.Screens.MainMenuScreen
{
    public class SettingsControlsModule : SettingsModule
    {
        #region Properties

        public override void Initialize(SettingsScreen settingsScreen)
        {
            SettingsScreen = settingsScreen;
        }

        public override void ApplySettings()
        {
        
        }

        public override void SetSavedValues()
        {
            
        }

        public override void SetToDefaults()
        {

        }
        
        /// <summary>
        /// Always false, so this module never reports pending changes.
        /// </summary>
        public override bool HasChanges()
        {
            return false;
        }

        #endregion
    }
}
