/*
 * Runs one player's Cinemachine camera rig. Initialize wires in the managers, virtual cameras,
 * saved camera settings, the split-screen viewport and input and event listeners, so it must run
 * before Setup, which hooks screen events and picks the main-menu or free-look camera. Look input
 * from mouse, gamepad, scroll and shoulder buttons builds up in a look direction that OnUpdate
 * feeds to the free-look axes, while UpdateCamera eases a follow target toward the pawn or its
 * mount, ticks the brain by hand and caches the camera pose. A shared _looking flag controls
 * cursor lock and visibility and is changed by look input, screens and pause. Free-look lens and
 * orbit settings are applied after an optional cooldown and can be animated, and a timestamp lets
 * only the latest request win.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using Rennotra;
using Rennotra.ProcessManagement;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public sealed class PlayerCameraController : PawnComponent
{
    /// <summary>
    /// Scales raw mouse deltas in OnLookAction; scroll values are scaled by the next constant in
    /// OnScrollAction.
    /// </summary>
    private const float MouseSensitivityMultiplier = 0.05f;
    private const float ScrollSensitivityMultiplier = 0.02f;
    /// <summary>
    /// Seconds of scaled time that an animated free-look transition takes: the coroutine adds
    /// deltaTime / 0.5 to its progress each frame.
    /// </summary>
    private const float FreeLookSettingsTransitionDuration = 0.5f;

    /// <summary>
    /// Read straight from the free-look camera, so this is valid only after
    /// InitializeVirtualCameras has found a FreeLook entry.
    /// </summary>
    public float FreeLookValueX => _freeLook.m_XAxis.Value;
    public float FreeLookValueY => _freeLook.m_YAxis.Value;
    public Camera Camera { get; private set; }
    /// <summary>
    /// Snapshot of the rendered camera pose, taken in UpdateCamera after the brain has been
    /// updated.
    /// </summary>
    public Vector3 Position { get; private set; }
    public Quaternion Rotation { get; private set; }

    /// <summary>
    /// The brain is ticked through ManualUpdate in UpdateCamera, and ToggleCamera turns it on or
    /// off.
    /// </summary>
    [Space, SerializeField] private CinemachineBrain brain;
    [SerializeField]
    private Camera uiCamera;
    [Space, SerializeField]
    private float movementSmoothTime = 0.01f;
    [SerializeField]
    private float rotationSmoothSpeed = 5.0f;

    [Space, SerializeField]
    private Transform target;
    [SerializeField, Tooltip("Default free look settings")]
    private FreeLookSettingsRecord freeLookSettingsRecord;

    [Space]
    [SerializeField]
    private UberCamera uberCamera;

    [Space]
    [SerializeField]
    private PlayerVirtualCamera[] virtualCameras;

    /// <summary>
    /// Starts true, so a first ToggleCamera(true) does nothing and only ToggleCamera(false) acts.
    /// </summary>
    private bool _enabled = true;
    private Player _player;
    private GameManager _gameManager;
    private InputManagement.InputManager _inputManager;
    private ProcessManager _processManager;
    private Transform _cameraTransform;
    /// <summary>
    /// One layer per split-screen index, used for the rig's layer and to separate players in
    /// culling masks.
    /// </summary>
    private LayerMask[] _cameraLayers;

    /// <summary>
    /// True while mouse look is active. It locks and hides the cursor, lets mouse deltas through
    /// and suppresses shoulder-button turning.
    /// </summary>
    private bool _looking;

    /// <summary>
    /// x comes from mouse, gamepad or shoulder buttons and y from mouse, gamepad or scroll;
    /// OnUpdate turns it into axis input every frame.
    /// </summary>
    private Vector2 _lookDirection;
    private Vector3 _targetPosition;
    private Vector3 _currentPosition;
    private Vector3 _currentVelocity;
    private Quaternion _targetRotation;
    private Quaternion _currentRotation;

    public event Action OnUnPauseCameraBlendEnded;

    private CinemachineFreeLook _freeLook;
    private CinemachineVirtualCamera _fishing;
    /// <summary>
    /// Unscaled-time stamp of the latest SetFreeLookSettings call. ApplyFreeLookSettings drops any
    /// request that carries an older stamp.
    /// </summary>
    private float _mostRecentFreeLookSetTime;
    private CinemachineVirtualCamera _mapCamera;
    /// <summary>
    /// Culling mask saved before the map view takes over, restored when leaving it.
    /// </summary>
    private int _cullingMask;

    /// <summary>
    /// Named handles let the process manager kill a running transition or blend wait before another
    /// one starts.
    /// </summary>
    private readonly ProcessHandle _freeLookSettingsProcess = new("PlayerCameraController/FreeLookSettings");
    private readonly ProcessHandle _unPauseCameraBlendProcess = new("PlayerCameraController/UnPauseCameraBlend");

    private FreeLookSettingsRecord _currentFreeLookSettingsRecord;
    private FreeLookSettingsRecord _defaultFreeLookSettingsRecord;

    /// <summary>
    /// Waiting stands for released; HandleShoulderButtons treats Started or Performed as held.
    /// </summary>
    private InputActionPhase _leftShoulderPhase = InputActionPhase.Waiting;
    private InputActionPhase _rightShoulderPhase = InputActionPhase.Waiting;

    /// <summary>
    /// Where the cursor was when mouse look began, so it can be warped back there when look ends.
    /// </summary>
    private Vector2 _cursorPosition;

    private readonly Dictionary<PlayerCameraType, PlayerVirtualCamera> _virtualCameras = new();

    private void OnDestroy()
    {
        // Undoes the input, device, split-screen and event subscriptions made in Initialize. The
        // _player and _inputManager guards avoid touching references that Initialize sets.
        RemoveInputListeners();

        if (_player && _player.User.TryGetTarget(out InputManagement.InputUser inputUser))
        {
            inputUser.OnActiveDeviceChanged -= OnActiveDeviceChanged;
            inputUser.OnDeviceConfigurationChanged -= OnDeviceConfigurationChanged;
        }

        if (_inputManager)
        {
            _inputManager.OnSplitScreenUpdated -= OnSplitScreenUpdated;
        }

        _processManager.Kill(_unPauseCameraBlendProcess);

        // UpdateSplitScreen reparents the UI camera under the level, so it is no longer removed
        // along with this object and has to be destroyed here.
        Destroy(uiCamera.gameObject);

        EventManager.Events.OnSplitScreenPresetChange.RemoveListener(UpdateSplitScreen);
        EventManager.Events.OnGameUnPaused.RemoveListener(OnGameUnPaused);
        EventManager.Events.OnGamePaused.RemoveListener(OnGamePaused);
    }

    public override void Initialize(Pawn pawn)
    {
        base.Initialize(pawn);

        // The pawn must be a Player, because nearly every other method dereferences _player.
        _player = pawn as Player;
        _gameManager = GameManager.I;
        _inputManager = InputManagement.InputManager.I;
        _processManager = AssetManager.I.ProcessManager;
        Camera = _player.Input.camera;
        // Matches the clear colour to the fog so the area past the far clip plane blends into the
        // fog.
        Camera.backgroundColor = RenderSettings.fogColor;
        _cameraTransform = Camera.transform;
        _cameraLayers = AssetManager.I.Assets.CameraLayers;

        // Must run before the SetFreeLook calls below, because they write to _freeLook, which this
        // step assigns.
        InitializeVirtualCameras();

        // Places the rig as the sibling right after the player at world origin, rather than as its
        // child.
        transform.SetParent(_player.transform.parent);
        transform.SetSiblingIndex(_player.transform.GetSiblingIndex() + 1);
        transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);

        SetFreeLookDirectionX(SaveManager.I.Settings.CameraInvertX);
        SetFreeLookDirectionY(SaveManager.I.Settings.CameraInvertY);
        SetFreeLookSensitivity(SaveManager.I.Settings.CameraSensitivity);
        ToggleCameraShake(SaveManager.I.Settings.CameraShake);

        // Applies the saved preset now, and the listener below reapplies it whenever the preset
        // changes.
        UpdateSplitScreen(SaveManager.I.Settings.SplitScreenPreset);

        AddInputListeners();

        if (_player.User.TryGetTarget(out InputManagement.InputUser inputUser))
        {
            inputUser.OnActiveDeviceChanged += OnActiveDeviceChanged;
            inputUser.OnDeviceConfigurationChanged += OnDeviceConfigurationChanged;
        }

        _inputManager.OnSplitScreenUpdated += OnSplitScreenUpdated;

        EventManager.Events.OnCameraShakeToggle.AddListener(ToggleCameraShake);
        EventManager.Events.OnSplitScreenPresetChange.AddListener(UpdateSplitScreen);
        EventManager.Events.OnGameUnPaused.AddListener(OnGameUnPaused);
        EventManager.Events.OnGamePaused.AddListener(OnGamePaused);
        EventManager.Events.StartGameSequenceStarted.AddListener(SetCursor);
    }

    public override void Setup()
    {
        AddEvents();

        ResetMouseToggle();
        AlignWithPlayerBody();

        // With no game state yet, the main-menu camera is chosen but rendering stays off until
        // ToggleCamera(true).
        if (_gameManager.currentGameState is GameState.None)
        {
            SetCamera(PlayerCameraType.MainMenu);
            ToggleCamera(false);
            return;
        }

        SetCamera(PlayerCameraType.FreeLook);
        ToggleCamera(true);
    }

    /// <summary>
    /// The Player overload and the parameterless one fit events with different signatures and
    /// behave the same. Closing a screen restores mouse look only when toggle mode is on.
    /// </summary>
    public void OnScreenClosed(Player player)
    {
        _looking = SaveManager.I.Settings.MouseCameraToggle;

        SetCursor();
    }

    public void OnScreenOpen(Player player)
    {
        _looking = false;

        SetCursor();
    }

    public void OnScreenClosed()
    {
        _looking = SaveManager.I.Settings.MouseCameraToggle;

        SetCursor();
    }

    public void OnScreenOpen()
    {
        _looking = false;

        SetCursor();
    }

    public void ResetMouseToggle()
    {
        _looking = SaveManager.I.Settings.MouseCameraToggle;

        SetCursor();
    }

    /// <summary>
    /// Does nothing outside Gameplay. Mouse users get a locked, hidden cursor while looking and a
    /// free, visible one otherwise; without a mouse the cursor is unlocked and hidden.
    /// </summary>
    private void SetCursor()
    {
        if (GameManager.I.currentGameState is not GameState.Gameplay)
        {
            return;
        }

        if (_player.User.TryGetTarget(out InputManagement.InputUser inputUser) && inputUser.HasDevice<Mouse>())
        {
            Cursor.visible = !_looking;
            Cursor.lockState = _looking
                ? CursorLockMode.Locked
                : CursorLockMode.None;

            return;
        }

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = false;
    }

    public override void OnUpdate(float deltaTime)
    {
        HandleShoulderButtons();

        // Frame-rate scaled axis input: with a full stick x of 1 at 60 fps, 1 × 0.0167 × 5 ≈
        // 0.083.
        _freeLook.m_XAxis.m_InputAxisValue = _lookDirection.x * deltaTime * 5.0f;
        _freeLook.m_YAxis.m_InputAxisValue = _lookDirection.y * deltaTime * 5.0f;
    }


    public override void OnDeath()
    {
        // Clears any held look state and drops the screen hooks; Setup adds them back through
        // AddEvents.
        ResetLook();
        RemoveEvents();
    }

    public override void OnDespawn()
    {
        ResetLook();
        RemoveEvents();
    }

    private void AddEvents()
    {
        _player.PlayerCanvas.Screens.OnScreenOpen += OnScreenOpen;
        _player.PlayerCanvas.Screens.OnScreenClosed += OnScreenClosed;
        _player.PlayerCanvas.ActionPanel.RadialMenu.OnEnable += OnScreenOpen;
        _player.PlayerCanvas.ActionPanel.RadialMenu.OnDisable += OnScreenClosed;
    }

    private void RemoveEvents()
    {
        _player.PlayerCanvas.Screens.OnScreenOpen -= OnScreenOpen;
        _player.PlayerCanvas.Screens.OnScreenClosed -= OnScreenClosed;
        _player.PlayerCanvas.ActionPanel.RadialMenu.OnEnable -= OnScreenOpen;
        _player.PlayerCanvas.ActionPanel.RadialMenu.OnDisable -= OnScreenClosed;
    }

    public void UpdateCamera()
    {
        // The position falls back from the mount's skin to the pawn's skin to the pawn itself.
        // When mounted, the rotation follows the mount.
        if (Pawn.State.Mounted)
        {
            Mountable mountable = Pawn.CurrentMountable;

            _targetPosition = mountable.Skin
                ? mountable.Skin.transform.position
                : Pawn.Skin
                    ? Pawn.Skin.transform.position
                    : Pawn.transform.position;
            _targetRotation = mountable.transform.rotation;
        }
        else
        {
            _targetPosition = Pawn.Skin
                ? Pawn.Skin.transform.position
                : Pawn.transform.position;
            _targetRotation = Pawn.transform.rotation;
        }

        _currentPosition = movementSmoothTime > 0
            ? Vector3.SmoothDamp(_currentPosition, _targetPosition, ref _currentVelocity, movementSmoothTime)
            : _targetPosition;

        // Slerps from the target's current rotation, so each frame closes a fraction of the gap: 5
        // × 0.0167 ≈ 8% at 60 fps.
        _currentRotation = rotationSmoothSpeed > 0
            ? Quaternion.Slerp(target.rotation, _targetRotation, rotationSmoothSpeed * Time.deltaTime)
            : _targetRotation;

        target.SetPositionAndRotation(_currentPosition, _currentRotation);

        // The brain is ticked only after the target has moved, so this frame's camera pose
        // reflects this frame's target.
        brain.ManualUpdate();

        Position = _cameraTransform.position;
        Rotation = _cameraTransform.rotation;
    }

    public void ResetLook()
    {
        _looking = SaveManager.I.Settings.MouseCameraToggle;

        SetCursor();

        _lookDirection = Vector2.zero;

        _leftShoulderPhase = InputActionPhase.Waiting;
        _rightShoulderPhase = InputActionPhase.Waiting;

        // Also zeroes the axis input directly, so the camera does not keep spinning from the last
        // value until the next OnUpdate.
        _freeLook.m_XAxis.m_InputAxisValue = 0.0f;
        _freeLook.m_YAxis.m_InputAxisValue = 0.0f;
    }

    public void AlignWithPlayerBody()
    {
        _targetPosition = _player.transform.position;
        // Snaps the rig to the player's transform, then resets the orbit to X 0 and Y 1 and
        // updates the camera at once.
        transform.SetPositionAndRotation(_targetPosition, _player.transform.rotation);

        SetFreeLookValueX(0.0f);
        SetFreeLookValueY(1.0f);

        ResetLook();
        UpdateCamera();
    }

    /// <summary>
    /// Moves only the virtual camera whose type matches; an unknown type changes nothing.
    /// </summary>
    public void CameraOverride(PlayerCameraType type, Transform cameraPos)
    {
        foreach (KeyValuePair<PlayerCameraType, PlayerVirtualCamera> kvp in _virtualCameras)
        {
            if (kvp.Key == type)
            {
                kvp.Value.Camera.transform.position = cameraPos.position;
            }
        }
    }

    public void ToggleCamera(bool enable)
    {
        if (_enabled == enable)
        {
            return;
        }

        _enabled = enable;
        brain.enabled = enable;
        Camera.enabled = enable;
    }

    /// <summary>
    /// Exactly one camera, the matching one, stays enabled. UpdateCamera runs at once so the switch
    /// applies without waiting a frame.
    /// </summary>
    public void SetCamera(PlayerCameraType type)
    {
        foreach (KeyValuePair<PlayerCameraType, PlayerVirtualCamera> kvp in _virtualCameras)
        {
            kvp.Value.Toggle(kvp.Key == type);
        }

        UpdateCamera();
    }

    private void SetFreeLookValueX(float value)
    {
        _freeLook.m_XAxis.Value = value;
    }

    private void SetFreeLookValueY(float value)
    {
        _freeLook.m_YAxis.Value = value;
    }

    public void SetFreeLookDirectionX(bool inverted)
    {
        _freeLook.m_XAxis.m_InvertInput = inverted;
    }

    public void SetFreeLookDirectionY(bool inverted)
    {
        _freeLook.m_YAxis.m_InvertInput = inverted;
    }

    public void SetFreeLookSensitivity(Vector2 sensitivity)
    {
        _freeLook.m_XAxis.m_MaxSpeed = sensitivity.x;
        _freeLook.m_YAxis.m_MaxSpeed = sensitivity.y;
    }

    /// <summary>
    /// Ignored when there is no record or no free-look camera. With a positive cooldown, the
    /// coroutine waits in scaled time and then skips a record that is already current.
    /// </summary>
    public void SetFreeLookSettings(FreeLookSettingsRecord settingsRecord, float cooldown = 0.2f, bool animate = true)
    {
        if (!settingsRecord || !_freeLook)
        {
            return;
        }

        float setTime = Time.unscaledTime;
        // Example: record A at 0.0 s and B at 0.1 s, both with cooldown 0.2. A's coroutine fires
        // at 0.2 s but its stamp is stale, so only B applies, at 0.3 s.
        _mostRecentFreeLookSetTime = setTime;

        if (cooldown <= 0f)
        {
            ApplyFreeLookSettings(setTime, settingsRecord, animate);
            return;
        }

        StartCoroutine(CoroutineCooldown());
        return;

        IEnumerator CoroutineCooldown()
        {
            yield return new WaitForSeconds(cooldown);

            if (_currentFreeLookSettingsRecord == settingsRecord)
            {
                yield break;
            }

            ApplyFreeLookSettings(setTime, settingsRecord, animate);
        }
    }

    public void SetDefaultFreeLookSettings()
    {
        // Uses the default 0.2 s cooldown with animation, so even the first default settings
        // arrive after a short delay.
        SetFreeLookSettings(_defaultFreeLookSettingsRecord);
    }

    public void ToggleCameraShake(bool enable)
    {
    }

    public void UpdateSplitScreen(int preset)
    {
        // A user that is no longer reachable counts as split-screen index 0.
        int splitScreenIndex = _player.User.TryGetTarget(out InputManagement.InputUser user)
            ? user.SplitScreenIndex
            : 0;

        LayerMask cameraLayer = _cameraLayers[splitScreenIndex];

        gameObject.SetLayerRecursive(cameraLayer);

        // The rect depends on the preset, the level's player count and this player's index, and
        // both cameras share it.
        Rect cameraRect = SplitScreenLayout.GetRect(preset, LevelManager.I.CurrentLevel.PlayerCount, splitScreenIndex);

        Camera.rect = uiCamera.rect = cameraRect;

        uiCamera.transform.SetParent(LevelManager.I.CurrentLevel.transform);
        // Each player's UI camera sits at x 1000 and y 1000 times its index, so index 2 is at
        // (1000, 2000, 0).
        uiCamera.transform.localPosition = new Vector3(
            1000f,
            1000 * splitScreenIndex);

        SetPlayerLayerflag(cameraLayer);
    }

    private void SetPlayerLayerflag(LayerMask cameraLayerMask)
    {
        // Clears every split-screen layer from the culling mask, then adds only this player's.
        // With layers A and B, player 1 ends up seeing B but not A.
        for (int i = 0; i < _cameraLayers.Length; i++)
        {
            Camera.cullingMask &= ~(int)_cameraLayers[i];
        }

        Camera.cullingMask |= cameraLayerMask;
    }

    private void OnGamePaused()
    {
        // Drops mouse look. The cursor changes only for users with a mouse, and SetCursor acts
        // only during Gameplay.
        _looking = false;

        if (!_player.User.TryGetTarget(out InputManagement.InputUser user) || !user.HasDevice<Mouse>())
        {
            return;
        }

        Cursor.visible = !_looking;

        SetCursor();
    }

    private void OnGameUnPaused()
    {
        // The blend is captured before anything else changes. If one is running, the event is
        // raised after its full duration rather than the time left.
        CinemachineBlend blend = brain.ActiveBlend;

        _looking = SaveManager.I.Settings.MouseCameraToggle;

        if (_player.User.TryGetTarget(out InputManagement.InputUser user) && user.HasDevice<Mouse>())
        {
            Cursor.visible = !_looking;

            SetCursor();
        }

        if (blend == null)
        {
            return;
        }

        // Killing the earlier wait means that after repeated unpauses only the latest wait raises
        // OnUnPauseCameraBlendEnded.
        _processManager.Kill(_unPauseCameraBlendProcess);
        _processManager.Run(_unPauseCameraBlendProcess,
            Coroutine(),
            null,
            null);
        return;

        IEnumerator Coroutine()
        {
            yield return new WaitForSeconds(blend.Duration);

            OnUnPauseCameraBlendEnded?.Invoke();
        }
    }

    public float GetBlendDuration(string fromCameraName, string toCameraName)
    {
        // Looks up the brain's custom blend between the two named cameras and returns its time in
        // seconds.
        CinemachineBlendDefinition blendDefinition = brain.m_CustomBlends.GetBlendForVirtualCameras(fromCameraName, toCameraName, default(CinemachineBlendDefinition));

        if (blendDefinition.Equals(null))
        {
            throw new Exception("Blend from " + fromCameraName + " to " + toCameraName + " does not exist");
        }

        return blendDefinition.m_Time;
    }

    private void InitializeVirtualCameras()
    {
        foreach (PlayerVirtualCamera playerVirtualCamera in virtualCameras)
        {
            _virtualCameras.Add(playerVirtualCamera.Type, playerVirtualCamera);

            switch (playerVirtualCamera.Type)
            {
                case PlayerCameraType.FreeLook:
                    _freeLook = playerVirtualCamera.Camera as CinemachineFreeLook;
                    // The far clip plane equals the fog end distance, so nothing past the fog is
                    // drawn; the fishing camera gets the same treatment.
                    _freeLook.m_Lens.FarClipPlane = RenderSettings.fogEndDistance;

                    // A level's own settings record wins over the serialized fallback.
                    _defaultFreeLookSettingsRecord = _player.Level.FreeLookSettingsRecord != null
                        ? _player.Level.FreeLookSettingsRecord
                        : freeLookSettingsRecord;

                    SetDefaultFreeLookSettings();

                    break;
                case PlayerCameraType.Fishing:
                    _fishing = playerVirtualCamera.Camera as CinemachineVirtualCamera;
                    _fishing.m_Lens.FarClipPlane = RenderSettings.fogEndDistance;

                    break;
                case PlayerCameraType.LevelMap:
                    _mapCamera = playerVirtualCamera.Camera as CinemachineVirtualCamera;
                    break;
                case PlayerCameraType.None:
                case PlayerCameraType.MainMenu:
                case PlayerCameraType.Watch:
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Runs only while mouse look is off. Holding both shoulders cancels out, right turns +1 and
    /// left turns -1. Gamepad look sets _looking while the stick is held, so this does not
    /// overwrite stick x then.
    /// </summary>
    private void HandleShoulderButtons()
    {
        if (_looking)
        {
            return;
        }

        bool leftShoulderPressed = _leftShoulderPhase is InputActionPhase.Started or InputActionPhase.Performed;
        bool rightShoulderPressed = _rightShoulderPhase is InputActionPhase.Started or InputActionPhase.Performed;

        if (leftShoulderPressed && rightShoulderPressed)
        {
            _lookDirection.x = 0.0f;
        }
        else if (rightShoulderPressed)
        {
            _lookDirection.x = 1.0f;
        }
        else if (leftShoulderPressed)
        {
            _lookDirection.x = -1.0f;
        }
        else
        {
            _lookDirection.x = 0.0f;
        }
    }

    private void ApplyFreeLookSettings(float setTime, FreeLookSettingsRecord settingsRecord, bool animate)
    {
        // A stamp that differs from the latest one marks a superseded request, which is dropped.
        if (_mostRecentFreeLookSetTime != setTime)
        {
            return;
        }

        _currentFreeLookSettingsRecord = settingsRecord;

        int playerCount = _player.Level.PlayerCount;

        // Captures the current lens and the three orbits (0 top, 1 middle, 2 bottom) as start
        // values, so a transition starts from wherever a previous one left off.
        float startFOV = _freeLook.m_Lens.FieldOfView;
        float startTopRigHeight = _freeLook.m_Orbits[0].m_Height;
        float startTopRigRadius = _freeLook.m_Orbits[0].m_Radius;
        float startMiddleRigHeight = _freeLook.m_Orbits[1].m_Height;
        float startMiddleRigRadius = _freeLook.m_Orbits[1].m_Radius;
        float startBottomRigHeight = _freeLook.m_Orbits[2].m_Height;
        float startBottomRigRadius = _freeLook.m_Orbits[2].m_Radius;

        // Target values come from the record for the level's player count, so split-screen counts
        // can use different framing.
        float endFOV = _currentFreeLookSettingsRecord.GetFOV(playerCount);
        float endTopRigHeight = _currentFreeLookSettingsRecord.GetTopRigHeight(playerCount);
        float endTopRigRadius = _currentFreeLookSettingsRecord.GetTopRigRadius(playerCount);
        float endMiddleRigHeight = _currentFreeLookSettingsRecord.GetMiddleRigHeight(playerCount);
        float endMiddleRigRadius = _currentFreeLookSettingsRecord.GetMiddleRigRadius(playerCount);
        float endBottomRigHeight = _currentFreeLookSettingsRecord.GetBottomRigHeight(playerCount);
        float endBottomRigRadius = _currentFreeLookSettingsRecord.GetBottomRigRadius(playerCount);

        if (!animate)
        {
            // An instant apply first kills any running transition, which could otherwise overwrite
            // the end values on its next frame.
            _processManager.Kill(_freeLookSettingsProcess);
            ApplySettings();

            return;
        }

        _processManager.Run(_freeLookSettingsProcess,
            Coroutine(),
            null,
            null);

        return;

        IEnumerator Coroutine()
        {
            float t = 0f;

            while (t < 1)
            {
                // At 60 fps, t grows by about 0.033 per frame, reaching 1 after about 30 frames.
                // Mathf.Lerp clamps its factor, so values past 1 do not overshoot.
                t += Time.deltaTime / FreeLookSettingsTransitionDuration;
                ApplySettings(Curves.smooth.Evaluate(t));

                yield return null;
            }
        }

        void ApplySettings(float t = 1f)
        {
            _freeLook.m_Lens.FieldOfView = Mathf.Lerp(startFOV, endFOV, t);

            _freeLook.m_Orbits[0].m_Height = Mathf.Lerp(startTopRigHeight, endTopRigHeight, t);
            _freeLook.m_Orbits[0].m_Radius = Mathf.Lerp(startTopRigRadius, endTopRigRadius, t);

            _freeLook.m_Orbits[1].m_Height = Mathf.Lerp(startMiddleRigHeight, endMiddleRigHeight, t);
            _freeLook.m_Orbits[1].m_Radius = Mathf.Lerp(startMiddleRigRadius, endMiddleRigRadius, t);

            _freeLook.m_Orbits[2].m_Height = Mathf.Lerp(startBottomRigHeight, endBottomRigHeight, t);
            _freeLook.m_Orbits[2].m_Radius = Mathf.Lerp(startBottomRigRadius, endBottomRigRadius, t);
        }
    }

    private void OnActiveDeviceChanged(InputDevice inputDevice)
    {
        // A device change resets the vertical orbit position to 1, and the same reset follows a
        // configuration change below.
        SetFreeLookValueY(1.0f);
    }

    private void OnDeviceConfigurationChanged(InputDevice inputDevice)
    {
        SetFreeLookValueY(1.0f);
    }

    private void OnSplitScreenUpdated()
    {
        if (!_currentFreeLookSettingsRecord)
        {
            return;
        }

        // Reapplies the current record instantly with the current stamp, so the stamp check passes
        // and the values are rebuilt for the new player count.
        ApplyFreeLookSettings(
            _mostRecentFreeLookSetTime,
            _currentFreeLookSettingsRecord,
            false);
    }

    private void AddInputListeners()
    {
        if (!_player)
        {
            return;
        }

        // Action names must match the player's control map; RemoveInputListeners unhooks the same
        // five.
        _player.Controls.AddListener("Scroll", OnScrollAction);
        _player.Controls.AddListener("Look", OnLookAction);
        _player.Controls.AddListener("LookToggle", OnLookToggleAction);
        _player.Controls.AddListener("LeftShoulder", OnLeftShoulderAction);
        _player.Controls.AddListener("RightShoulder", OnRightShoulderAction);
    }

    private void RemoveInputListeners()
    {
        if (!_player)
        {
            return;
        }

        _player.Controls.RemoveListener("Scroll", OnScrollAction);
        _player.Controls.RemoveListener("Look", OnLookAction);
        _player.Controls.RemoveListener("LookToggle", OnLookToggleAction);
        _player.Controls.RemoveListener("LeftShoulder", OnLeftShoulderAction);
        _player.Controls.RemoveListener("RightShoulder", OnRightShoulderAction);
    }

    private void OnScrollAction(InputAction.CallbackContext context)
    {
        if (_gameManager.paused)
        {
            return;
        }

        // Stores a scaled y for OnUpdate: a raw scroll of 120 becomes 2.4.
        _lookDirection.y = context.action.ReadValue<float>() * ScrollSensitivityMultiplier;
    }

    private void OnLookAction(InputAction.CallbackContext context)
    {
        if (_gameManager.paused)
        {
            return;
        }

        InputDevice inputDevice = context.control.device;

        if (inputDevice is Gamepad)
        {
            // For a gamepad, looking lasts from the stick's first callback until Canceled, and the
            // stick value passes through the deadzone.
            _looking = context.phase != InputActionPhase.Canceled;
            
            _lookDirection = InputManagement.InputManager.ApplyDeadzone(context.action.ReadValue<Vector2>());
        }

        // Mouse deltas count only while mouse look is on, scaled by 0.05.
        if (inputDevice is Mouse && _looking)
        {
            _lookDirection = context.action.ReadValue<Vector2>() * MouseSensitivityMultiplier;
        }
    }

    private void OnLookToggleAction(InputAction.CallbackContext context)
    {
        if (_gameManager.paused)
        {
            return;
        }

        // Only mouse buttons drive this toggle. Toggle mode flips the flag on each callback, while
        // hold mode looks until Canceled.
        if (context.control.device is not Mouse)
        {
            return;
        }

        if (SaveManager.I.Settings.MouseCameraToggle)
        {
            _looking = !_looking;
        }
        else
        {
            _looking = context.phase != InputActionPhase.Canceled;
        }

        bool leftShoulderPressed = _leftShoulderPhase is InputActionPhase.Started or InputActionPhase.Performed;
        bool rightShoulderPressed = _rightShoulderPhase is InputActionPhase.Started or InputActionPhase.Performed;

        // Clears horizontal look on release unless a shoulder button is still turning the camera.
        if (!_looking && !leftShoulderPressed && !rightShoulderPressed)
        {
            _lookDirection.x = 0.0f;
        }

        // The cursor position is saved when the press starts and restored when look ends, and
        // vertical look is cleared then.
        if (context.phase is InputActionPhase.Started)
        {
            _cursorPosition = Mouse.current.position.ReadValue();
        }

        SetCursor();

        if (!_looking)
        {
            Mouse.current.WarpCursorPosition(_cursorPosition);
            _lookDirection.y = 0;
        }
    }

    private void OnLeftShoulderAction(InputAction.CallbackContext context)
    {
        if (_gameManager.paused)
        {
            return;
        }

        // Shoulder actions only record their phase; HandleShoulderButtons turns it into horizontal
        // look each frame.
        _leftShoulderPhase = context.phase;
    }

    private void OnRightShoulderAction(InputAction.CallbackContext context)
    {
        if (_gameManager.paused)
        {
            return;
        }

        _rightShoulderPhase = context.phase;
    }

    public PlayerVirtualCamera GetCamera(PlayerCameraType type)
    {
        // The dictionary indexer throws KeyNotFoundException for a type that was not configured.
        return _virtualCameras[type];
    }

    public void SetBrainUpOverride(Transform upOverride)
    {
        brain.m_WorldUpOverride = upOverride;
    }

    public void SwitchToLevelMapCamera()
    {
        // Follows and looks at this player's map target, limits culling to the map view and
        // disables uberCamera before activating the map camera.
        Transform cameraTarget = _player.Level.Map.CameraTargets[_player].Transform;
        _mapCamera.Follow = cameraTarget;
        _mapCamera.LookAt = cameraTarget;

        SwitchToMapCullingMask();

        uberCamera.enabled = false;

        SetCamera(PlayerCameraType.LevelMap);
    }

    public void SwitchFromLevelMapCamera()
    {
        // Reverses the map switch and returns to the free-look camera.
        SwitchFromMapCullingMask();

        uberCamera.enabled = true;

        SetCamera(PlayerCameraType.FreeLook);
    }

    private void SwitchToMapCullingMask()
    {
        // Saves the full mask, then builds one that holds only the UI-preview layer and this
        // player's split-screen layer; LayermaskToLayer turns each mask back into a layer index
        // for the shift.
        _cullingMask = Camera.cullingMask;

        int cullingMask = 0;
        cullingMask |= 1 << AssetManager.I.Assets.Layers.uiPreview.LayermaskToLayer();
        cullingMask |= 1 << GetPlayerLayerFlag().LayermaskToLayer();

        Camera.cullingMask = cullingMask;
    }

    private void SwitchFromMapCullingMask()
    {
        Camera.cullingMask = _cullingMask;

        // Reapplying the player layer after the restore keeps the mask consistent with the current
        // split-screen index.
        SetPlayerLayerflag(GetPlayerLayerFlag());
    }

    private LayerMask GetPlayerLayerFlag()
    {
        // Uses the same index fallback as UpdateSplitScreen, so both pick the same layer.
        int splitScreenIndex = _player.User.TryGetTarget(out InputManagement.InputUser user)
            ? user.SplitScreenIndex
            : 0;

        return _cameraLayers[splitScreenIndex];
    }
}
