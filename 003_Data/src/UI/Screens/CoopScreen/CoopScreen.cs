using System.Collections.Generic;
using System.Linq;
using InputManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;

namespace UI.Screens.CoopScreen
{
    /// <summary>
    /// Lobby where local players join with a device, pick a skin and ready up; slot i shows input
    /// user i. Once every joined player is ready they carry on, into the level start when the game
    /// has not started yet and back to gameplay otherwise.
    /// </summary>
    public class CoopScreen : GameScreen
    {
        [Space]
        [SerializeField] private CoopScreenPlayer[] players;

        /// <summary>
        /// Listened to while the screen is open; performed from a device no user holds, it adds a
        /// user for that device.
        /// </summary>
        [SerializeField] private InputActionReference joinAction;

        /// <summary>
        /// Skin loads made for the previews, released together when the screen closes.
        /// </summary>
        private readonly Dictionary<string, (AssetReference reference, int count)> _loadedAssets = new();

        /// <summary>
        /// The user each slot was last given, so a sync only rebinds the slots that changed.
        /// </summary>
        private readonly Dictionary<CoopScreenPlayer, InputUser> _slotUsers = new();

        private InputAction _listenedJoinAction;
        private bool _continuing;

        public override void Initialize(GameUI gameUI)
        {
            base.Initialize(gameUI);

            for (int i = 0; i < players.Length; i++)
            {
                players[i].Initialize(this, i);
                players[i].OnToggleReady += OnPlayerToggledReady;
            }
        }

        public override void Open(bool animate = true)
        {
            if (Opened)
                return;

            _continuing = false;

            // Raised first: it closes the per-player screens, which would otherwise switch the
            // players back to their gameplay map after this screen switched them to UI.
            EventManager.UI.OnCoopScreenOpened.Invoke();

            FreeUnusedDevicesOfMainUser();

            _gameUI.ControlsOverlay.Hide();
            base.Open(animate);

            SoundManager.I.State.SetCoopScreen();

            _slotUsers.Clear();

            foreach (CoopScreenPlayer player in players)
            {
                player.Open();
                _slotUsers[player] = InputManager.I.TryGetUser(player.Index, out InputUser user) ? user : null;
            }

            StartListening();
        }

        public override void Close(bool animate = true)
        {
            if (!Opened)
                return;

            StopListening();

            base.Close(animate);

            foreach (CoopScreenPlayer player in players)
                player.Close();

            _slotUsers.Clear();
            ReleaseLoadedAssets();

            EventManager.UI.OnCoopScreenClosed.Invoke();

            if (GameManager.I.GameStarted)
                SoundManager.I.State.SetGameplay();
        }

        /// <summary>
        /// Counts a skin load made for a preview, so it is released when the screen closes.
        /// </summary>
        public void LogLoadedAsset(AssetReferenceT<GameObject> assetReference)
        {
            if (assetReference == null || string.IsNullOrEmpty(assetReference.AssetGUID))
                return;

            _loadedAssets[assetReference.AssetGUID] = _loadedAssets.TryGetValue(assetReference.AssetGUID, out var entry)
                ? (entry.reference, entry.count + 1)
                : (assetReference, 1);
        }

        /// <summary>
        /// Binds every slot to the user of its index again (or to none) after users were added or
        /// removed; a joined user makes its slot join.
        /// </summary>
        public void SyncUsers()
        {
            foreach (CoopScreenPlayer player in players)
            {
                InputManager.I.TryGetUser(player.Index, out InputUser user);
                _slotUsers.TryGetValue(player, out InputUser boundUser);

                if (user == null)
                {
                    if (player.Joined)
                        player.Leave(true);
                    else if (boundUser != null)
                        player.SetUser(null);
                    else
                        player.UpdateInfoPanel();
                }
                else if (user != boundUser)
                {
                    player.SetUser(user);
                }
                else
                {
                    player.UpdateInfoPanel();
                }

                _slotUsers[player] = user;

                if (user != null && user.Joined && !player.Joined)
                    player.Join();
            }
        }

        /// <summary>
        /// In the menu the main user holds every device; here it keeps only the devices of the kind
        /// it used last (keyboard and mouse together, or its one gamepad), so the others can join.
        /// </summary>
        private static void FreeUnusedDevicesOfMainUser()
        {
            InputUser mainUser = InputManager.I.MainUser;

            if (mainUser == null)
                return;

            InputDevice[] devices = mainUser.Devices;
            InputDevice[] kept = mainUser.PCDeviceType == PCDeviceType.Keyboard
                ? devices.Where(device => PCInputService.GetPCDeviceType(device) == PCDeviceType.Keyboard).ToArray()
                : devices.Where(device => device == mainUser.ActiveDevice).ToArray();

            if (kept.Length == 0 || kept.Length == devices.Length)
                return;

            mainUser.RemoveAllDevices();
            mainUser.AddDevices(kept);
        }

        private void StartListening()
        {
            InputSystem.onDeviceChange += OnDeviceChange;

            _listenedJoinAction = joinAction ? joinAction.action : null;

            if (_listenedJoinAction == null)
                return;

            _listenedJoinAction.performed += OnJoinAction;
            _listenedJoinAction.Enable();
        }

        private void StopListening()
        {
            InputSystem.onDeviceChange -= OnDeviceChange;

            if (_listenedJoinAction == null)
                return;

            _listenedJoinAction.performed -= OnJoinAction;
            _listenedJoinAction.Disable();
            _listenedJoinAction = null;
        }

        /// <summary>
        /// A keyboard joins together with the free mice (and a mouse with the free keyboards).
        /// </summary>
        private void OnJoinAction(InputAction.CallbackContext context)
        {
            InputDevice device = context.control?.device;

            if (device == null || _continuing || InputManager.I.DevicePaired(device))
                return;

            List<InputDevice> devices = new List<InputDevice> { device };

            if (PCInputService.GetPCDeviceType(device) == PCDeviceType.Keyboard)
            {
                devices.AddRange(InputSystem.devices.Where(other => other != device
                    && (other is Keyboard || other is Mouse)
                    && !InputManager.I.DevicePaired(other)));
            }

            if (InputManager.I.AddUser(PCInputService.GetControlScheme(device), devices.ToArray()) == null)
                return;

            SyncUsers();
        }

        private void OnDeviceChange(InputDevice device, InputDeviceChange change)
        {
            foreach (CoopScreenPlayer player in players)
                player.UpdateInfoPanel();
        }

        /// <summary>
        /// Carries on once at least one player has joined and every joined player is ready.
        /// </summary>
        private void OnPlayerToggledReady()
        {
            if (_continuing || !Opened)
                return;

            CoopScreenPlayer[] joined = players.Where(player => player.Joined).ToArray();

            if (joined.Length == 0 || joined.Any(player => !player.Ready))
                return;

            _continuing = true;

            bool gameStarted = GameManager.I.GameStarted;

            // Before Close, which unbinds the slots from their users.
            foreach (CoopScreenPlayer player in players)
                player.ContinueGame(gameStarted);

            Close();

            if (gameStarted)
            {
                _gameUI.OpenScreen(GameScreenType.Gameplay);
                // Back from the pause screen's player settings, play resumes as the pause screen's own resume does.
                if (GameManager.I.paused) SoundManager.I.OnUnpause();
                GameManager.I.Unpause();
            }
            else
                GameManager.I.StartGame(true);
        }

        private void ReleaseLoadedAssets()
        {
            foreach (var entry in _loadedAssets.Values)
                AssetManager.ReleaseAssetInstances(entry.reference, entry.count);

            _loadedAssets.Clear();
        }
    }
}
