// Stand-in for UnityEngine.InputSystem devices and controls (InputSystem, InputDevice, Gamepad, Keyboard, Mouse, ...): a desktop's keyboard and mouse from the start, devices the host plugs in and out; controls hold the values they are given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange { Added, Removed, Disconnected, Reconnected }

    public abstract class InputControl
    {
        internal string controlName;
        internal InputDevice owner;

        public string name => controlName;
        public string displayName => controlName;
        public InputDevice device => owner;

        /// <summary>Takes the value an action was raised with, when it is of the control's type.</summary>
        internal virtual void Take(object value) { }

        public override string ToString() => owner == null || owner == this ? $"/{controlName}" : $"/{owner.name}/{controlName}";
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        TValue current;

        public TValue ReadValue() => current;

        internal void Set(TValue value) => current = value;
        internal override void Take(object value)
        {
            if (value is TValue typed) current = typed;
        }
    }

    /// <summary>deviceId and a unique name come with InputSystem.AddDevice; added is false once removed.</summary>
    public class InputDevice : InputControl
    {
        internal int id;
        internal bool isAdded;

        public InputDevice()
        {
            owner = this;
            controlName = GetType().Name;
        }

        public int deviceId => id;
        public bool added => isAdded;

        /// <summary>Makes this the current device of its kind (Keyboard.current, ...): done when it is added and when it is used.</summary>
        public virtual void MakeCurrent() { }

        internal virtual void OnRemoved() { }
    }

    public class Gamepad : InputDevice
    {
        // The stand-in's record of the rumble asked for; no motor turns.
        public float lowFrequencyMotorSpeed { get; private set; }
        public float highFrequencyMotorSpeed { get; private set; }

        public virtual void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            lowFrequencyMotorSpeed = Mathf.Clamp01(lowFrequency);
            highFrequencyMotorSpeed = Mathf.Clamp01(highFrequency);
        }

        public virtual void ResetHaptics() => SetMotorSpeeds(0f, 0f);
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; private set; }

        public override void MakeCurrent() => current = this;
        internal override void OnRemoved()
        {
            if (current == this) current = null;
        }
    }

    public class Pointer : InputDevice
    {
        public Pointer() => position = new Vector2Control { controlName = "position", owner = this };

        public Vector2Control position { get; }
    }

    public class Mouse : Pointer
    {
        public static Mouse current { get; private set; }

        /// <summary>Moves the cursor: position reads the new value.</summary>
        public void WarpCursorPosition(Vector2 position) => this.position.Set(position);

        public override void MakeCurrent() => current = this;
        internal override void OnRemoved()
        {
            if (current == this) current = null;
        }
    }

    /// <summary>The devices plugged in: a keyboard and a mouse from the start, as on a PC. The host adds and removes them; onDeviceChange tells listeners.</summary>
    public static class InputSystem
    {
        static readonly List<InputDevice> added = new List<InputDevice>();
        static int lastDeviceId;

        [ModuleInitializer]
        internal static void Start() => Reset();

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        public static ReadOnlyArray<InputDevice> devices => added.ToArray();

        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice
        {
            var device = Activator.CreateInstance<TDevice>();
            if (!string.IsNullOrEmpty(name)) device.controlName = name;
            AddDevice(device);
            return device;
        }

        /// <summary>Adds a new device or plugs a removed one back in (it keeps its deviceId).</summary>
        public static void AddDevice(InputDevice device)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            if (device.added) throw new InvalidOperationException($"Device '{device}' has already been added");
            if (device.id == 0) device.id = ++lastDeviceId;
            var baseName = device.name;
            for (var n = 1; added.Any(d => d.name == device.name); n++) device.controlName = baseName + n;
            device.isAdded = true;
            added.Add(device);
            device.MakeCurrent();
            Notify(device, InputDeviceChange.Added);
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            if (!device.added) throw new ArgumentException($"Device '{device}' has not been added", nameof(device));
            added.Remove(device);
            device.isAdded = false;
            device.OnRemoved();
            Notify(device, InputDeviceChange.Removed);
        }

        static void Notify(InputDevice device, InputDeviceChange change)
        {
            if (onDeviceChange == null) return;
            foreach (Action<InputDevice, InputDeviceChange> listener in onDeviceChange.GetInvocationList())
            {
                try
                {
                    listener(device, change);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        /// <summary>For the host's fresh start (Host.Reset): no listeners, ids from 1 again, and a new keyboard and mouse only.</summary>
        internal static void Reset()
        {
            foreach (var device in added.ToArray())
            {
                device.isAdded = false;
                device.OnRemoved();
            }
            added.Clear();
            onDeviceChange = null;
            lastDeviceId = 0;
            AddDevice<Keyboard>();
            AddDevice<Mouse>();
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control : InputControl<Vector2> { }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad { }
}

namespace UnityEngine.InputSystem.XInput
{
    public class XInputController : Gamepad { }
}
