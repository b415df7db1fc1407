/*
 * Static gate in front of VibrationManager. A vibrate call passes only when Toggle has set Enabled
 * and the cooldown since the last accepted call has run out. Enabled starts false, so nothing
 * vibrates until Toggle(true) is called.
 */
using Elmero.Vibrations;
using UnityEngine;

namespace Elmero
{
    public static class Vibration
    {
        public static bool Enabled { get; private set; }

        /// <summary>
        /// Not gated by Enabled or by the cooldown.
        /// </summary>
        public static void Cancel()
        {
            VibrationManager.AndroidCancelVibrations();
        }

        public static void Toggle(bool enable)
        {
            if (Enabled == enable) return;
            Enabled = enable;
        }

        public static void Vibrate()
        {
            if (!Enabled || Time.unscaledTime < hapticAvailableTime)
            {
                return;
            }

            ResetHapticCooldown();
            VibrationManager.Vibrate();
        }

        public static void Vibrate(long milliseconds)
        {
            if (!Enabled || Time.unscaledTime < hapticAvailableTime)
            {
                return;
            }

            ResetHapticCooldown();
            VibrationManager.Vibrate(milliseconds);
        }

        public static void Vibrate(HapticTypes hapticType, bool defaultToRegulariOSVibrate = false)
        {
            if (!Enabled || Time.unscaledTime < hapticAvailableTime)
            {
                return;
            }

            ResetHapticCooldown();
            VibrationManager.Haptic (hapticType, defaultToRegulariOSVibrate);
        }

        private const float HAPTIC_COOLDOWN = 0.001f;

        private static float hapticAvailableTime = 0f;

        private static void ResetHapticCooldown()
        {
            // Time.unscaledTime stays the same within a frame, so the 1 ms cooldown drops any
            // further vibrate call made in that frame. Time scale does not affect this cooldown.
            hapticAvailableTime = Time.unscaledTime + HAPTIC_COOLDOWN;
        }

        private static void SetupManifest()
        {
        }
    }
}
