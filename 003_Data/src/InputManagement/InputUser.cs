using System;
using System.Collections.Generic;
using System.Linq;
using UI.Screens.CoopScreen;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

namespace InputManagement
{
    /// <summary>
    /// One local player seat: its index, its devices and control scheme, the action map its player
    /// uses, its chosen skin and the player object spawned for it. Devices that are unplugged stay
    /// remembered and are paired again when they come back.
    /// </summary>
    public class InputUser
    {
        private readonly List<InputDevice> _devices = new List<InputDevice>();
        private readonly List<InputDevice> _lostDevices = new List<InputDevice>();
        private string _actionMap = InputActions.PlayerActionMapName;
        private AssetReferenceT<GameObject> _skinAssetReference;
        private Player _player;
        private bool _released;

        /// <summary>
        /// Raised when the user acts through another of its devices than the last one.
        /// </summary>
        public event Action<InputDevice> OnActiveDeviceChanged;

        /// <summary>
        /// Raised for each device paired, unpaired, unplugged or plugged back in.
        /// </summary>
        public event Action<InputDevice> OnDeviceConfigurationChanged;

        public int Index { get; }
        public string ControlScheme { get; }
        public bool Joined { get; private set; } = true;

        /// <summary>
        /// Position among the users that have a player, which picks this player's part of the screen.
        /// </summary>
        public int SplitScreenIndex { get; internal set; }

        /// <summary>
        /// The device the user acted through last.
        /// </summary>
        public InputDevice ActiveDevice { get; private set; }

        public PCDeviceType PCDeviceType { get; private set; }

        public Player Player => _player;

        /// <summary>
        /// The paired devices that are plugged in.
        /// </summary>
        public InputDevice[] Devices => _devices.ToArray();

        /// <summary>
        /// Starts on the first default skin of the asset data, else its first skin.
        /// </summary>
        public AssetReferenceT<GameObject> SkinAssetReference
        {
            get
            {
                if (_skinAssetReference == null)
                    _skinAssetReference = GetDefaultSkin();

                return _skinAssetReference;
            }
        }

        internal InputUser(int index, string controlScheme, IEnumerable<InputDevice> devices)
        {
            Index = index;
            ControlScheme = controlScheme;

            foreach (InputDevice device in devices ?? Enumerable.Empty<InputDevice>())
                Pair(device);

            // A keyboard or mouse among the devices makes keyboard the starting device type, as for
            // the user that holds every device in the menu.
            ActiveDevice = _devices.FirstOrDefault(device => device is Keyboard || device is Mouse) ?? _devices.FirstOrDefault();
            PCDeviceType = ActiveDevice == null ? PCDeviceType.Keyboard : PCInputService.GetPCDeviceType(ActiveDevice);

            InputSystem.onDeviceChange += OnDeviceChange;
        }

        public bool HasDevice<T>() where T : InputDevice
        {
            return _devices.Any(device => device is T);
        }

        public bool HasDevice(InputDevice device)
        {
            return device != null && _devices.Contains(device);
        }

        /// <summary>
        /// Pairs the devices not already paired; unplugged ones are kept until they come back.
        /// </summary>
        public void AddDevices(params InputDevice[] devices)
        {
            if (devices == null)
                return;

            foreach (InputDevice device in devices)
            {
                if (Pair(device))
                    OnDeviceConfigurationChanged?.Invoke(device);
            }

            RepairPlayerInput();
        }

        public void RemoveAllDevices()
        {
            InputDevice[] removed = _devices.ToArray();

            _devices.Clear();
            _lostDevices.Clear();

            foreach (InputDevice device in removed)
                OnDeviceConfigurationChanged?.Invoke(device);

            RepairPlayerInput();
        }

        /// <summary>
        /// Marks the device the user just acted through; the device type follows it.
        /// </summary>
        public void SetPCDeviceType(InputDevice device)
        {
            if (device == null || device == ActiveDevice)
                return;

            ActiveDevice = device;
            PCDeviceType = PCInputService.GetPCDeviceType(device);
            OnActiveDeviceChanged?.Invoke(device);
        }

        /// <summary>
        /// Without a name the user goes back to the gameplay map. The map is kept for a player
        /// spawned later.
        /// </summary>
        public void SetActionMap(string actionMap = InputActions.PlayerActionMapName)
        {
            _actionMap = actionMap;

            if (_player)
                _player.Controls.SwitchActionMap(actionMap);
        }

        /// <summary>
        /// Creates the player in the current level with the given action map; a user that already
        /// has a player keeps it and only switches the map. Null when there is no level.
        /// </summary>
        public Player SpawnPlayer(string actionMap)
        {
            if (_player)
            {
                SetActionMap(actionMap);
                return _player;
            }

            Level level = LevelManager.I ? LevelManager.I.CurrentLevel : null;

            if (!level)
                return null;

            _actionMap = actionMap;
            _player = InstantiatePlayer(AssetManager.I.Assets.PlayerPrefab, level.transform);

            if (_player.Input)
                _player.Input.defaultActionMap = actionMap;

            level.SpawnUser(this);
            InputManager.I.UpdateSplitScreen();

            return _player;
        }

