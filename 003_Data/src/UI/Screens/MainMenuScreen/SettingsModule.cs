/*
 * Base for settings panels: subclasses bind their controls to the shared settings save and route
 * detected changes through OnFieldChanged.
 */
using Managers;
using UnityEngine;

namespace UI.Screens.MainMenuScreen
{
    public abstract class SettingsModule : MonoBehaviour
    {
        protected SettingsScreen SettingsScreen;

        public abstract void Initialize(SettingsScreen settingsScreen);
        public abstract void ApplySettings();
        public abstract void SetSavedValues();
        public abstract void SetToDefaults();
        public abstract bool HasChanges();

        protected static SettingsSave Save => SaveManager.I.Settings;

        /// <summary>
        /// On a real change, applies and saves this module's settings, raises the global
        /// settings-changed event, then updates the overlay from HasChanges; unchanged input does
        /// nothing.
        /// </summary>
        protected void OnFieldChanged(bool changed)
        {
            if (!changed)
            {
                return;
            }

            ApplySettings();
            Save.Save();

            EventManager.Events.OnSettingsChanged.Invoke();
            SettingsScreen.UpdateControlsOverlayText(HasChanges());
        }
    }
}
