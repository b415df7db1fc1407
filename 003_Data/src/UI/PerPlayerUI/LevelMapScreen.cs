/*
 * A per-player map view. Initialize takes the map from the player's level, so it must run before
 * Open. Open registers the player as a map viewer, switches to the map camera and hides the
 * resource panel in single-player games. It then writes move, scroll and look input into the
 * player's entry in CameraTargets. Close reverses these steps and sends OnLevelMapClosed; both
 * Open and Close return early when already in the requested state.
 */
using InputManagement;
using UnityEngine;
using UnityEngine.InputSystem;
using World.LevelMap;
using I2.Loc;

namespace UI.PerPlayerUI
{
  public class LevelMapScreen : PlayerScreen
  {
    private global::World.LevelMap.LevelMap _levelMap;
    /// <summary>
    /// The last phase of the move action, used to restore stick or key movement after a mouse drag
    /// ends.
    /// </summary>
    private InputActionPhase _movePhase = InputActionPhase.Waiting;

    /// <summary>
    /// Scales deadzoned move input: a full stick to the right, (1, 0), becomes MovementInput (200,
    /// 0).
    /// </summary>
    private const float MapRotateSpeed = 200f;
    private const float ZoomControlSpeed = 30f;
    private const float ZoomSpeed = 30f;
    private const float MouseMapRotateSpeed = 50f;
    private const float ScrollSensitivityMultiplier = 0.1f;

    private bool _looking = false;
    private Vector2 _moveInput;
    
    [SerializeField] private Localize navigateText;
    [SerializeField] private Localize closeText;
    [SerializeField] private Localize zoomText;
    
    public override void Initialize(Player player)
    {
      _levelMap = player.Level.Map;

      base.Initialize(player);
    }

    public override void Open(bool animate = true)
    {
      if (Opened)
        return;

      base.Open(animate);

      // The resource panel is only hidden with at most one player.
      if(LevelManager.I.CurrentLevel.PlayerCount <= 1)
        GameUI.I.ResourcePanel.Hide();

      _levelMap.AddViewer(Player);

      Player.PlayerCanvas.HidableContent.Hide(false);
      Player.CameraController.SwitchToLevelMapCamera();

      SetupControlTexts();
      AddMapControls();
      
      EventManager.Events.OnLevelMapOpened.Invoke(Player);
    }



    public override void Close(bool animate = true)
    {
      // Guards against removing the viewer twice or sending OnLevelMapClosed for a closed map.
      if (!Opened)
        return;

      Player.PlayerCanvas.HidableContent.Show();
      
      if(LevelManager.I.CurrentLevel.PlayerCount <= 1)
        GameUI.I.ResourcePanel.Show();

      base.Close(animate);

      // Cleared so a mouse look held at close time does not carry into the next Open.
      _looking = false;

      _levelMap.RemoveViewer(Player);

      if (Player.User.TryGetTarget(out var user)) user.SetActionMap("Player");

      Player.CameraController.SwitchFromLevelMapCamera();

      RemoveMapControls();
      
      EventManager.Events.OnLevelMapClosed.Invoke(Player);
    }

    private void SetupControlTexts()
    {
      if (!Player.User.TryGetTarget(out var user)) return;
      
      navigateText.TermPrefix = InputSpriteHandler.GetSpriteString(user, "Move") + " ";
      navigateText.SetTerm("navigate");
      closeText.TermPrefix = InputSpriteHandler.GetSpriteString(user, "UIButtonDown") + " ";
      closeText.SetTerm("close");
      zoomText.TermPrefix = InputSpriteHandler.GetSpriteString(user, "UIScroll") + " ";
      zoomText.SetTerm("zoom");
    }

    private void AddMapControls()
    {
      Player.Controls.ResetActions();
      Player.Controls.AddListener("UIMove", OnMoveAction, 1);
      Player.Controls.AddListener("UIScroll", OnScrollAction,
        0);
      Player.Controls.AddListener("UILook", OnLookAction, 0);
      Player.Controls.AddListener("UILookToggle", OnLookToggleAction, 0);
      Player.Controls.AddListener("UIButtonDown", OnBackButton, 0);
      // The back button and the map button both close the map.
      Player.Controls.AddListener("UIMap", OnBackButton, 0);
    }

    private void RemoveMapControls()
    {
      Player.Controls.RemoveListener("UIMove", OnMoveAction, 1);
      Player.Controls.RemoveListener("UIScroll", OnScrollAction,
        0);
      Player.Controls.RemoveListener("UILook", OnLookAction, 0);
      Player.Controls.RemoveListener("UILookToggle", OnLookToggleAction, 0);
      Player.Controls.RemoveListener("UIButtonDown", OnBackButton, 0);
      Player.Controls.RemoveListener("UIMap", OnBackButton, 0);
    }

    public void OnPairingScreenOpen()
    {
      GameUI.I.OpenScreen(GameScreenType.Gameplay);
      Player.PlayerCanvas.PauseModule.AddListener();
    }

    private void OnMoveAction(InputAction.CallbackContext context)
    {
      _movePhase = context.phase;
      var moveAction = context.action;
      _moveInput = InputManager.ApplyDeadzone(moveAction.ReadValue<Vector2>()) * MapRotateSpeed;
      _levelMap.CameraTargets[Player].MovementInput = _moveInput;
    }

    private void OnScrollAction(InputAction.CallbackContext context)
    {
      // A scroll value of 10 gives 10 × 0.1 = 1, then 1 × 30 = 30 as the zoom input.
      float scrollValue = context.action.ReadValue<float>() *
                          ScrollSensitivityMultiplier;
      float zoomSpeed = scrollValue * ZoomSpeed;

      // ZoomSpeed always gets the constant; only ZoomInput carries the scaled scroll.
      _levelMap.CameraTargets[Player].ZoomSpeed = ZoomSpeed;
      _levelMap.CameraTargets[Player].ZoomInput = zoomSpeed;
    }

    private void OnLookAction(InputAction.CallbackContext context)
    {
      var device = context.control.device;
      if (device is Gamepad gamepad)
      {
        // Only the stick's y axis zooms: full up gives 1 × 30 = 30.
        float zoomSpeed = InputManager.ApplyDeadzone(context.action.ReadValue<Vector2>()).y *
                          ZoomControlSpeed;

        _levelMap.CameraTargets[Player].ZoomSpeed = ZoomSpeed;
        _levelMap.CameraTargets[Player].ZoomInput = zoomSpeed;
      }

      if (device is Mouse mouse)
      {
        // Mouse deltas move the map only while the look toggle is held; a delta of (2, -1) gives
        // (100, -50).
        if (_looking)
        {
          Vector2 moveInput = context.action.ReadValue<Vector2>() * MouseMapRotateSpeed;
          _levelMap.CameraTargets[Player].MovementInput = moveInput;
        }
      }
    }

    private void OnLookToggleAction(InputAction.CallbackContext context)
    {
      if (context.control.device is Gamepad) return;
      // Any phase but Canceled counts as looking; gamepads were filtered out above.
      _looking = !(context.phase == InputActionPhase.Canceled);

      if (_looking) return;
      // When the drag ends, movement falls back to the held move input if the move action is
      // Started or Performed, and to zero otherwise, so the map stops.
      _levelMap.CameraTargets[Player].MovementInput =
        _movePhase is InputActionPhase.Started or InputActionPhase.Performed ? _moveInput : Vector2.zero;
    }

    private void OnBackButton(InputAction.CallbackContext context)
    {
      // The map closes when the button is released.
      if (context.phase != InputActionPhase.Canceled) return;

      Close(true);
    }
  }
}