        public void DestroyPlayer()
        {
            if (!_player)
            {
                _player = null;
                return;
            }

            Player player = _player;
            _player = null;

            if (player.Level)
                player.Level.DestroyPlayer(player);
            else if (LevelManager.I && LevelManager.I.CurrentLevel)
                LevelManager.I.CurrentLevel.DestroyPlayer(player);
            else
                Object.Destroy(player.gameObject);

            // The object goes at the end of the frame; its player index is freed now, so a player
            // spawned for this index in the same frame gets it.
            if (player.Input)
                player.Input.enabled = false;

            if (InputManager.I)
                InputManager.I.UpdateSplitScreen();
        }

        /// <summary>
        /// A user joining while its level is running and it has no player gets one spawned.
        /// </summary>
        public void Join()
        {
            Joined = true;

            Level level = LevelManager.I ? LevelManager.I.CurrentLevel : null;

            if (!_player && level && level.PlayersSpawned)
                SpawnPlayer(_actionMap);
        }

        /// <summary>
        /// The player stays until the co-op screen decides who continues.
        /// </summary>
        public void Leave()
        {
            Joined = false;
        }

        public void SetSkin(AssetReferenceT<GameObject> skinAssetReference)
        {
            if (skinAssetReference == null)
                return;

            _skinAssetReference = skinAssetReference;
        }

        /// <summary>
        /// Steps through the skins that are listed (not secret, or unlocked), wrapping around.
        /// </summary>
        public void SetNextSkin()
        {
            if (SkinAssetReference == null)
                return;

            SetSkin(AssetManager.I.Assets.GetNextPlayerSkinData(SkinAssetReference, skin => skin.Visible).AssetReference);
        }

        public void SetPreviousSkin()
        {
            if (SkinAssetReference == null)
                return;

            SetSkin(AssetManager.I.Assets.GetPreviousPlayerSkinData(SkinAssetReference, skin => skin.Visible).AssetReference);
        }

        /// <summary>
        /// Called by the input manager when the user is removed: the player is destroyed and the
        /// devices are freed.
        /// </summary>
        internal void Release()
        {
            if (_released)
                return;

            _released = true;
            Joined = false;
            InputSystem.onDeviceChange -= OnDeviceChange;
            DestroyPlayer();
            _devices.Clear();
            _lostDevices.Clear();
        }

        private bool Pair(InputDevice device)
        {
            if (device == null || _devices.Contains(device) || _lostDevices.Contains(device))
                return false;

            if (device.added)
                _devices.Add(device);
            else
                _lostDevices.Add(device);

            return true;
        }

        private void OnDeviceChange(InputDevice device, InputDeviceChange change)
        {
            switch (change)
            {
                case InputDeviceChange.Removed:
                case InputDeviceChange.Disconnected:
                    if (!_devices.Remove(device))
                        return;

                    _lostDevices.Add(device);
                    break;
                case InputDeviceChange.Added:
                case InputDeviceChange.Reconnected:
                    if (!_lostDevices.Remove(device))
                        return;

                    _devices.Add(device);
                    break;
                default:
                    return;
            }

            RepairPlayerInput();
            OnDeviceConfigurationChanged?.Invoke(device);
        }

        /// <summary>
        /// Keeps the player's input paired with the plugged-in devices.
        /// </summary>
        private void RepairPlayerInput()
        {
            if (_player && _player.Input)
                _player.Input.SwitchCurrentControlScheme(ControlScheme, Devices);
        }

        /// <summary>
        /// A player input takes the lowest free player index when it is enabled, and the player
        /// finds its user by that index. Free indices below this user's are held by placeholder
        /// inputs while the player is created, so it gets exactly this user's index.
        /// </summary>
        private Player InstantiatePlayer(Player prefab, Transform parent)
        {
            HashSet<int> takenIndices = new HashSet<int>(Object.FindObjectsOfType<PlayerInput>()
                .Where(input => input.isActiveAndEnabled && input.playerIndex >= 0)
                .Select(input => input.playerIndex));

            List<GameObject> placeholders = new List<GameObject>();

            for (int i = 0; i < Index; i++)
            {
                if (takenIndices.Contains(i))
                    continue;

                GameObject placeholder = new GameObject($"PlayerIndexPlaceholder{i}");
                placeholder.AddComponent<PlayerInput>();
                placeholders.Add(placeholder);
            }

            Player player = Object.Instantiate(prefab, parent);

            foreach (GameObject placeholder in placeholders)
                Object.DestroyImmediate(placeholder);

            if (player.Input && player.Input.playerIndex != Index)
                Debug.LogError($"Player of user {Index} got player index {player.Input.playerIndex}");

            return player;
        }

        private static AssetReferenceT<GameObject> GetDefaultSkin()
        {
            AssetData.PlayerSkinData[] skins = AssetManager.I.Assets.PlayerSkins;

            if (skins == null || skins.Length == 0)
                return null;

            foreach (AssetData.PlayerSkinData skin in skins)
            {
                if (skin.Default)
                    return skin.AssetReference;
            }

            return skins[0].AssetReference;
        }
    }
}
