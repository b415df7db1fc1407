// Stand-in for the device's vibration motor behind Elmero.Vibrations (built into 003's project, whose Elmero.HapticTypes it takes).
using System.Collections.Generic;

namespace Elmero.Vibrations
{
    /// <summary>
    /// Stand-in for the device's vibration motor. It vibrates nothing: it keeps every request it is
    /// given, in order, and forgets them when vibrations are cancelled.
    /// </summary>
    public static class VibrationManager
    {
        /// <summary>
        /// One request: a plain vibration with its length in milliseconds, or a haptic pattern.
        /// </summary>
        public readonly struct Request
        {
            public long Milliseconds { get; }
            public HapticTypes Haptic { get; }
            public bool IsHaptic { get; }
            public bool DefaultToRegulariOSVibrate { get; }

            public Request(long milliseconds)
            {
                Milliseconds = milliseconds;
                Haptic = HapticTypes.None;
                IsHaptic = false;
                DefaultToRegulariOSVibrate = false;
            }

            public Request(HapticTypes haptic, bool defaultToRegulariOSVibrate)
            {
                Milliseconds = 0;
                Haptic = haptic;
                IsHaptic = true;
                DefaultToRegulariOSVibrate = defaultToRegulariOSVibrate;
            }
        }

        /// <summary>
        /// Length of a vibration asked for without a length.
        /// </summary>
        public const long DefaultMilliseconds = 400;

        private static readonly List<Request> requests = new List<Request>();

        public static IReadOnlyList<Request> Requests => requests;
        public static int CancelCount { get; private set; }

        public static void Vibrate()
        {
            requests.Add(new Request(DefaultMilliseconds));
        }

        public static void Vibrate(long milliseconds)
        {
            requests.Add(new Request(milliseconds));
        }

        public static void Haptic(HapticTypes type, bool defaultToRegulariOSVibrate = false)
        {
            requests.Add(new Request(type, defaultToRegulariOSVibrate));
        }

        public static void AndroidCancelVibrations()
        {
            CancelCount++;
            requests.Clear();
        }
    }
}
