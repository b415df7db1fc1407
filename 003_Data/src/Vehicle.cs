/*
 * Moves a vehicle along a chain of waypoint transforms over a spherical planet, charging a travel
 * cost per trip and switching between the outbound route and a return route. Initialize caches the
 * start pose, the collider radii and a billboard controller, and subscribes to player respawn when
 * resetOnOnPlayerDeath is set; OnDestroy removes that subscription. Entering or leaving the
 * interaction area resizes it, hands the billboard to or from the player and swaps camera
 * settings. Select calls Move, which runs MoveSequence as a named process in the shared
 * ProcessManager, and _reachedEndDestination records which end the vehicle is at.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rennotra.ProcessManagement;
using Interfaces;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

public class Vehicle : LevelElement, IInteractable, ISelectable
{
    [Space]
    [SerializeField] private bool resetOnOnPlayerDeath = true;
    
    [Space]
    [SerializeField] private float moveSpeed = 5.0f;
    [SerializeField] private float rotationSpeed = 5.0f;
    [SerializeField] private bool scaleInteractColliderOnEnter = true;
    
    [SerializeField] private VehicleTravelData travelData;
    [SerializeField] private int[] secondContinentSpawnIndexes;
    
    [Space, Header("Sound")]
    [SerializeField] private SoundManager.VehicleSoundType soundType;
    
    [Space, SerializeField] private Transform[] wayPoints;
    [SerializeField] private Optional<Transform[]> backWayPoints;
    
    [Space, SerializeField] private  Optional<Transform> billboard;
    [SerializeField] private Optional<AssetReference> vehicleUIOverride;
    
    [Space, SerializeField] private GameObject interactableGameObject;
    [SerializeField] private Collider interactionInactiveCollider;
    [SerializeField] private Collider interactionActiveCollider;

    [Space, SerializeField] private FreeLookSettingsRecord entryFreeLookSettingsRecord;
    [SerializeField] private FreeLookSettingsRecord exitFreeLookSettingsRecord;

    [Space, SerializeField] private UnityEvent onMoveStarted;
    [SerializeField] private UnityEvent onDestinationReached;

    public VehicleTravelData TravelData => travelData;
    private SoundManager.VehicleSoundType SoundType => soundType;
    private bool MoveProcessRunning => _processManager.Running(_moveProcess);

    /// <summary>
    /// One handle names the move process, so Run, Kill and Running all refer to the same coroutine;
    /// Move checks it first, so a Select during a trip does nothing.
    /// </summary>
    private readonly ProcessHandle _moveProcess = new("Vehicle/Move");

    /// <summary>
    /// True while the vehicle sits at the last waypoint; MoveSequence flips it after each finished
    /// trip and Move reads it to pick the route.
    /// </summary>
    private bool _reachedEndDestination;
    private Transform _secondContinentSpawnPoint;

    private Vector3 _initialPosition;
    private Quaternion _initialRotation;

    private float _activeColliderSize;
    private float _inactiveColliderSize;

    /// <summary>
    /// Players inside the interaction area, kept so their billboards can be restored when a trip
    /// ends.
    /// </summary>
    private List<Player> _playersInteracting = new List<Player>();

    private VehicleBillboardController _vehicleBillboardController;

    private ProcessManager _processManager;

    private const float RotationSpeedMultiplier = 2.5f;

    private void OnDestroy()
    {
        _processManager.Kill(_moveProcess);

        if (resetOnOnPlayerDeath)
        {
            EventManager.Events.OnPlayerRespawn.RemoveListener(ResetToShipOnDeath);
        }
   }

    public override void Initialize(Level level, Action onInitialized = null)
    {
        _processManager = AssetManager.I.ProcessManager;

        _initialPosition = transform.position;
        _initialRotation = transform.rotation;

        // The last outbound waypoint doubles as the vehicle's pose on the second continent.
        _secondContinentSpawnPoint = wayPoints[^1];

        // With scaling on, only the active collider stays enabled and its radius is switched;
        // otherwise the two colliders are toggled.
        if (scaleInteractColliderOnEnter)
        {
            CacheInteractColliderSizes();
        }
        else
        {
            interactionInactiveCollider.enabled = true;
            interactionActiveCollider.enabled = false;
        }

        if (billboard.Enabled)
        {
            if (!billboard.Value.gameObject.activeSelf)
            {
                billboard.Value.gameObject.SetActive(true);
            }

            // Parented to the billboard transform, or to the vehicle if that reference is null;
            // onInitialized goes to the controller as well as to the base Initialize.
            _vehicleBillboardController = Instantiate(AssetManager.I.Assets.VehicleBillboardController, 
                billboard.Value != null ? billboard.Value : transform);
            
            _vehicleBillboardController.Initialize(this, onInitialized, 
                vehicleUIOverride.Enabled ? vehicleUIOverride.Value : null);
        }

        // When the player spawns at one of the listed indexes, the vehicle starts at the far end,
        // so its first trip takes the return route.
        if (secondContinentSpawnIndexes.Contains(LevelManager.I.CurrentLevel.SpawnPointIndex))
        {
            transform.SetPositionAndRotation(_secondContinentSpawnPoint.position, _secondContinentSpawnPoint.rotation);
            _reachedEndDestination = true;
        }

        if(resetOnOnPlayerDeath)
        {
            EventManager.Events.OnPlayerRespawn.AddListener(ResetToShipOnDeath);
        }

        base.Initialize(level, onInitialized);
    }

    public void OnInteractionEnter(Pawn pawn)
    {
        if (pawn is not Player player)
        {
            return;
        }
        
        if (scaleInteractColliderOnEnter)
        {
            SetColliderSize(_activeColliderSize);
        }
        else
        {
            interactionInactiveCollider.enabled = false;
            interactionActiveCollider.enabled = true;
        }
        
        // No billboard is handed out during a trip; EnableBillboardsForInteractingPlayers covers
        // this on arrival.
        if (_vehicleBillboardController && !MoveProcessRunning)
        {
            _vehicleBillboardController.GetEntity(player);
        }

        if (entryFreeLookSettingsRecord)
        {
            player.CameraController.SetFreeLookSettings(entryFreeLookSettingsRecord, 0.2f);
        }
        else
        {
            player.CameraController.SetDefaultFreeLookSettings();
        }
        
        _playersInteracting.Add(player);
    }

    public void OnInteractionStay(Pawn pawn)
    {
    }

    public void OnInteractionExit(Pawn pawn)
    {
        if (pawn is not Player player)
        {
            return;
        }

        if (scaleInteractColliderOnEnter)
        {
            SetColliderSize(_inactiveColliderSize);
        }
        else
        {
            interactionInactiveCollider.enabled = true;
            interactionActiveCollider.enabled = false;
        }
        
        if (_vehicleBillboardController && !MoveProcessRunning)
        {
            _vehicleBillboardController.ReleaseBillboardEntity(player);
        }

        if (exitFreeLookSettingsRecord)
        {
            player.CameraController.SetFreeLookSettings(exitFreeLookSettingsRecord, 0.2f);
        }
        else
        {
            player.CameraController.SetDefaultFreeLookSettings();
        }
        
        _playersInteracting.Remove(player);
    }

    /// <summary>
    /// Reads each collider's radius when it is a sphere or capsule; any other shape keeps the
    /// cached value, zero on the first call. Only the active collider is then left enabled, at the
    /// inactive radius, so it serves both states through SetColliderSize.
    /// </summary>
    private void CacheInteractColliderSizes()
    {
        interactionActiveCollider.enabled = true;
        interactionInactiveCollider.enabled = false;

        _inactiveColliderSize = interactionInactiveCollider switch
        {
            SphereCollider sphereCollider => sphereCollider.radius,
            
            CapsuleCollider capsuleCollider => capsuleCollider.radius,
            
            _ => _inactiveColliderSize
        };

        _activeColliderSize = interactionActiveCollider switch
        {
            SphereCollider sphereCollider => sphereCollider.radius,
            
            CapsuleCollider capsuleCollider => capsuleCollider.radius,
            
            _ => _activeColliderSize
        };

        SetColliderSize(_inactiveColliderSize);
    }

    /// <summary>
    /// Only the active collider is resized, and only a sphere or capsule; any other shape is left
    /// unchanged.
    /// </summary>
    private void SetColliderSize(float radius)
    {
        switch (interactionActiveCollider)
        {
            case SphereCollider sphereCollider :
                sphereCollider.radius = radius;
                break;
            
            case CapsuleCollider capsuleCollider :
                capsuleCollider.radius = radius;
                break;
        }
    }
    
    /// <summary>
    /// Kills any trip in progress and restores the interactable, then places the vehicle at the
    /// second-continent pose if the spawn index is listed, else at the pose cached in Initialize,
    /// setting _reachedEndDestination to match.
    /// </summary>
    private void ResetToShipOnDeath(Player player)
    {
        _processManager.Kill(_moveProcess);
        
        interactableGameObject.TrySetActive(true);

        if (secondContinentSpawnIndexes.Contains(LevelManager.I.CurrentLevel.SpawnPointIndex))
        {
            transform.SetPositionAndRotation(_secondContinentSpawnPoint.position, _secondContinentSpawnPoint.rotation);
            _reachedEndDestination = true;
            
            return;
        }

        transform.SetPositionAndRotation(_initialPosition, _initialRotation);
        _reachedEndDestination = false;
    }

    private void Move()
    {
        if (MoveProcessRunning)
        {
            return;
        }

        // Returns without charging or moving when the coin balance is below the travel cost.
        if (SaveManager.I.Resources.GetResource(ResourceType.Coin).Amount < travelData.TravelCost.Amount)
        {
            return;
        }

        SaveManager.I.Resources.AddResource(travelData.TravelCost.Type, -travelData.TravelCost.Amount);
        
        // Stays hidden for the whole trip; MoveSequence or ResetToShipOnDeath turns it back on.
        interactableGameObject.TrySetActive(false);

        Transform[] currentWayPoints;
        
        if (_reachedEndDestination)
        {
            // The return route is backWayPoints when set, else a reversed copy of wayPoints that
            // leaves the outbound array in order.
            currentWayPoints = backWayPoints.Enabled ? backWayPoints.Value : wayPoints.Reverse().ToArray();
        }
        else
        {
            currentWayPoints = wayPoints;
        }
        
        if (_vehicleBillboardController)
        {
            _vehicleBillboardController.ReleaseAll();
        }

        onMoveStarted.Invoke();

        _processManager.Run(_moveProcess, MoveSequence(currentWayPoints));
    }

    public void Select(Pawn pawn)
    {
        if (!billboard.Enabled)
        {
            return;
        }

        Move();
    }

    public void Deselect()
    {
    }

    /// <summary>
    /// Handles one segment per pass over consecutive waypoint pairs, advancing a normalised time
    /// each frame so a segment takes its arc length divided by moveSpeed seconds.
    /// </summary>
    private IEnumerator MoveSequence(Transform[] points)
    {
        var lastPointIndex = points.Length - 1;

        for (var i = 0; i < lastPointIndex; i++)
        {
            var startPosition = points[i].position;
            var targetPosition = points[i + 1].position;

            var startDirection = transform.forward;

            // The angle between the two position vectors, in radians, times the planet radius
            // gives the arc length: 30° is 0.524 rad, which on radius 100 is 52.4 units, or about
            // 10.5 seconds at moveSpeed 5.
            var deltaAngle = (Vector3.Angle(startPosition, targetPosition) * Mathf.Deg2Rad);
            var distance = Level.PlanetData.Radius * deltaAngle;

            var moveDuration = (distance / moveSpeed);

            // With four points, i runs 0 to 2, giving easeIn, linear, then easeOut; with two
            // points the only segment eases in.
            var curve = (i == 0) ? Curves.easeIn : (i == lastPointIndex - 1) ? Curves.easeOut : null;

            var time = 0.0f;
            
            while(time < 1.0f)
            {
                time += (Time.deltaTime / moveDuration);
                
                var curveTime = curve?.Evaluate(time) ?? time;

                var pos = Vector3.Slerp(startPosition, targetPosition, curveTime);

                var nextPos = targetPosition - pos;

                // At the exact target there is no heading left to face, so only the position is
                // set.
                if (nextPos == Vector3.zero)
                {
                    transform.position = pos;
                    yield return null;
                }
                else
                {
                    // The double cross product drops the part of nextPos along pos, leaving a
                    // heading tangent to the sphere toward the target; pos then serves as the up
                    // vector.
                    var newDir = Vector3.Cross(Vector3.Cross(pos, nextPos), pos);
                    
                    // Vector3.Slerp clamps its factor to one, so with rotationSpeed 5 the turn
                    // completes once curveTime reaches 0.08 (0.08 × 12.5 = 1).
                    var timeT = curveTime * rotationSpeed * RotationSpeedMultiplier;
                    
                    var rot = Quaternion.LookRotation(
                        Vector3.Slerp(startDirection, newDir, timeT),
                        pos);

                    transform.SetPositionAndRotation(pos, rot);

                    yield return null;
                }
            }
            
            SoundManager.I.ShipTurn(gameObject);
        }

        onDestinationReached.Invoke();

        EnableBillboardsForInteractingPlayers();
        
        SoundManager.I.ShipDepart(SoundType, gameObject);
        
        // Flipped only after the full route, so a killed trip leaves the flag unchanged.
        _reachedEndDestination = !_reachedEndDestination;

        interactableGameObject.TrySetActive(true);
    }

    /// <summary>
    /// Restores billboards for players who stayed in range during the trip.
    /// </summary>
    private void EnableBillboardsForInteractingPlayers()
    {
        if (!_vehicleBillboardController)
        {
            return;
        }
        
        foreach (var player in _playersInteracting)
        {
            _vehicleBillboardController.GetEntity(player);
        }
    }
}
