/*
 * Runs one player slot of the co-op lobby. It binds the slot to the input user at the same index
 * and turns that user's UI actions into join, leave, ready and skin cycling. It also switches
 * between the "press to join" info panel and the character panel. Open attaches the user, spawns
 * its player on the "UI" action map and enables its controls if needed; Close reverses that and
 * exits the slot. The user is held weakly, so each user-dependent method first checks TryGetTarget
 * and does nothing if the user is gone. ContinueGame hands a joined user back to gameplay with the
 * chosen skin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rennotra.ProcessManagement;
using I2.Loc;
using InputManagement;
using VALLALIO.UI.Elements;
using Redcode.Extensions;
using TMPro;
using UI.Screens.CoopScreen;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.XInput;
using UnityEngine.Rendering;
using UnityEngine.UI;
using CallbackContext = UnityEngine.InputSystem.InputAction.CallbackContext;

public sealed class CoopScreenPlayer : MonoBehaviour
{
    /// <summary>
    /// Raised only when Join actually changes the slot from not joined to joined; a repeated Join
    /// only refreshes the preview.
    /// </summary>
    public event Action OnJoin;
    /// <summary>
    /// Raised on every Leave that passes its guard, including a forced exit from Close or the back
    /// action.
    /// </summary>
    public event Action OnLeave;
    /// <summary>
    /// Raised only when Ready really changes, never on a redundant ToggleReady call.
    /// </summary>
    public event Action OnToggleReady;

    [Space]
    [SerializeField] private Image playerArrowImage;
    [SerializeField] private TextMeshProUGUI playerTitleText;

    [Space]
    [SerializeField] private GameObject infoPanel;
    [SerializeField] private Image infoPanelImage;
    [SerializeField] private TextMeshProUGUI infoPanelTitleText;

    [Space]
    [SerializeField] private GameObject characterPanel;
    [SerializeField] private TextMeshProUGUI characterTitleText;
    [SerializeField] private AnimationCurve characterTitlePopCurve;
    [Space]
    [SerializeField] private Image characterLockIcon;
    [SerializeField] private Preview characterPreview;
    [SerializeField] private Orientation previewOrientation;
    [Space]
    [SerializeField] private CustomButton previousButton;
    [SerializeField] private CustomButton nextButton;

    [Space]
    [SerializeField] private GameObject controllerPanel;
    [SerializeField] private CanvasGroup controllerCanvasGroup;
    [SerializeField] private TextMeshProUGUI controllerTitleText;
    /// <summary>
    /// Y anchored position written to the controller title's RectTransform once, in Initialize.
    /// </summary>
    [SerializeField] private float controllerTitleHeightPC = 85f;
    [Space]
    [SerializeField] private Image[] controllerLedImages;

    /// <summary>
    /// Horizontal stick value, after the deadzone, beyond which a UIMove reading counts as one skin
    /// step; OnMoveAction re-arms only once the stick is back inside this band.
    /// </summary>
    private const float _moveThreshold = 0.3f;

    /// <summary>
    /// One handle is shared by the ready and unready transitions, so both pairs of coroutines run
    /// under the same process; OnDisable kills it.
    /// </summary>
    private readonly ProcessHandle _readySequenceProcess = new("CoopScreenPlayer/Ready Sequence");

    /// <summary>
    /// The slot does not keep the user alive, so every access goes through TryGetTarget.
    /// </summary>
    private readonly WeakReference<InputUser> _user = new(null);

    private CoopScreen _coopScreen;
    private AssetData _assets;
    /// <summary>
    /// Whether the skin last previewed is unlocked; OnSelectAction only lets the player ready up
    /// when this is true.
    /// </summary>
    private bool _skinAvailable;
    /// <summary>
    /// Edge-trigger flag for the stick: cleared by one skin step, set again only when the stick
    /// returns near centre.
    /// </summary>
    private bool _moveAvailable;
    /// <summary>
    /// True only when Open had to enable the user's controls, so Close turns them off only in that
    /// case and leaves them alone otherwise.
    /// </summary>
    private bool _disableUserControlsOnClose;
    /// <summary>
    /// Unscaled time of the latest PreviewCurrentSkin call; asynchronous load callbacks compare
    /// their own timestamp against it to drop stale results.
    /// </summary>
    private float _mostRecentSkinPreviewTime;
    private PreviewObject _currentPreviewObject;
    /// <summary>
    /// Reused for every renderer when a locked skin is blacked out, so no block is allocated per
    /// renderer.
    /// </summary>
    private MaterialPropertyBlock _propertyBlock;
    private ProcessManager _processManager;

    public int Index { get; private set; }
    public bool Joined { get; private set; }
    public bool Ready { get; private set; }
    public AssetReferenceT<GameObject> SkinAssetReference { get; private set; }

    private void OnDisable()
    {
        // _processManager is only assigned in Initialize, so a slot disabled before that has
        // nothing to kill.
        if (_processManager == null)
            return;

        _processManager.Kill(_readySequenceProcess);
    }

    /// <summary>
    /// Must run before Open: Open, ToggleReady and OnDisable depend on the process manager, the
    /// coop screen and the assets set here.
    /// </summary>
    public void Initialize(CoopScreen coopScreen, int index)
    {
        Index = index;
        _processManager = AssetManager.I.ProcessManager;
        _coopScreen = coopScreen;
        _assets = AssetManager.I.Assets;
        _propertyBlock = new MaterialPropertyBlock();

        playerTitleText.color = _assets.GetPlayerColor(Index);

        // Every LED image is hidden at setup; nothing here turns any of them back on.
        for (int i = 0; i < controllerLedImages.Length; i++)
            controllerLedImages[i].enabled = false;

        RectTransform controllerRect = controllerTitleText.rectTransform;
        controllerRect.anchoredPosition = controllerRect.anchoredPosition.SetY(controllerTitleHeightPC);
    }

    public void Open()
    {
        // Clears a ready state left over from an earlier session without refreshing, because Open
        // refreshes below in each branch; if the slot was not ready this call does nothing.
        ToggleReady(false, false);
        characterPreview.Setup();
        _coopScreen.OnClosed.AddListener(characterPreview.Release);

        // No user at this index: the slot shows only the join prompt.
        if (!InputManager.I.TryGetUser(Index, out InputUser user))
        {
            Refresh();
            UpdateInfoPanel();
            return;
        }

        SetUser(user);

        // A user that already joined before the screen opened is restored straight into the
        // character panel with its skin preview.
        if (user.Joined)
            Join();
        else
            Refresh();

        // The user may not have a spawned player, in which case there are no controls to manage.
        if (!user.Player)
            return;

        // Records whether the controls were already on, so Close restores exactly the earlier
        // state.
        if (user.Player.Controls.Enabled)
        {
            _disableUserControlsOnClose = false;
            return;
        }

        _disableUserControlsOnClose = true;
        user.Player.Controls.Enable();
    }

    public void Close()
    {
        // Controls are turned off only when Open enabled them; the flag is cleared first so a
        // second Close does not repeat this.
        if (_user.TryGetTarget(out InputUser user) && _disableUserControlsOnClose)
        {
            _disableUserControlsOnClose = false;
            user.Player.Controls.Disable();
        }

        // Always forces an exit, detaching the user even when the slot never joined.
        Leave(true);
    }

    public void ContinueGame(bool gameStarted)
    {
        if (!_user.TryGetTarget(out InputUser user))
            return;

        // A user that never joined does not carry into the game, so its player is destroyed.
        if (!Joined)
        {
            user.DestroyPlayer();
            return;
        }

        // The skin is applied when the asynchronous load finishes, which may be after the action
        // maps below are switched.
        AssetManager.LoadAsset<PawnSkin>(SkinAssetReference, pawnSkinPrefab =>
        {
            user.Player.SetSkin(pawnSkinPrefab, false);
        });

        // Switches every player in the current level to the "Player" map, not only this slot's
        // user.
        foreach (Player player in LevelManager.I.CurrentLevel.Players)
        {
            if (player.User.TryGetTarget(out InputUser targetUser))
                targetUser.SetActionMap("Player");
        }

        if (gameStarted)
            user.Player.PlayerCanvas.PauseModule.AddListener();
    }

    public void PreviousCharacterButton()
    {
        previousButton.Pop();
        SetPreviousSkin();
    }

    public void NextCharacterButton()
    {
        nextButton.Pop();
        SetNextSkin();
    }

    /// <summary>
    /// Input listeners are always removed from the previous user first. Passing the same user again
    /// only re-runs the setup, and its device events stay subscribed once. A different or null user
    /// also gets its device subscriptions moved.
    /// </summary>
    public void SetUser(InputUser user)
    {
        if (_user.TryGetTarget(out InputUser prevUser))
        {
            RemoveInputListeners();

            if (prevUser == user)
            {
                SetupUser();
                return;
            }

            prevUser.OnActiveDeviceChanged -= OnActiveDeviceChanged;
            prevUser.OnDeviceConfigurationChanged -= OnDeviceConfigurationChanged;
        }

        // A new user starts with an unconfirmed skin and an armed stick.
        _skinAvailable = false;
        _moveAvailable = true;
        _user.SetTarget(user);

        // Null detaches the slot: nothing remains for Close to disable, and the panel falls back
        // to the join prompt.
        if (user == null)
        {
            _disableUserControlsOnClose = false;
            UpdateInfoPanel();
            return;
        }

        SetupUser();
        user.OnActiveDeviceChanged += OnActiveDeviceChanged;
        user.OnDeviceConfigurationChanged += OnDeviceConfigurationChanged;
        return;

        // Spawns the player on the "UI" map before adding listeners, because AddInputListeners
        // needs user.Player to exist.
        void SetupUser()
        {
            user.SpawnPlayer("UI");
            UpdateInfoPanel();
            UpdateControllerPanel();
            AddInputListeners();
        }
    }

    public void Join()
    {
        if (Joined)
        {
            PreviewCurrentSkin();
            return;
        }

        Joined = true;

        if (_user.TryGetTarget(out InputUser user))
            user.Join();

        // The first slot joins without the join sound.
        if (Index > 0)
            SoundManager.I.PlayerJoin();

        PreviewCurrentSkin();
        Refresh();

        OnJoin?.Invoke();
    }

    /// <summary>
    /// exiting forces the teardown even when not joined. It clears the user through SetUser(null)
    /// without calling user.Leave or playing the leave sound. A normal leave keeps the user
    /// attached but calls user.Leave and plays the sound.
    /// </summary>
    public void Leave(bool exiting = false)
    {
        if (!Joined && !exiting)
            return;

        Joined = false;

        if (exiting)
        {
            SetUser(null);
        }
        else
        {
            if (_user.TryGetTarget(out InputUser user))
                user.Leave();

            SoundManager.I.PlayerLeave();
        }

        // Panels are only refreshed while the coop screen is open, such as after a back press; a
        // Leave during Close skips it.
        if (_coopScreen.Opened)
            Refresh();

        OnLeave?.Invoke();
    }

    public void ToggleReady(bool enable, bool refresh = true)
    {
        // Setting the current value again is a no-op, so no sound, transition or event happens.
        if (Ready == enable)
            return;

        Ready = enable;

        SoundManager.I.PlayerConfirm(Ready);

        if (enable)
        {
            characterTitleText.alpha = 1f;
            
            // Plays the "Ready" state on layer index 4 of the preview's first animator, if the
            // preview has any animators.
            if (_currentPreviewObject && _currentPreviewObject.Animators.IsNullOrEmpty() == false)
            {
                Animator previewAnimator = _currentPreviewObject.Animators.First();
                if (previewAnimator)
                    previewAnimator.Play("Ready", 4);
            }
            
            // Skin cycling is locked while ready; the UILeft, UIRight and UIMove handlers also
            // return early while Ready is set.
            previousButton.Disable();
            nextButton.Disable();

            // The title pops while the controller panel's alpha transitions. Both coroutines run
            // together under the shared ready process.
            IEnumerator[] coroutines =
            {
                new TransitionLocalScale(characterTitleText.rectTransform, characterTitlePopCurve).GetTransition(),
                new TransitionCanvasGroupAlpha(controllerCanvasGroup, .1f, 1f, 0f, Curves.smooth).GetTransition()
            };

            _processManager.Run(_readySequenceProcess, coroutines);
        }
        else
        {
            previousButton.Enable();
            nextButton.Enable();

            // Reverse of the ready branch: the title text fades, and the last two values of the
            // canvas group transition are swapped.
            IEnumerator[] coroutines =
            {
                new TransitionTextAlpha(characterTitleText, .1f, 1f, 0f, Curves.smooth).GetTransition(),
                new TransitionCanvasGroupAlpha(controllerCanvasGroup, .1f, 0f, 1f, Curves.smooth).GetTransition()
            };

            _processManager.Run(_readySequenceProcess, coroutines);
        }

        if (refresh)
            Refresh();

        OnToggleReady.Invoke();
    }

    /// <summary>
    /// Builds the join prompt from the "press" and "to join" translations, which default to empty
    /// strings, and the sprite of a free device. The device is picked by how many joined users come
    /// before this slot.
    /// </summary>
    public void UpdateInfoPanel()
    {
        string pressTranslation = LocalizationManager.GetTranslationOrDefault("press", "");
        string toJoinTranslation = LocalizationManager.GetTranslationOrDefault("to join", "");
        // Offsets the slot index by the number of joined users, clamped at 0. For example, slot 2
        // with one joined user gives playerIndex 1, so it points at the second free device type.
        int playerIndex = Mathf.Max(0, Index - InputManager.I.Users.Count((KeyValuePair<int, InputUser> user) =>
            user.Value.Joined));

        var pcDeviceTypes = new List<PCDeviceType>();
        
        // Collects the distinct device types of devices not yet paired with any user, in
        // InputSystem.devices order.
        foreach (InputDevice device in InputSystem.devices)
        {
            if (InputManager.I.DevicePaired(device) == false)
                pcDeviceTypes.AddIfNotContains(PCInputService.GetPCDeviceType(device));
        }
        
        // When there are fewer free device types than playerIndex needs, the keyboard-and-mouse
        // prompt is shown.
        string controller = InputSpriteHandler.GetSpriteString(
            pcDeviceTypes.Count > playerIndex
                ? (int)pcDeviceTypes[playerIndex]
                : (int)PCDeviceType.Keyboard, "UIButtonRight", new InputSpriteConfig(string.Empty, "220", "0"));

        var stringBuilder = new StringBuilder();

        stringBuilder.Append(pressTranslation);
        stringBuilder.Append("<br>");
        stringBuilder.Append(controller);
        stringBuilder.Append("</line-height><br>");
        stringBuilder.Append(toJoinTranslation);

        infoPanelTitleText.text = stringBuilder.ToString();
    }

    /// <summary>
    /// Clears the player's actions before adding, then wires the five UI actions; it does nothing
    /// without a live user and a spawned player.
    /// </summary>
    private void AddInputListeners()
    {
        if (!_user.TryGetTarget(out InputUser user) || !user.Player)
            return;

        user.Player.Controls.ResetActions();
        user.Player.Controls.AddListener("UIButtonRight", OnSelectAction);
        user.Player.Controls.AddListener("UIButtonDown", OnBackAction);
        user.Player.Controls.AddListener("UILeft", OnLeftAction);
        user.Player.Controls.AddListener("UIRight", OnRightAction);
        user.Player.Controls.AddListener("UIMove", OnMoveAction);
    }

    /// <summary>
    /// Mirror of AddInputListeners, used before the slot switches users.
    /// </summary>
    private void RemoveInputListeners()
    {
        if (!_user.TryGetTarget(out InputUser user) || !user.Player)
            return;

        user.Player.Controls.RemoveListener("UIButtonRight", OnSelectAction);
        user.Player.Controls.RemoveListener("UIButtonDown", OnBackAction);
        user.Player.Controls.RemoveListener("UILeft", OnLeftAction);
        user.Player.Controls.RemoveListener("UIRight", OnRightAction);
        user.Player.Controls.RemoveListener("UIMove", OnMoveAction);
    }

    /// <summary>
    /// Order matters: XInputController and DualShockGamepad are both Gamepad types in the Input
    /// System, so the generic Gamepad branch must come last. A user holding a keyboard gets the
    /// keyboard icon first. With no match, the earlier text stays.
    /// </summary>
    private void UpdateControllerPanel()
    {
        if (!_user.TryGetTarget(out InputUser user))
            return;

        if (user.HasDevice<Keyboard>())
        {
            controllerTitleText.text = "<sprite name=\"Keyboard3\">";
            controllerTitleText.spriteAsset = _assets.KeyboardSprites;
        }
        else if (user.HasDevice<XInputController>())
        {
            controllerTitleText.text = "<sprite name=\"XboxController\">";
            controllerTitleText.spriteAsset = _assets.XboxControllerSprites;
        }
        else if (user.HasDevice<DualShockGamepad>())
        {
            controllerTitleText.text = "<sprite name=\"PlayStationController\">";
            controllerTitleText.spriteAsset = _assets.PlayStationControllerSprites;
        }
        else if (user.HasDevice<Gamepad>())
        {
            controllerTitleText.text = "<sprite name=\"UniversalController\">";
            controllerTitleText.spriteAsset = _assets.UniversalControllerSprites;
        }
    }

    private void Refresh()
    {
        // The controller panel follows Joined in both branches; the info and character panels are
        // mutually exclusive.
        controllerPanel.TrySetActive(Joined);

        if (Joined)
        {
            infoPanel.TrySetActive(false);
            characterPanel.TrySetActive(true);

            // The character title is visible only while the slot is ready.
            characterTitleText.enabled = Ready;
        }
        else
        {
            infoPanel.TrySetActive(true);
            characterPanel.TrySetActive(false);
        }
    }

    /// <summary>
    /// The skin choice lives on the user; the slot then re-reads it through PreviewCurrentSkin.
    /// </summary>
    private void SetPreviousSkin()
    {
        if (!_user.TryGetTarget(out InputUser user))
            return;

        SoundManager.I.ButtonClick(SoundManager.ButtonType.Select);
        user.SetPreviousSkin();
        PreviewCurrentSkin();
    }

    private void SetNextSkin()
    {
        if (!_user.TryGetTarget(out InputUser user))
            return;

        SoundManager.I.ButtonClick(SoundManager.ButtonType.Select);
        user.SetNextSkin();
        PreviewCurrentSkin();
    }

    /// <summary>
    /// Stores the skin reference, unlock state and timestamp before any loading, so the
    /// asynchronous callback can tell whether it is still the latest request.
    /// </summary>
    private void PreviewCurrentSkin()
    {
        if (!_user.TryGetTarget(out InputUser user))
            return;

        AssetReferenceT<GameObject> skinAssetReference = user.SkinAssetReference;
        bool skinAvailable = AssetManager.I.Assets.GetPlayerSkinData(skinAssetReference).Unlocked;
        float previewTime = Time.unscaledTime;

        SkinAssetReference = skinAssetReference;
        _skinAvailable = skinAvailable;
        _mostRecentSkinPreviewTime = previewTime;

        // If the preview already holds an object for this GUID, that object is reused and only the
        // lock state is applied.
        if (characterPreview.Show(skinAssetReference.AssetGUID))
        {
            _currentPreviewObject = characterPreview.Scene.Get(skinAssetReference.AssetGUID);
            UpdateSkinAvailability();
        }
        else
        {
            // Otherwise the old preview is hidden while the prefab loads.
            characterPreview.Hide();

            _coopScreen.LogLoadedAsset(skinAssetReference);
            AssetManager.LoadAsset<PawnSkin>(skinAssetReference, pawnSkinPrefab =>
            {
                // Drops stale loads. For example, after two quick "next" presses the first load's
                // callback sees a changed SkinAssetReference or timestamp and returns without
                // instantiating.
                if (skinAssetReference != SkinAssetReference || previewTime != _mostRecentSkinPreviewTime)
                    return;

                PawnSkin instancedSkin = Instantiate(pawnSkinPrefab);
                // Each slot's copy of the skin gets this slot's player texture.
                instancedSkin.SetTexture(_assets.GetPlayerSkinTexture(Index));

                _currentPreviewObject = GameUI.I.ConvertToPreviewObject(instancedSkin.gameObject);
                _currentPreviewObject.Initialize(characterPreview.Scene, previewOrientation);
                _currentPreviewObject.FindAnimators();

                Animator previewAnimator = _currentPreviewObject.Animators[0];
                // The animator uses unscaled time so the preview animates regardless of
                // Time.timeScale; Update(0) applies its first pose at once.
                previewAnimator.updateMode = AnimatorUpdateMode.UnscaledTime;
                previewAnimator.Update(0);

                AddPreview(_currentPreviewObject);
            });
        }

        return;

        void AddPreview(PreviewObject previewObject)
        {
            characterPreview.Add(skinAssetReference.AssetGUID, previewObject);
            UpdateSkinAvailability();
        }

        // An unlocked skin only hides the lock icon. A locked one shows the icon and sets the
        // colour and emission of every renderer to black through per-renderer property blocks,
        // leaving shared materials untouched.
        void UpdateSkinAvailability()
        {
            if (skinAvailable)
            {
                characterLockIcon.enabled = false;
                return;
            }

            characterLockIcon.enabled = true;

            foreach (Renderer skinRenderer in _currentPreviewObject.Renderers)
            {
                skinRenderer.GetPropertyBlock(_propertyBlock);
                _propertyBlock.SetColor(ShaderHash.COLOR, Color.black);
                _propertyBlock.SetColor(ShaderHash.EMISSION_COLOR, Color.black);
                skinRenderer.SetPropertyBlock(_propertyBlock);
            }
        }
    }

    private void OnSelectAction(CallbackContext context)
    {
        // Only the Performed phase counts, so one press acts once.
        if (context.phase != InputActionPhase.Performed)
            return;

        // The first press joins the slot; later presses ready up, and only when the previewed skin
        // is unlocked.
        if (!Joined)
        {
            Join();
            return;
        }

        if (_skinAvailable)
            ToggleReady(true);
    }

    private void OnBackAction(CallbackContext context)
    {
        if (context.phase != InputActionPhase.Performed)
            return;

        // Back first cancels a ready state; a second back removes the user from the InputManager,
        // exits the slot and asks the coop screen to resync its slots.
        if (Ready)
        {
            ToggleReady(false);
            return;
        }

        if (_user.TryGetTarget(out InputUser user))
            InputManager.I.RemoveUser(user.Index);

        Leave(true);
        _coopScreen.SyncUsers();
    }

    private void OnLeftAction(CallbackContext context)
    {
        // Ignored while ready, and only on Performed.
        if (Ready || context.phase != InputActionPhase.Performed)
            return;

        SetPreviousSkin();
        previousButton.Pop();
    }

    private void OnRightAction(CallbackContext context)
    {
        if (Ready || context.phase != InputActionPhase.Performed)
            return;

        SetNextSkin();
        nextButton.Pop();
    }

    /// <summary>
    /// Unlike the other handlers this one reads every phase, so the centred value that comes when
    /// the stick is released can re-arm _moveAvailable. For example, x at 0.5 steps to the next
    /// skin once and holding it does nothing more; dropping to 0.1 re-arms it.
    /// </summary>
    private void OnMoveAction(CallbackContext context)
    {
        if (Ready)
            return;

        Vector2 value = InputManager.ApplyDeadzone(context.action.ReadValue<Vector2>());

        if (value.x > _moveThreshold)
        {
            if (!_moveAvailable)
                return;

            _moveAvailable = false;
            SetNextSkin();
            nextButton.Pop();
        }
        else if (value.x < -_moveThreshold)
        {
            if (!_moveAvailable)
                return;

            _moveAvailable = false;
            SetPreviousSkin();
            previousButton.Pop();
        }
        else
            _moveAvailable = true;
    }

    /// <summary>
    /// A device change can change which devices are unpaired, so the join prompt is rebuilt.
    /// </summary>
    private void OnActiveDeviceChanged(InputDevice inputDevice)
    {
        UpdateInfoPanel();
    }

    /// <summary>
    /// Same as OnActiveDeviceChanged: the prompt depends on the current device set.
    /// </summary>
    private void OnDeviceConfigurationChanged(InputDevice inputDevice)
    {
        UpdateInfoPanel();
    }
}
