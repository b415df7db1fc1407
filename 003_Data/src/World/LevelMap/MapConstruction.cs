/*
 * Shows one Construction on the level map, found by element index in the level's construction
 * cache. The object is visible once the construction is unlocked and its content once it is
 * completed. While unlocked but not completed, it can show an interact zone and a billboard UI
 * with requirements for each player. LevelMap calls Initialize once and then routes construction
 * events here, firing the inspector-assigned UnityEvents after each refresh. Initialize also
 * registers this object with each MultipleConditionEvent wired as a persistent listener on those
 * events.
 */
using UnityEngine;
using UnityEngine.Events;

namespace World.LevelMap
{
    public class MapConstruction : MonoBehaviour, IMultipleConditionEventObject
    {
        /// <summary>
        /// Must match the key of a Construction in the level's ConstructionsCache; LevelMap also
        /// caches this object under the same key.
        /// </summary>
        [SerializeField] private int elementIndex;
        public int ElementIndex { get => elementIndex; set => elementIndex = value; }

        [SerializeField] private GameObject content;
        [SerializeField] private Transform billboard;
        [SerializeField] private Transform interactZone;
        
        [SerializeField] private UnityEvent onUnlocked;
        public UnityEvent OnUnlocked => onUnlocked;
        [SerializeField] private UnityEvent onUnlock;
        public UnityEvent OnUnlock => onUnlock;
        [SerializeField] private UnityEvent onConstructStart;
        public UnityEvent OnConstructStart => onConstructStart;
        [SerializeField] private UnityEvent onComplete;
        public UnityEvent OnComplete => onComplete;
        [SerializeField] private UnityEvent onCompleted;
        public UnityEvent OnCompleted => onCompleted;
        [SerializeField] private UnityEvent onSetupAndCompleted;
        public UnityEvent OnSetupAndCompleted => onSetupAndCompleted;

        private Level _level;
        private Construction _construction;
        private GenericBillboardController _billboardController;

        private void OnDestroy()
        {
            if (_billboardController)
            {
                _billboardController.ReleaseAll(false);
            }
        }

        public void Initialize(Level level)
        {
            _level = level;
            // The indexer lookup throws if the level has no construction for ElementIndex.
            _construction = _level.ConstructionsCache[ElementIndex];

            RegisterMultipleConditionEventObject();
            // Only the zone is hidden here; ToggleInteractable creates the billboard later.
            ToggleInteractZone(false);
            UpdateMapConstruction();
        }

        public void UpdateMapConstruction(bool updateInteractable = false)
        {
            bool unlocked = _construction.Unlocked;
            bool completed = _construction.Completed;

            // Locked hides the whole object. Unlocked but not completed shows it with content
            // hidden. Completed shows the content as well.
            gameObject.SetActive(unlocked);
            content.SetActive(unlocked && completed);

            if (updateInteractable)
            {
                // Interactable exactly in the unlocked-but-unbuilt state; callers that pass false
                // leave the current interactable state as it is.
                ToggleInteractable(unlocked && !completed);
            }
        }
        
        public void ToggleInteractable(bool toggle)
        {
            ToggleUI(toggle);
            ToggleInteractZone(toggle);
        }

        private void ToggleUI(bool toggle)
        {
            if (!billboard) return;

            if (toggle)
            {
                if (!_billboardController)
                {
                    // Created on first enable and reused while interaction stays on; the UI asset
                    // comes from the owning level map.
                    _billboardController = Instantiate(AssetManager.I.Assets.GenericBillboardController, billboard);
                    _billboardController.Initialize(null, _level.Map.MapConstructionUIReference);
                }
                
                // Requirements are refreshed on every enable, including when the controller
                // already existed.
                UpdateRequirements();
            }
            else
            {
                if (!toggle && _billboardController)
                {
                    // Releasing and dropping the reference means the next enable builds a fresh
                    // controller.
                    _billboardController.ReleaseAll(true);
                    _billboardController = null;
                }
            }
        }
        
        private void ToggleInteractZone(bool toggle)
        {
            if (!interactZone) return;
            interactZone.gameObject.SetActive(toggle);
        }

        public void UpdateRequirements()
        {
            // No controller means the construction is not interactable, so there is nothing to
            // refresh.
            if (!_billboardController)
                return;

            foreach (Player player in _level.Players)
            {
                // GetEntity hands each player's billboard UI to the callback, which ignores UI of
                // any other type.
                _billboardController.GetEntity(player, ui =>
                {
                    if (ui is not MapConstructionUI mapConstructionUI)
                        return;

                    mapConstructionUI.UpdateRequirements(_construction);
                });
            }
        }
        
        //  INTERFACE
        //  IMultipleConditionEventObject
        public void RegisterMultipleConditionEventObject()
        {
            RegisterMultipleConditionEvents(onUnlocked);
            RegisterMultipleConditionEvents(onUnlock);
            RegisterMultipleConditionEvents(onConstructStart);
            RegisterMultipleConditionEvents(onComplete);
            RegisterMultipleConditionEvents(onCompleted);
            RegisterMultipleConditionEvents(onSetupAndCompleted);
        }

        private void RegisterMultipleConditionEvents(UnityEvent unityEvent)
        {
            // Only persistent, inspector-assigned listeners are scanned. A MultipleConditionEvent
            // wired to several listeners gets one tracked check per listener.
            for (int i = 0; i < unityEvent.GetPersistentEventCount(); i++)
            {
                if (unityEvent.GetPersistentTarget(i) is MultipleConditionEvent multipleConditionEvent)
                {
                    multipleConditionEvent.AddTrackedEvent(new ConditionExecutedCheck(this, false));
                }
            }
        }
        
        public System.Collections.Generic.List<MultipleConditionEvent> GetMultipleConditionEvents()
        {
            System.Collections.Generic.List<MultipleConditionEvent> multipleConditionEvents = new System.Collections.Generic.List<MultipleConditionEvent>();
            
            multipleConditionEvents.AddRange(GetMultipleConditionEvents(onUnlocked));
            multipleConditionEvents.AddRange(GetMultipleConditionEvents(onUnlock));
            multipleConditionEvents.AddRange(GetMultipleConditionEvents(onConstructStart));
            multipleConditionEvents.AddRange(GetMultipleConditionEvents(onComplete));
            multipleConditionEvents.AddRange(GetMultipleConditionEvents(onCompleted));
            multipleConditionEvents.AddRange(GetMultipleConditionEvents(onSetupAndCompleted));
            
            return multipleConditionEvents;
        }

        private System.Collections.Generic.List<MultipleConditionEvent> GetMultipleConditionEvents(UnityEvent unityEvent)
        {
            System.Collections.Generic.List<MultipleConditionEvent> multipleConditionEvents = new System.Collections.Generic.List<MultipleConditionEvent>();
            
            // Uses the same scan as registration, so the combined list can hold the same
            // MultipleConditionEvent more than once.
            for (int i = 0; i < unityEvent.GetPersistentEventCount(); i++)
            {
                if (unityEvent.GetPersistentTarget(i) is MultipleConditionEvent multipleConditionEvent)
                {
                    multipleConditionEvents.Add(multipleConditionEvent);
                }
            }
            
            return multipleConditionEvents;
        }
    }
}
