/*
 * Builds and drives a scaled-down map of a level. It places itself at a fixed spawn point and
 * scale, mirrors each Construction's state onto a MapConstruction keyed by element index, and
 * keeps one MapPlayer marker and one LevelMapCameraTarget per player. Initialize must run first,
 * because it caches constructions and subscribes to the construction, split-screen and level-load
 * events that OnDestroy later unsubscribes. Markers and camera targets are rebuilt together
 * whenever the split screen changes or the level loads; markers come first because each camera
 * target reads its player's marker. While at least one player is registered through AddViewer,
 * LateUpdate eases markers toward their players and applies zoom and rotation input to every
 * camera target.
 */
using System.Collections.Generic;
using InputManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace World.LevelMap
{
    public class LevelMap : MonoBehaviour
    {
        [HeaderAttribute("Settings")]
        [SerializeField] private Vector3 spawnPosition = Vector3.up * 500;
        [SerializeField] private float spawnScale = .425f;
        [SerializeField] private LevelMapCameraSettingsRecord cameraSettingsRecord;

        [HeaderAttribute("Resources")]
        [SerializeField] private List<MapResource> mapResources = new List<MapResource>();

        [HeaderAttribute("Constructions")]
        [SerializeField] private List<MapConstruction> mapConstructions = new List<MapConstruction>();
        /// <summary>
        /// Maps element index to map construction. CacheMapConstructions fills it once, and every
        /// construction event handler uses it to route an index to its map object.
        /// </summary>
        private readonly Dictionary<int, MapConstruction> _mapConstructionsCache = new Dictionary<int, MapConstruction>();

        [HeaderAttribute("Player")]
        [SerializeField] private MapPlayer mapPlayerPrefab;
        /// <summary>
        /// Holds one marker per player. SetupMapPlayers rebuilds it and CreateCameraTargets looks
        /// players up in it, so it must be filled before camera targets are made.
        /// </summary>
        private Dictionary<Player, MapPlayer> _mapPlayers = new Dictionary<Player, MapPlayer>();

        /// <summary>
        /// Holds camera state per player. AddViewer indexes it directly, so a player needs a
        /// created target before being added as a viewer.
        /// </summary>
        public Dictionary<Player, LevelMapCameraTarget> CameraTargets { get; private set; } = new Dictionary<Player, LevelMapCameraTarget>();
        /// <summary>
        /// Lists the players currently viewing the map; LateUpdate does nothing while this list is
        /// empty.
        /// </summary>
        private List<Player> _viewers = new List<Player>();
        
        [HeaderAttribute("GameObjects")]
        [SerializeField] private GameObject[] cachedGameObjects;
        
        [HeaderAttribute("UI")]
        [SerializeField] private AssetReference mapConstructionUIReference;
        public AssetReference MapConstructionUIReference { get => mapConstructionUIReference; set => mapConstructionUIReference = value; }

        private Level _level;

        private void OnDestroy()
        {
            RemoveConstructionEventListeners();
            
            // The input singleton can already be destroyed during teardown; Unity's null check on
            // it skips unsubscribing in that case.
            if (InputManager.I)
            {
                InputManager.I.OnSplitScreenUpdated -= SetupPlayerDependentObjects;
                InputManager.I.OnSplitScreenUpdated -= UpdateMapConstructions;
            }
            
            EventManager.Events.LevelLoaded.RemoveListener(SetupPlayerDependentObjects);
        }

        public void Initialize(Level level)
        {
            _level = level;

            // Caching must come before initialization and listener registration, because both work
            // through _mapConstructionsCache and would find no entries otherwise.
            CacheMapConstructions();
            InitializeMapConstructions();
            AddConstructionEventListeners();
            
            transform.position = spawnPosition;
            transform.localScale = Vector3.one * spawnScale;
            // Combining runs after the root has been moved and scaled, so the static batches are
            // built from the map's final placement.
            MarkAsStaticBatchable();
            
            // Delegates run in subscription order, so after a split-screen change the markers and
            // camera targets are rebuilt before every map construction is refreshed along with its
            // interactable state.
            InputManager.I.OnSplitScreenUpdated += SetupPlayerDependentObjects;
            InputManager.I.OnSplitScreenUpdated += UpdateMapConstructions;
            EventManager.Events.LevelLoaded.AddListener(SetupPlayerDependentObjects);
        }

        private void CacheMapConstructions()
        {
            foreach (MapConstruction mapConstruction in mapConstructions)
            {
                // Empty list slots are skipped. TryAdd keeps the first construction for a repeated
                // element index and ignores any later ones.
                if (mapConstruction)
                {
                    _mapConstructionsCache.TryAdd(mapConstruction.ElementIndex, mapConstruction);
                }
            }
        }

        private void InitializeMapConstructions()
        {
            foreach (MapConstruction mapConstruction in _mapConstructionsCache.Values)
            {
                mapConstruction.Initialize(_level);
            }
        }

        /// <summary>
        /// Unlike the per-event refresh, this passes true, so interactable UI and zones are
        /// recomputed as well, from the unlocked-and-not-completed state.
        /// </summary>
        private void UpdateMapConstructions()
        {
            foreach (MapConstruction mapConstruction in _mapConstructionsCache.Values)
            {
                mapConstruction.UpdateMapConstruction(true);
            }
        }
        
        private void AddConstructionEventListeners()
        {
            Construction.OnConstructionUnlockedInitially.AddListener(OnConstructionUnlockedInitially);
            Construction.OnConstructionUnlocked.AddListener(OnConstructionUnlocked);
            Construction.OnConstructionUnlock.AddListener(OnConstructionUnlock);
            Construction.OnConstructionConstructStart.AddListener(OnConstructionConstructStart);
            Construction.OnConstructionComplete.AddListener(OnConstructionComplete);
            Construction.OnConstructionCompleted.AddListener(OnConstructionCompleted);
            Construction.OnConstructionSetupAndCompleted.AddListener(OnConstructionSetupAndCompleted);
            Construction.OnToggleInteractableVisibility.AddListener(OnToggleInteractableVisibility);
            Construction.OnUpdateRequirements.AddListener(OnUpdateRequirements);
        }
        
        private void RemoveConstructionEventListeners()
        {
            Construction.OnConstructionUnlockedInitially.RemoveListener(OnConstructionUnlockedInitially);
            Construction.OnConstructionUnlocked.RemoveListener(OnConstructionUnlocked);
            Construction.OnConstructionUnlock.RemoveListener(OnConstructionUnlock);
            Construction.OnConstructionConstructStart.RemoveListener(OnConstructionConstructStart);
            Construction.OnConstructionComplete.RemoveListener(OnConstructionComplete);
            Construction.OnConstructionCompleted.RemoveListener(OnConstructionCompleted);
            Construction.OnConstructionSetupAndCompleted.RemoveListener(OnConstructionSetupAndCompleted);
            Construction.OnToggleInteractableVisibility.RemoveListener(OnToggleInteractableVisibility);
            Construction.OnUpdateRequirements.RemoveListener(OnUpdateRequirements);
        }

        private void MarkAsStaticBatchable()
        {
            StaticBatchingUtility.Combine(cachedGameObjects, gameObject);
        }

        //  EVENTS
        private void OnConstructionUnlockedInitially(int elementIndex)
        {
            // Only refreshes visibility; unlike the other state handlers, it fires no UnityEvent
            // on the map construction.
            UpdateMapConstruction(elementIndex);
        }
        
        private void OnConstructionUnlocked(int elementIndex)
        {
            // Each state handler first refreshes the map object and then fires its matching
            // UnityEvent. Unity's truthiness check skips indices with no cached map construction.
            MapConstruction mapConstruction = UpdateMapConstruction(elementIndex);
            
            if (mapConstruction)
            {
                mapConstruction.OnUnlocked?.Invoke();
            }
        }
        
        private void OnConstructionUnlock(int elementIndex)
        {
            MapConstruction mapConstruction = UpdateMapConstruction(elementIndex);
            
            if (mapConstruction)
            {
                mapConstruction.OnUnlock?.Invoke();
            }
        }
        
        private void OnConstructionConstructStart(int elementIndex)
        {
            MapConstruction mapConstruction = UpdateMapConstruction(elementIndex);
            
            if (mapConstruction)
            {
                mapConstruction.OnConstructStart?.Invoke();
            }
        }
        
        private void OnConstructionComplete(int elementIndex)
        {
            MapConstruction mapConstruction = UpdateMapConstruction(elementIndex);
            
            if (mapConstruction)
            {
                mapConstruction.OnComplete?.Invoke();
            }
        }
        
        private void OnConstructionCompleted(int elementIndex)
        {
            MapConstruction mapConstruction = UpdateMapConstruction(elementIndex);
            
            if (mapConstruction)
            {
                mapConstruction.OnCompleted?.Invoke();
            }
        }
        
        private void OnConstructionSetupAndCompleted(int elementIndex)
        {
            MapConstruction mapConstruction = UpdateMapConstruction(elementIndex);
            
            if (mapConstruction)
            {
                mapConstruction.OnSetupAndCompleted?.Invoke();
            }
        }
        
        /// <summary>
        /// Returns null when the index has no cached entry. The refresh leaves interactable state
        /// unchanged; OnToggleInteractableVisibility drives that separately.
        /// </summary>
        private MapConstruction UpdateMapConstruction(int elementIndex)
        {
            if (_mapConstructionsCache.TryGetValue(elementIndex, out MapConstruction mapConstruction))
            {
                mapConstruction.UpdateMapConstruction();
            }

            return mapConstruction;
        }
        
        private void OnToggleInteractableVisibility(int elementIndex, bool toggle)
        {
            if (_mapConstructionsCache.TryGetValue(elementIndex, out MapConstruction mapConstruction))
            {
                mapConstruction.ToggleInteractable(toggle);
            }
        }
        
        private void OnUpdateRequirements(int elementIndex)
        {
            if (_mapConstructionsCache.TryGetValue(elementIndex, out MapConstruction mapConstruction))
            {
                mapConstruction.UpdateRequirements();
            }
        }

        //  INTERNAL
        private void SetupPlayerDependentObjects()
        {
            // Order matters: CreateCameraTargets reads _mapPlayers[player] and would throw
            // KeyNotFoundException if the markers for the current players did not exist yet.
            SetupMapPlayers();
            SetupCameraTargets();
        }
        
        //  MAP PLAYER
        private void SetupMapPlayers()
        {
            RemoveMapPlayers();
            CreateMapPlayers();
            // Snaps each new marker straight to its player's position, instead of easing it in
            // from where it was instantiated.
            UpdateMapPlayers();
        }
        
        private void RemoveMapPlayers()
        {
            foreach (MapPlayer mapPlayer in _mapPlayers.Values)
            {
                // Destroy is deferred to the end of the frame, so the old markers stay in the
                // scene briefly while the new ones are created.
                Destroy(mapPlayer.gameObject);
            }

            _mapPlayers.Clear();
        }

        private void CreateMapPlayers()
        {
            foreach (Player player in _level.Players)
            {
                // The marker is parented under the map so it inherits the map's placement and
                // scale. Players must be distinct, since Dictionary.Add throws on a repeated key.
                MapPlayer mapPlayer = Instantiate(mapPlayerPrefab, transform);
                mapPlayer.Initialize(player);
                _mapPlayers.Add(player, mapPlayer);
            }
        }
        
        //  CAMERA TARGETS
        private void SetupCameraTargets()
        {
            RemoveCameraTargets();
            CreateCameraTargets();
        }
        
        private void RemoveCameraTargets()
        {
            foreach ((Player _, LevelMapCameraTarget cameraTarget) in CameraTargets)
            {
                Destroy(cameraTarget.Transform.gameObject);
            }

            CameraTargets.Clear();
        }

        private void CreateCameraTargets()
        {
            foreach (Player player in _level.Players)
            {
                // Each target is an empty object at the map's origin with no local rotation;
                // Recenter sets its real rotation when the player opens the map.
                GameObject gameObject = new GameObject($"Player{player.Index}CameraTarget");
                Transform cameraTarget = gameObject.transform;
                cameraTarget.SetParent(transform);
                cameraTarget.localPosition = Vector3.zero;
                cameraTarget.localRotation = Quaternion.identity;
                
                LevelMapCameraTarget levelMapCamera = new LevelMapCameraTarget();
                levelMapCamera.Transform = cameraTarget;
                levelMapCamera.LevelMap = this;
                // Must be set before CacheCamera, which reaches the player's camera controller
                // through MapPlayer.
                levelMapCamera.MapPlayer = _mapPlayers[player];
                // Picks the profile by casting the level's player count to Enums.PlayerCount.
                // GetProfile throws if the record has no entry for that count.
                levelMapCamera.Profile = cameraSettingsRecord.GetProfile((Enums.PlayerCount)_level.PlayerCount);
                levelMapCamera.CacheCamera();
                CameraTargets.Add(player, levelMapCamera);
            }
        }
        

        //  LATE UPDATE
        private void LateUpdate()
        {
            // Markers and cameras update only while someone has the map open. Running in
            // LateUpdate means this sees player transforms after every Update of the frame.
            if (_viewers.Count <= 0) return;

            UpdateMapPlayers(true);
            UpdateMapCameras();
        }
        
        private void UpdateMapPlayers(bool smooth = false)
        {
            foreach (MapPlayer mapPlayer in _mapPlayers.Values)
            {
                mapPlayer.UpdateMapPlayer(smooth);
            }
        }
        
        private void UpdateMapCameras()
        {
            // All targets share one deltaTime, so each player's zoom and rotation advance by the
            // same frame step.
            float deltaTime = Time.deltaTime;
            
            foreach ((Player _, LevelMapCameraTarget cameraTarget) in CameraTargets)
            {
                cameraTarget.UpdateZoom(deltaTime);
                cameraTarget.UpdateRotation(deltaTime);
            }
        }
        
        
        //  VIEWERS
        public void AddViewer(Player player)
        {
            // Places markers exactly before the next LateUpdate, so the map does not open with
            // markers gliding from stale positions. It then resets this player's camera input,
            // rotation and lens through Setup.
            _viewers.AddIfNotContains(player);
            UpdateMapPlayers();
            CameraTargets[player].Setup();
        }
        
        public void RemoveViewer(Player player)
        {
            // Removing a player who is not listed does nothing. Once no viewers remain, LateUpdate
            // stops updating markers and cameras.
            _viewers.Remove(player);
        }
    }
}
