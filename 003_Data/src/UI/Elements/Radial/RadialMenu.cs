using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace UI.Elements.Radial
{
    /// <summary>
    /// Action wheel of one player. While enabled the move stick points at a slot, and the pointed
    /// slot stays selected when the stick is let go; disabling can press it. Move input goes to the
    /// wheel alone while it is open, so the player stands still.
    /// </summary>
    public class RadialMenu : MonoBehaviour
    {
        /// <summary>
        /// Above the gameplay listeners, which are then skipped for the move action.
        /// </summary>
        private const int MoveListenerPriority = 10;

        /// <summary>
        /// Stick tilt needed to point at a slot.
        /// </summary>
        private const float SelectThreshold = 0.5f;

        [SerializeField]
        private RadialMenuSlot[] slots = Array.Empty<RadialMenuSlot>();

        private bool _initialized;
        private bool _enabled;
        private RadialMenuSlot _selectedSlot;

        /// <summary>
        /// Raised when the wheel opens.
        /// </summary>
        public event Action OnEnable;

        /// <summary>
        /// Raised when the wheel closes.
        /// </summary>
        public event Action OnDisable;

        public Player TargetPlayer { get; private set; }

        public RadialMenuSlot SelectedSlot => _selectedSlot;

        /// <summary>
        /// The slots are set up on the first call only, so their own listeners are added once.
        /// </summary>
        public void Initialize(Player player)
        {
            TargetPlayer = player;

            if (_initialized)
                return;

            _initialized = true;

            foreach (RadialMenuSlot slot in slots)
                slot.Initialize(this);
        }

        public void Enable()
        {
            if (_enabled)
                return;

            _enabled = true;
            SelectSlot(null);

            if (TargetPlayer)
            {
                TargetPlayer.PlayerMovement.ResetMove();
                TargetPlayer.Controls.AddListener("Move", OnMoveAction, MoveListenerPriority);
            }

            OnEnable?.Invoke();
        }

        /// <summary>
        /// Presses the selected slot first when asked to; a wheel already closed does nothing.
        /// </summary>
        public void Disable(bool pressSelectedSlot = true)
        {
            if (!_enabled)
                return;

            _enabled = false;

            if (TargetPlayer)
                TargetPlayer.Controls.RemoveListener("Move", OnMoveAction, MoveListenerPriority);

            RadialMenuSlot pressed = pressSelectedSlot ? _selectedSlot : null;
            SelectSlot(null);

            OnDisable?.Invoke();

            if (pressed)
                pressed.Press();
        }

        private void OnMoveAction(InputAction.CallbackContext context)
        {
            Vector2 direction = InputManagement.InputManager.ApplyDeadzone(context.action.ReadValue<Vector2>());

            if (direction.magnitude < SelectThreshold)
                return;

            SelectSlot(GetSlot(direction));
        }

        /// <summary>
        /// The slot whose direction from the centre is nearest to the given one.
        /// </summary>
        private RadialMenuSlot GetSlot(Vector2 direction)
        {
            RadialMenuSlot nearest = null;
            float nearestAlignment = float.MinValue;

            for (int i = 0; i < slots.Length; i++)
            {
                // The slot directions are unit length, so the largest dot product is the smallest
                // angle.
                Vector2 slotDirection = GetSlotDirection(i);
                float alignment = direction.x * slotDirection.x + direction.y * slotDirection.y;

                if (alignment > nearestAlignment)
                {
                    nearest = slots[i];
                    nearestAlignment = alignment;
                }
            }

            return nearest;
        }

        /// <summary>
        /// A slot placed at the centre falls back to even spacing clockwise from the top.
        /// </summary>
        private Vector2 GetSlotDirection(int index)
        {
            Vector2 position = slots[index].transform.localPosition;

            if (position.sqrMagnitude > 0.0001f)
                return position / position.magnitude;

            float angle = (90f - 360f / slots.Length * index) * Mathf.Deg2Rad;
            return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
        }

        private void SelectSlot(RadialMenuSlot slot)
        {
            if (_selectedSlot == slot)
                return;

            if (_selectedSlot)
                _selectedSlot.Deselect();

            _selectedSlot = slot;

            if (!_selectedSlot)
                return;

            _selectedSlot.Select();
            SoundManager.I.RadialMenu(0);
        }
    }
}
