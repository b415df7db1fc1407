// Stand-in for UnityEngine.UI.Selectable (uGUI): interactable flag, navigation, selection through the event system.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
    {
        static readonly List<Selectable> enabledSelectables = new List<Selectable>();

        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private Graphic m_TargetGraphic;
        [SerializeField] private bool m_Interactable = true;

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }

        /// <summary>Turning it off while this object is the current selection clears the selection.</summary>
        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                var system = EventSystem.current;
                if (!value && system != null && system.currentSelectedGameObject == gameObject && !system.alreadySelecting)
                    system.SetSelectedGameObject(null);
            }
        }

        /// <summary>
        /// Only the flag counts here. In uGUI, a parent CanvasGroup with interactable off also
        /// makes this return false.
        /// </summary>
        public virtual bool IsInteractable() => m_Interactable;

        protected override void Awake()
        {
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!enabledSelectables.Contains(this)) enabledSelectables.Add(this);
        }

        protected override void OnDisable()
        {
            enabledSelectables.Remove(this);
            base.OnDisable();
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Any pointer button selects here. uGUI's Selectable returns early unless the left
            // button was pressed.
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        // Pointer and selection states only drive the look (colour tints) in the engine; the stand-in draws nothing.
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }

        /// <summary>Selects the neighbour in the move direction: the explicit one, or for automatic modes the nearest
        /// enabled selectable whose position lies that way (world positions, no rect geometry).</summary>
        public virtual void OnMove(AxisEventData eventData)
        {
            var next = eventData.moveDir switch
            {
                MoveDirection.Left => Neighbour(new Vector3(-1f, 0f, 0f), Navigation.Mode.Horizontal, m_Navigation.selectOnLeft),
                MoveDirection.Right => Neighbour(new Vector3(1f, 0f, 0f), Navigation.Mode.Horizontal, m_Navigation.selectOnRight),
                MoveDirection.Up => Neighbour(new Vector3(0f, 1f, 0f), Navigation.Mode.Vertical, m_Navigation.selectOnUp),
                MoveDirection.Down => Neighbour(new Vector3(0f, -1f, 0f), Navigation.Mode.Vertical, m_Navigation.selectOnDown),
                _ => null
            };
            if (next != null && next.IsActive()) eventData.selectedObject = next.gameObject;
        }

        Selectable Neighbour(Vector3 direction, Navigation.Mode axis, Selectable explicitTarget)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
            if ((m_Navigation.mode & axis) == 0) return null;
            var worldDirection = transform.rotation * direction;
            var origin = transform.position;
            Selectable best = null;
            var bestScore = 0f;
            foreach (var candidate in enabledSelectables)
            {
                if (candidate == this || !candidate.IsInteractable() || candidate.navigation.mode == Navigation.Mode.None) continue;
                var offset = candidate.transform.position - origin;
                var along = Vector3.Dot(worldDirection, offset);
                if (along <= 0f) continue;
                var score = along / offset.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = candidate;
                }
            }
            return best;
        }

        public virtual void Select()
        {
            var system = EventSystem.current;
            if (system == null || system.alreadySelecting) return;
            system.SetSelectedGameObject(gameObject);
        }
    }

    [System.Serializable]
    public struct Navigation
    {
        [System.Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        [SerializeField] private Mode m_Mode;
        [SerializeField] private Selectable m_SelectOnUp, m_SelectOnDown, m_SelectOnLeft, m_SelectOnRight;

        public Mode mode { get => m_Mode; set => m_Mode = value; }
        public Selectable selectOnUp { get => m_SelectOnUp; set => m_SelectOnUp = value; }
        public Selectable selectOnDown { get => m_SelectOnDown; set => m_SelectOnDown = value; }
        public Selectable selectOnLeft { get => m_SelectOnLeft; set => m_SelectOnLeft = value; }
        public Selectable selectOnRight { get => m_SelectOnRight; set => m_SelectOnRight = value; }

        public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };
    }

    [System.Serializable]
    public struct ColorBlock
    {
        /// <summary>
        /// Only the disabled colour is held here. uGUI's ColorBlock also has normal, highlighted,
        /// pressed and selected colours, a colour multiplier and a fade duration.
        /// </summary>
        [SerializeField] private Color m_DisabledColor;

        public Color disabledColor { get => m_DisabledColor; set => m_DisabledColor = value; }

        public static ColorBlock defaultColorBlock => new ColorBlock { m_DisabledColor = new Color(0.784f, 0.784f, 0.784f, 0.502f) };
    }
}
