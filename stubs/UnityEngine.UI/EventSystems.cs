// Stand-in for UnityEngine.EventSystems (uGUI events): UIBehaviour, event data, handler interfaces, and an EventSystem that keeps the selected object.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public enum MoveDirection
    {
        Left = 0,
        Up = 1,
        Right = 2,
        Down = 3,
        None = 4
    }

    public abstract class AbstractEventData { }

    public class BaseEventData : AbstractEventData
    {
        readonly EventSystem system;

        public BaseEventData(EventSystem eventSystem) => system = eventSystem;

        /// <summary>
        /// With no event system given, this stub falls back to EventSystem.current, while uGUI's
        /// BaseEventData uses only the system it was built with and fails if that is null.
        /// </summary>
        EventSystem System => system != null ? system : EventSystem.current;

        /// <summary>Setting it selects the object through the event system the data belongs to (or the current one).</summary>
        public GameObject selectedObject
        {
            get => System?.currentSelectedGameObject;
            set => System?.SetSelectedGameObject(value, this);
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }

        public MoveDirection moveDir { get; set; }
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        /// <summary>Called each frame by the event system that is current; the base module reads no input.</summary>
        public virtual void Process() { }

        /// <summary>No raycasts run in the stand-in, so the base module reports no pointer over UI.</summary>
        public virtual bool IsPointerOverGameObject(int pointerId) => false;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject selected;

        /// <summary>The first enabled event system; setting it moves that system to the front.</summary>
        public static EventSystem current
        {
            get => systems.Count > 0 ? systems[0] : null;
            set
            {
                // A system not already in the list is inserted here, while uGUI's EventSystem logs
                // an error for an unknown system and leaves current as it was.
                if (value == null) return;
                systems.Remove(value);
                systems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject => selected;
        public bool alreadySelecting { get; private set; }

        BaseInputModule currentInputModule
        {
            get
            {
                foreach (var module in GetComponents<BaseInputModule>())
                    if (module.isActiveAndEnabled) return module;
                return null;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!systems.Contains(this)) systems.Add(this);
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }

        protected virtual void Update()
        {
            if (current != this) return;
            // Only Process is called in this stub, while uGUI's EventSystem first calls
            // UpdateModule on every module and activates or switches the current module before it
            // processes.
            currentInputModule?.Process();
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>Sends OnDeselect to the old selection's handlers and OnSelect to the new one's.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            alreadySelecting = true;
            try
            {
                if (selected == this.selected) return;
                var previous = this.selected;
                this.selected = selected;
                if (previous != null)
                    foreach (var handler in Handlers<IDeselectHandler>(previous)) handler.OnDeselect(pointer);
                if (selected != null)
                    foreach (var handler in Handlers<ISelectHandler>(selected)) handler.OnSelect(pointer);
            }
            finally
            {
                alreadySelecting = false;
            }
        }

        static IEnumerable<T> Handlers<T>(GameObject target)
        {
            foreach (var handler in target.GetComponents<T>())
                if (!(handler is Behaviour behaviour) || behaviour.isActiveAndEnabled) yield return handler;
        }

        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);

        public bool IsPointerOverGameObject(int pointerId)
        {
            var module = currentInputModule;
            return module != null && module.IsPointerOverGameObject(pointerId);
        }
    }
}
