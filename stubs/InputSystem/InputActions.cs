// Stand-in for UnityEngine.InputSystem actions (InputAction, InputActionMap, InputActionAsset, InputActionReference): named actions the host or a test raises; no bindings are read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    [Serializable]
    public class InputAction
    {
        [SerializeField] private string actionName;
        internal InputActionMap map;
        InputActionPhase currentPhase = InputActionPhase.Disabled;
        object value;
        InputControl lastControl;

        public InputAction(string name = null) => actionName = name;

        public event Action<CallbackContext> started, performed, canceled;

        public string name => actionName;
        public InputActionMap actionMap => map;
        public InputActionPhase phase => currentPhase;
        public bool enabled => currentPhase != InputActionPhase.Disabled;

        public void Enable()
        {
            if (!enabled) currentPhase = InputActionPhase.Waiting;
        }

        /// <summary>An action in progress is canceled first, as the library does.</summary>
        public void Disable()
        {
            if (!enabled) return;
            Reset();
            currentPhase = InputActionPhase.Disabled;
        }

        /// <summary>Cancels the action if it is started or performed and clears its value.</summary>
        public void Reset()
        {
            if (currentPhase == InputActionPhase.Started || currentPhase == InputActionPhase.Performed)
                Raise(InputActionPhase.Canceled, lastControl);
            value = null;
        }

        /// <summary>The value given with the last Raise; default when none was given or after a cancel.</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (value == null) return default;
            if (value is TValue typed) return typed;
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{this}' holding a '{value.GetType().Name}'");
        }

        /// <summary>
        /// The host's (or a test's) driving point, in place of a device's input: moves the action to the phase with the
        /// value and the control (a device is a control) that caused it, and calls started/performed/canceled, then the
        /// map's listeners (PlayerInput.onActionTriggered). A disabled action ignores it and answers false.
        /// </summary>
        public bool Raise(InputActionPhase phase, InputControl control, object value = null)
        {
            // The library's InputAction has no Raise; in this stub, Raise is the only way an
            // action changes phase, since no device input or bindings are read. A phase that is
            // not raised again stays as it is: a Performed action stays Performed until the next
            // Raise, Reset or Disable.
            if (phase != InputActionPhase.Started && phase != InputActionPhase.Performed && phase != InputActionPhase.Canceled)
                throw new ArgumentOutOfRangeException(nameof(phase), "Only Started, Performed and Canceled can be raised");
            if (control == null) throw new ArgumentNullException(nameof(control));
            if (!enabled) return false;

            currentPhase = phase;
            this.value = value;
            lastControl = control;
            control.Take(this.value);
            control.device?.MakeCurrent();

            var context = new CallbackContext(this, phase, control);
            var handler = phase switch { InputActionPhase.Started => started, InputActionPhase.Performed => performed, _ => canceled };
            Invoke(handler, context);
            map?.Triggered(context);

            if (currentPhase == InputActionPhase.Canceled)
            {
                currentPhase = InputActionPhase.Waiting;
                this.value = null;
            }
            return true;
        }

        /// <summary>Each listener is called on its own; an exception is logged and the others still run, as in the library.</summary>
        internal static void Invoke(Action<CallbackContext> handler, CallbackContext context)
        {
            if (handler == null) return;
            foreach (Action<CallbackContext> listener in handler.GetInvocationList())
            {
                try
                {
                    listener(context);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        internal void Relink(InputActionMap owner)
        {
            map = owner;
            currentPhase = InputActionPhase.Disabled;
            value = null;
            lastControl = null;
        }

        public override string ToString() => map != null ? $"{map.name}/{name}" : name ?? "<Unnamed>";

        public struct CallbackContext
        {
            readonly InputAction callbackAction;
            readonly InputActionPhase callbackPhase;
            readonly InputControl callbackControl;

            internal CallbackContext(InputAction action, InputActionPhase phase, InputControl control)
            {
                callbackAction = action;
                callbackPhase = phase;
                callbackControl = control;
            }

            public InputAction action => callbackAction;
            public InputActionPhase phase => callbackPhase;
            public InputControl control => callbackControl;
            public bool performed => callbackPhase == InputActionPhase.Performed;
            public bool canceled => callbackPhase == InputActionPhase.Canceled;

            public override string ToString() => $"{{ action={callbackAction} phase={callbackPhase} control={callbackControl} }}";
        }
    }

    [Serializable]
    public sealed class InputActionMap : IEnumerable<InputAction>
    {
        [SerializeField] private string mapName;
        [SerializeField] internal List<InputAction> actionList = new List<InputAction>();
        internal InputActionAsset owner;

        public InputActionMap(string name = null) => mapName = name;

        internal event Action<InputAction.CallbackContext> actionTriggered;

        public string name => mapName;
        public InputActionAsset asset => owner;
        public ReadOnlyArray<InputAction> actions => actionList.ToArray();
        public bool enabled => actionList.Any(a => a.enabled);

        public void Enable() => actionList.ForEach(a => a.Enable());
        public void Disable() => actionList.ForEach(a => a.Disable());

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // This matches action names only, ignoring case. A string in the library's "{id}" form
            // finds nothing here, whereas the library's FindAction also matches the action's
            // unique id.
            var action = actionList.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (action == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'", nameof(actionNameOrId));
            return action;
        }

        internal void Triggered(InputAction.CallbackContext context)
        {
            InputAction.Invoke(actionTriggered, context);
            owner?.Triggered(context);
        }

        internal void Relink(InputActionAsset asset)
        {
            owner = asset;
            actionTriggered = null;
            foreach (var action in actionList) action.Relink(this);
        }

        public IEnumerator<InputAction> GetEnumerator() => actionList.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => owner != null ? $"{owner.name}:{name}" : name;
    }

    /// <summary>Built by the host with AddActionMap and AddAction; Object.Instantiate gives a disabled copy of its own.</summary>
    public class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
    {
        [SerializeField] internal List<InputActionMap> maps = new List<InputActionMap>();

        internal event Action<InputAction.CallbackContext> actionTriggered;

        public ReadOnlyArray<InputActionMap> actionMaps => maps.ToArray();

        /// <summary>Throws KeyNotFoundException when there is no such action.</summary>
        public InputAction this[string actionNameOrId]
            => FindAction(actionNameOrId) ?? throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in '{this}'");

        public void Enable() => maps.ForEach(m => m.Enable());
        public void Disable() => maps.ForEach(m => m.Disable());

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // This matches map names only, ignoring case. Map ids in the library's "{id}" form
            // find nothing, unlike the library, which also matches them.
            var map = maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound) throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{this}'", nameof(nameOrId));
            return map;
        }

        /// <summary>"Map/Action" looks in that map; a plain name takes the first action of that name in any map.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId == null) throw new ArgumentNullException(nameof(actionNameOrId));
            // Both branches search by name alone, so an action id finds nothing here, though the
            // library accepts one.
            var slash = actionNameOrId.IndexOf('/');
            var action = slash >= 0
                ? FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1))
                : maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            if (action == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in '{this}'", nameof(actionNameOrId));
            return action;
        }

        internal void Triggered(InputAction.CallbackContext context) => InputAction.Invoke(actionTriggered, context);

        // A copy made by Instantiate still points its maps at the original; this claims them and starts disabled.
        private void OnEnable()
        {
            actionTriggered = null;
            foreach (var map in maps) map.Relink(this);
        }

        public IEnumerator<InputAction> GetEnumerator() => maps.SelectMany(m => m.actionList).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InputActionReference : ScriptableObject
    {
        [SerializeField] private InputActionAsset referencedAsset;
        [SerializeField] private string actionPath;
        InputAction directAction;

        /// <summary>The referenced action: looked up by "Map/Action" in the asset, or the action itself when it has no asset.</summary>
        public InputAction action => referencedAsset != null ? referencedAsset.FindAction(actionPath) : directAction;
        public InputActionAsset asset => referencedAsset;

        public static InputActionReference Create(InputAction action)
        {
            if (action == null) return null;
            var reference = CreateInstance<InputActionReference>();
            reference.referencedAsset = action.actionMap?.asset;
            reference.actionPath = action.ToString();
            reference.directAction = action;
            reference.name = action.name;
            return reference;
        }

        public override string ToString() => referencedAsset != null ? $"{referencedAsset.name}:{actionPath}" : actionPath;
    }

    /// <summary>Building actions in code: the setup calls the host uses to make an asset.</summary>
    public static class InputActionSetupExtensions
    {
        public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
        {
            if (asset == null) throw new ArgumentNullException(nameof(asset));
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("An action map needs a name", nameof(name));
            if (asset.FindActionMap(name) != null) throw new InvalidOperationException($"An action map called '{name}' already exists in '{asset}'");
            var map = new InputActionMap(name) { owner = asset };
            asset.maps.Add(map);
            return map;
        }

        public static InputAction AddAction(this InputActionMap map, string name)
        {
            if (map == null) throw new ArgumentNullException(nameof(map));
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("An action needs a name", nameof(name));
            if (map.enabled) throw new InvalidOperationException($"Cannot add action '{name}' to map '{map}' while it is enabled");
            if (map.FindAction(name) != null) throw new InvalidOperationException($"Map '{map}' already has an action called '{name}'");
            var action = new InputAction(name) { map = map };
            map.actionList.Add(action);
            return action;
        }
    }
}
