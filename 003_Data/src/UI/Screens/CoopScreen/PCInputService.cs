using InputManagement;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.XInput;

namespace UI.Screens.CoopScreen
{
    /// <summary>
    /// Tells which kind of PC device a device is, for its button prompts.
    /// </summary>
    public static class PCInputService
    {
        /// <summary>
        /// Xbox and PlayStation pads are told apart from other gamepads; anything that is not a
        /// gamepad (keyboard, mouse, other pointers) counts as keyboard.
        /// </summary>
        public static PCDeviceType GetPCDeviceType(InputDevice device)
        {
            switch (device)
            {
                case XInputController _:
                    return PCDeviceType.XBoxGamepad;
                case DualShockGamepad _:
                    return PCDeviceType.PSGamepad;
                case Gamepad _:
                    return PCDeviceType.GenericGamepad;
                default:
                    return PCDeviceType.Keyboard;
            }
        }

        /// <summary>
        /// The control scheme a new user of this device is given.
        /// </summary>
        public static string GetControlScheme(InputDevice device)
        {
            return device is Gamepad ? "Gamepad" : "Keyboard";
        }
    }
}
