using InputManagement;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Pawns.Player
{
    /// <summary>
    /// Pawn movement driven by the player's input: the "Move" stick or keys move the player
    /// relative to the camera view, and "MoveToggle" sprints (held on keyboard, toggled by a
    /// gamepad stick press until the stick is released).
    /// </summary>
    public class PlayerMovement : PawnMovement
    {
        [Tooltip("Top speed and acceleration multiplier while sprinting")]
        [SerializeField] private float sprintMultiplier = 1.5f;

        private global::Player _player;
        private Vector2 _moveInput;
        private bool _sprintRequested;
        /// <summary>
        /// Whether this component set the sprint top speed, so it only resets what it set itself.
        /// </summary>
        private bool _sprintSpeedApplied;

        /// <summary>
        /// True while sprint is asked for and the player is moving on foot.
        /// </summary>
        public bool Sprinting => _sprintRequested && _moveInput != Vector2.zero && Pawn && !Pawn.State.Mounted;

        public override void Initialize(Pawn pawn)
        {
            base.Initialize(pawn);

            _player = pawn as global::Player;
            if (_player == null || !_player.Controls)
            {
                return;
            }

            // Removed first so a second Initialize does not subscribe twice.
            _player.Controls.RemoveListener(InputActions.Move, OnMoveAction);
            _player.Controls.RemoveListener(InputActions.MoveToggle, OnMoveToggleAction);
            _player.Controls.AddListener(InputActions.Move, OnMoveAction);
            _player.Controls.AddListener(InputActions.MoveToggle, OnMoveToggleAction);
        }

        public override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);

            UpdateSprintSpeed();

            if (_moveInput == Vector2.zero || Pawn.State.Frozen || Pawn.State.Teleporting)
            {
                return;
            }

            Vector3 localDirection = GetLocalDirection(_moveInput);
            if (localDirection == Vector3.zero)
            {
                return;
            }

            // A half-tilted stick moves at half acceleration.
            float speedMultiplier = Mathf.Clamp01(_moveInput.magnitude) * (Sprinting ? sprintMultiplier : 1f);
            MoveInDirection(localDirection, speedMultiplier);
        }

        /// <summary>
        /// Drops held movement and sprint, for when the controls are disabled and no release will
        /// arrive.
        /// </summary>
        public void ResetMove()
        {
            _moveInput = Vector2.zero;
            _sprintRequested = false;

            if (_sprintSpeedApplied)
            {
                _sprintSpeedApplied = false;
                ResetMaxVelocityMultiplier();
            }
        }

        private void OnMoveAction(InputAction.CallbackContext context)
        {
            bool gamepad = context.control != null && context.control.device is Gamepad;
            Vector2 value = context.phase == InputActionPhase.Canceled ? Vector2.zero : context.action.ReadValue<Vector2>();

            if (gamepad)
            {
                value = InputManager.ApplyDeadzone(value);
            }

            _moveInput = Vector2.ClampMagnitude(value, 1f);

            // A stick-press sprint lasts until the stick is let go.
            if (gamepad && _moveInput == Vector2.zero)
            {
                _sprintRequested = false;
            }
        }

        private void OnMoveToggleAction(InputAction.CallbackContext context)
        {
            if (context.control != null && context.control.device is Gamepad)
            {
                if (context.phase == InputActionPhase.Performed)
                {
                    _sprintRequested = !_sprintRequested;
                }

                return;
            }

            _sprintRequested = context.phase != InputActionPhase.Canceled;
        }

        /// <summary>
        /// Raises the top speed while sprinting. During an ability the ability owns the top speed,
        /// so it is left alone and applied again afterwards if the player still sprints.
        /// </summary>
        private void UpdateSprintSpeed()
        {
            if (Pawn.State.CombatBusy)
            {
                _sprintSpeedApplied = false;
                return;
            }

            bool sprinting = Sprinting;
            if (sprinting == _sprintSpeedApplied)
            {
                return;
            }

            _sprintSpeedApplied = sprinting;

            if (sprinting)
            {
                SetMaxVelocityMultiplier(sprintMultiplier);
            }
            else
            {
                ResetMaxVelocityMultiplier();
            }
        }

        /// <summary>
        /// Turns stick input into a direction in the player's local frame: up on the stick is the
        /// camera's forward laid flat on the ground under the player.
        /// </summary>
        private Vector3 GetLocalDirection(Vector2 input)
        {
            Vector3 up = transform.up;
            Quaternion view = _player && _player.CameraController ? _player.CameraController.Rotation : transform.rotation;

            Vector3 forward = Vector3.ProjectOnPlane(view * Vector3.forward, up);
            // A camera looking straight down has no flat forward; its up points the same way.
            if (forward.sqrMagnitude < 0.0001f)
            {
                forward = Vector3.ProjectOnPlane(view * Vector3.up, up);
            }

            forward.Normalize();
            Vector3 right = Vector3.Cross(up, forward);

            Vector3 localDirection = transform.InverseTransformDirection(forward * input.y + right * input.x);
            localDirection.y = 0f;

            return localDirection;
        }
    }
}
