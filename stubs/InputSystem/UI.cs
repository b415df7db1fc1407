// Stand-in for UnityEngine.InputSystem.UI (InputSystemUIInputModule, MultiplayerEventSystem): the UI module holds the actions it is given.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        [SerializeField] private InputActionAsset asset;
        [SerializeField] private InputActionReference leftClickReference;
        [SerializeField] private InputActionReference pointReference;

        public InputActionAsset actionsAsset { get => asset; set => asset = value; }
        public InputActionReference leftClick { get => leftClickReference; set => leftClickReference = value; }
        public InputActionReference point { get => pointReference; set => pointReference = value; }
    }

    /// <summary>One player's event system: its selection is the EventSystem's own.</summary>
    public class MultiplayerEventSystem : EventSystem { }
}
