// Stand-in for UnityEngine.InputSystem.PlayerInput: one player's actions, current map, paired devices and index; passes every triggered action to onActionTriggered.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// While enabled it takes the lowest free playerIndex and enables its default map (the whole asset when none is
    /// named). A player whose asset another enabled player already uses gets its own copy, as in the library.
    /// </summary>
    public class PlayerInput : MonoBehaviour
    {
        static readonly List<PlayerInput> joined = new List<PlayerInput>();

        [SerializeField] private InputActionAsset actionsAsset;
        [SerializeField] private string defaultMap;
        [SerializeField] private Camera playerCamera;
        InputActionAsset listening;
        InputActionMap current;
        InputDevice[] paired = Array.Empty<InputDevice>();
        string controlScheme;
        int index = -1;
        bool live;

        public event Action<InputAction.CallbackContext> onActionTriggered;

        public InputActionAsset actions
        {
            get => actionsAsset;
            set
            {
                if (value == actionsAsset) return;
                Deactivate();
                actionsAsset = value;
                Activate();
            }
        }

        public string defaultActionMap
        {
            get => defaultMap;
            set
            {
                defaultMap = value;
                if (listening != null && current == null)
                {
                    Deactivate();
                    Activate();
                }
            }
        }

        public InputActionMap currentActionMap => current;
        public int playerIndex => index;
        public Camera camera { get => playerCamera; set => playerCamera = value; }
        public string currentControlScheme => controlScheme;

        /// <summary>The paired devices that are still plugged in.</summary>
        public ReadOnlyArray<InputDevice> devices => paired.Where(d => d != null && d.added).ToArray();

        /// <summary>Only the named map stays enabled; an unknown name is logged and changes nothing.</summary>
        public void SwitchCurrentActionMap(string mapNameOrId)
        {
            var map = actionsAsset != null ? actionsAsset.FindActionMap(mapNameOrId) : null;
            if (map == null)
            {
                Debug.LogError($"Cannot find action map '{mapNameOrId}' in actions '{actionsAsset}'");
                return;
            }
            foreach (var other in actionsAsset.maps.Where(m => m != map)) other.Disable();
            current = map;
            if (live) map.Enable();
        }

        /// <summary>Pairs the player with the devices under the scheme's name; false (and no change) if one is not plugged in.</summary>
        public bool SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
        {
            if (devices == null || devices.Any(d => d == null || !d.added)) return false;
            this.controlScheme = controlScheme;
            paired = devices.ToArray();
            return true;
        }

        // A copy made by Instantiate starts unjoined and unsubscribed.
        private void Awake()
        {
            listening = null;
            current = null;
            index = -1;
            live = false;
        }

        private void OnEnable()
        {
            index = Enumerable.Range(0, joined.Count + 1).First(i => joined.All(p => p.index != i));
            joined.Add(this);
            live = true;
            Activate();
        }

        private void OnDisable()
        {
            Deactivate();
            live = false;
            joined.Remove(this);
            index = -1;
        }

        void Activate()
        {
            if (!live || actionsAsset == null) return;
            if (joined.Any(p => p != this && p.actionsAsset == actionsAsset)) actionsAsset = Instantiate(actionsAsset);
            listening = actionsAsset;
            listening.actionTriggered += Forward;
            if (string.IsNullOrEmpty(defaultMap)) listening.Enable();
            else SwitchCurrentActionMap(defaultMap);
        }

        void Deactivate()
        {
            if (listening == null) return;
            listening.actionTriggered -= Forward;
            listening.Disable();
            listening = null;
            current = null;
        }

        void Forward(InputAction.CallbackContext context) => InputAction.Invoke(onActionTriggered, context);
    }
}
