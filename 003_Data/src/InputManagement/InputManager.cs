using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

namespace InputManagement
{
    /// <summary>
    /// Keeps the local input users, keyed by their index, across scene loads. Each user holds its
    /// own devices; a new user takes the lowest free index, so removing user 1 of three lets the
    /// next user take index 1 again.
    /// </summary>
    public class InputManager : MonoBehaviour
    {
        /// <summary>
        /// The action map names that callers can switch a user to.
        /// </summary>
        public static class NewControlMapType
        {
            public const string UI = InputActions.UIActionMapName;
            public const string Player = InputActions.PlayerActionMapName;
            public const string Fishing = InputActions.FishingActionMapName;
            public const string Redeem = InputActions.RedeemActionMapName;
        }

        /// <summary>
        /// Stick values shorter than this read as zero; longer ones are rescaled so the dead zone
        /// edge reads 0 and a full tilt still reads 1.
        /// </summary>
        private const float Deadzone = 0.2f;

        [SerializeField] private int maxUserCount = 4;

        private readonly Dictionary<int, InputUser> _users = new Dictionary<int, InputUser>();

        public static InputManager I { get; private set; }

        /// <summary>
        /// Switched by the rumble setting; rumbles are only played while it is on.
        /// </summary>
        public static bool RumbleEnabled { get; private set; } = true;

        /// <summary>
        /// Raised after the split-screen slots are recomputed, for example when a player joins or
        /// leaves.
        /// </summary>
        public event Action OnSplitScreenUpdated;

        public IReadOnlyDictionary<int, InputUser> Users => _users;
        public int UserCount => _users.Count;
        public int MaxUserCount => maxUserCount;

        /// <summary>
        /// The user with the lowest index, null when there are no users.
        /// </summary>
        public InputUser MainUser => _users.Count == 0 ? null : _users[_users.Keys.Min()];

        private void Awake()
        {
            // A second manager, for example one in a reloaded scene, destroys itself so the users of
            // the first one survive the reload.
            if (I)
            {
                Destroy(gameObject);
                return;
            }

            I = this;
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            if (I != this)
                return;

            foreach (InputUser user in _users.Values)
                user.Release();

            _users.Clear();
            I = null;
        }

        /// <summary>
        /// Radial dead zone; e.g. (0.1, 0) gives zero and (1, 0) stays (1, 0).
        /// </summary>
        public static Vector2 ApplyDeadzone(Vector2 value)
        {
            float magnitude = value.magnitude;

            if (magnitude <= Deadzone)
                return Vector2.zero;

            float scaled = Mathf.Clamp01((magnitude - Deadzone) / (1f - Deadzone));
            return value / magnitude * scaled;
        }

        public static void EnableRumble()
        {
            RumbleEnabled = true;
        }

        /// <summary>
        /// Also stops every motor that is still turning.
        /// </summary>
        public static void DisableRumble()
        {
            RumbleEnabled = false;

            foreach (InputDevice device in InputSystem.devices)
            {
                if (device is Gamepad gamepad)
                    gamepad.ResetHaptics();
            }
        }

        public bool TryGetUser(int index, out InputUser user)
        {
            return _users.TryGetValue(index, out user);
        }

        /// <summary>
        /// Adds a joined user on the lowest free index with the given devices (null entries are
        /// skipped). Returns null when all user slots are taken.
        /// </summary>
        public InputUser AddUser(string controlScheme, params InputDevice[] devices)
        {
            if (_users.Count >= maxUserCount)
                return null;

            int index = 0;
            while (_users.ContainsKey(index))
                index++;

            InputUser user = new InputUser(index, controlScheme, devices);
            _users.Add(index, user);
            return user;
        }

        /// <summary>
        /// Destroys the user's player and frees its index and devices.
        /// </summary>
        public void RemoveUser(int index)
        {
            if (!_users.TryGetValue(index, out InputUser user))
                return;

            _users.Remove(index);
            user.Release();
            UpdateSplitScreen();
        }

        public void RemoveAllUsers()
        {
            foreach (int index in _users.Keys.ToArray())
            {
                InputUser user = _users[index];
                _users.Remove(index);
                user.Release();
            }

            UpdateSplitScreen();
        }

        /// <summary>
        /// Gives the main user every plugged-in device; the devices stay paired with the other users
        /// too unless those were emptied first.
        /// </summary>
        public void AddAllDevicesToMainUser()
        {
            MainUser?.AddDevices(InputSystem.devices.ToArray());
        }

        public bool DevicePaired(InputDevice device)
        {
            return _users.Values.Any(user => user.HasDevice(device));
        }

        /// <summary>
        /// Users with a player get the screen slots in index order (users 0 and 2 get slots 0 and
        /// 1); the cameras of initialized players are laid out again, then listeners are told.
        /// </summary>
        public void UpdateSplitScreen()
        {
            int splitScreenIndex = 0;
            List<Player> players = new List<Player>();

            foreach (InputUser user in _users.Values.OrderBy(user => user.Index))
            {
                if (user.Player)
                {
                    user.SplitScreenIndex = splitScreenIndex++;
                    players.Add(user.Player);
                }
                else
                {
                    user.SplitScreenIndex = 0;
                }
            }

            foreach (Player player in players)
            {
                if (player.Initialized)
                    player.CameraController.UpdateSplitScreen(SaveManager.I.Settings.SplitScreenPreset);
            }

            OnSplitScreenUpdated?.Invoke();
        }
    }
}
