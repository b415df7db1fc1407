/*
 * A level object that a pawn can pick up, carry above its head and drop, with its pose kept in the
 * current level's save data. Pickup runs a coroutine that eases the rigidbody to the pawn's head
 * point and then sets Moving, so OnFixedUpdate steers it there through velocity and angular
 * velocity. OnLateUpdate places the billboard through a delegate chosen by the level surface type,
 * shows or releases the player's billboard entity by idle time, and drops the object when it falls
 * behind. Drop restores physics and starts SaveSequence, which stores the pose after about two
 * seconds. Touching the water layer hides the object.
 */
using System;
using System.Collections;
using Managers.Effect;
using Rennotra.ProcessManagement;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class MovableObject : LevelElement, ILateUpdate, IExecutableElement, IFixedUpdate, Interfaces.IInteractable, ISavableElement, Interfaces.ISelectable
{
    /// <summary>
    /// Places the billboard from the object's world position; SetSurfaceType assigns one of the two
    /// SetBilboardOn methods.
    /// </summary>
    private delegate void BillboardSet(Vector3 transformPosition);

    public int ElementIndex => elementIndex;
    public override int ExecutionOrder => 1;
    public bool Active { get; private set; }
    public bool Moving { get; private set; }
    public PhysicsObject PhysicsObject => physicsObject;
    public GameObject Graphics => graphics;

    [SerializeField]
    protected int elementIndex;

    [Space]
    [SerializeField]
    private bool scaleInteractColliderOnEnter = true;
    [Space]
    [SerializeField]
    private Transform billboard;
    [SerializeField]
    private Optional<AssetReference> movableObjectUIOverride;
    [Space]
    [SerializeField]
    private float offset = 1;
    [SerializeField]
    private float billboardOffset = 3.5f;
    [SerializeField]
    private PhysicsObject physicsObject;
    
    [Space]
    [SerializeField]
    private float rotationSpeed = 80;
    [SerializeField]
    private float rotationDamping = 6;
    [SerializeField]
    private float movementSpeed = 100;
    [SerializeField]
    private float movementDamping = 10;
    
    [Space]
    [SerializeField]
    private GameObject graphics;
    [SerializeField]
    private Collider interactionInactiveCollider;
    [SerializeField]
    private Collider interactionActiveCollider;

    [SerializeField]
    private AnimationCurve pickupAnimationCurve;

    [Space]
    [SerializeField]
    private float dropForceUp = 1f;
    [SerializeField]
    private float dropForceForward = 1f;

    [Header("Effects")]
    [SerializeField]
    private Optional<Effect[]> disappearEffects;

    #region Events

    [Header("Events")]
    [SerializeField]
    private UnityEvent pickUpEvent;
    [SerializeField]
    private UnityEvent dropEvent;

    #endregion

    private Pawn pawn;
    private Transform targetPoint;
    private Rigidbody rigidbody;
    private LayerMask waterLayer;

    private MovableObjectBillboardController _movableObjectBillboardController;
    private bool visible;
    private bool interactionStateEnabled;
    /// <summary>
    /// Time.time until which the carried object counts as recently moved; ResetIdleTime pushes it
    /// 0.5 seconds ahead.
    /// </summary>
    private float idleTime;

    private Vector3 previousPosition;
    private Coroutine saveSequenceCoroutine;
    private BillboardSet billboardSet;
    private PlayerCameraController _playerCameraController;
    
    #region Pickup

    /// <summary>
    /// Seconds after a drop during which Pickup is refused. Drop sets _currentPickupDelay to this
    /// value and OnLateUpdate counts it down by deltaTime without clamping.
    /// </summary>
    private const float PickupDelay = 0.25f;

    private float _currentPickupDelay;

    /// <summary>
    /// Radii read from the two interaction colliders by CacheInteractColliderSizes; only the active
    /// collider is resized between them.
    /// </summary>
    private float _activeColliderSize;
    private float _inactiveColliderSize;

    private Coroutine _pickupSequence;

    #endregion

    /// <summary>
    /// Pairs with the AddListener at the end of Initialize.
    /// </summary>
    private void OnDestroy()
    {
        EventManager.Events.OnSurfaceTypeChanged.RemoveListener(OnSurfaceTypeChanged);
    }

    public void SetElementIndex(int index)
    {
        elementIndex = index;
    }

    public override void Initialize(Level level, Action onInitialized = null)
    {
        rigidbody = PhysicsObject.Rigidbody;
        waterLayer = AssetManager.I.Assets.Layers.water;
        _playerCameraController = level.MainPlayer.CameraController;
        
        if (billboard != null)
        {
            _movableObjectBillboardController = Instantiate(AssetManager.I.Assets.MovableObjectBillboardController, billboard);
            _movableObjectBillboardController.Initialize(this, onInitialized, movableObjectUIOverride.Enabled ? movableObjectUIOverride.Value : null);
        }

        // A zero saved position is taken as no saved state, so the scene placement is kept; an
        // object saved exactly at the origin is treated the same way.
        var data = SaveManager.I.CurrentLevel.GetMovableObjectSaveData(elementIndex);

        if (data.Position != Vector3.zero)
        {
            transform.localScale = data.Scale;

            // Rigidbody and transform are both set, so the physics pose and the visible pose agree
            // at once.
            rigidbody.position = transform.position = data.Position;
            rigidbody.rotation = transform.rotation = data.Rotation;
        }

        if (scaleInteractColliderOnEnter)
        {
            CacheInteractColliderSizes();
        }

        // base.Initialize sets Level and registers the element, and SetSurfaceType reads Level on
        // the next line, so this order is needed.
        base.Initialize(level, onInitialized);

        SetSurfaceType(Level.LevelSurfaceType);

        EventManager.Events.OnSurfaceTypeChanged.AddListener(OnSurfaceTypeChanged);
    }

    private void SetSurfaceType(LevelSurfaceType surfaceType)
    {
        BillboardSet billboard = surfaceType == LevelSurfaceType.Flat ? SetBilboardOnFlat : SetBilboardOnSphere;
        billboardSet = billboard;
    }

    public void Pickup(Pawn pawn)
    {
        // Refused while already carried, when the pawn has no skin or already holds an attachment,
        // or while a pickup animation is still running.
        if (Active || !pawn.SkinSet || pawn.Attachment != null || _pickupSequence != null)
        {
            return;
        }

        if (_currentPickupDelay > 0f)
        {
            return;
        }
        
        Active = true;
        // Listener exceptions are caught and logged so a broken event does not stop the pickup.
        try { pickUpEvent.Invoke(); }
        catch { Debug.LogError($"MovableObject's PickUpEvent is broken ({Level.gameObject.name} - {gameObject.name})"); }

        _pickupSequence = StartCoroutine(PickupSequence());

        // Local coroutine that captures the pawn argument: it hands the object to the pawn, hides
        // an equipped tool, turns physics off and then eases toward the head point over about 0.3
        // seconds.
        IEnumerator PickupSequence()
        {
            this.pawn = pawn;
            if (pawn.Inventory.ToolEquipped) pawn.Inventory.Tool.Toggle(false);
            pawn.Pickup(this);
            PhysicsObject.Toggle(false);

            targetPoint = pawn.Skin.HeadPoint;

            float normalizedTime = 0.0f;
            // Ends early if the pawn loses its skin; in that case the object is dropped without a
            // throw and with interaction forced off, and Moving is never set.
            while (normalizedTime < 1.0f && pawn.SkinSet)
            {
                normalizedTime += Time.deltaTime / 0.3f;
                float t = Curves.smooth.Evaluate(normalizedTime);

                // pickupAnimationCurve adds lift along the head's up axis on top of the lerp; a
                // curve value of 1 at normalizedTime 0.5 raises the object one extra unit at that
                // moment.
                this.rigidbody.position = Vector3.Lerp(transform.position, targetPoint.position + targetPoint.up * offset, t) + targetPoint.up * pickupAnimationCurve.Evaluate(normalizedTime);
                this.rigidbody.rotation = Quaternion.Lerp(transform.rotation, targetPoint.rotation, t);

                yield return null;
            }

            ResetIdleTime();

            if (pawn.SkinSet)
            {
                Moving = true;
            }
            else
            {
                Drop(true, true, false);
            }
        }
    }

    /// <summary>
    /// Reverses Pickup. sync calls pawn.Drop(false), disableInteraction forces the interaction
    /// colliders back to their inactive state, and throwObject adds a one-off velocity change
    /// forward and up.
    /// </summary>
    public void Drop(bool sync = true,bool disableInteraction = false, bool throwObject = true)
    {
        if(!Active) return;

        Active = false;
        Moving = false;
        
        _currentPickupDelay = PickupDelay;

        try { dropEvent.Invoke(); }
        catch {
            Debug.LogError(
                $"MovableObject's DropEvent is broken ({Level.gameObject.name} - {gameObject.name})");
        }
        
        

        if (sync)
        {
            pawn.Drop(false);
        }

        if (pawn.Inventory.ToolEquipped)
        {
            pawn.Inventory.Tool.Toggle(true);
        }

        pawn = null;

        if (disableInteraction)
        {
            ToggleInteractionState(false, true);
        }

        PhysicsObject.Toggle(true);

        // Coroutines cannot start on an inactive object, so a drop from OnDisable skips the throw
        // and the save and only clears the pickup handle.
        if(!gameObject.activeInHierarchy)
        {
            _pickupSequence = null;
            return;
        }

        if (throwObject)
        {
            rigidbody.AddForce(transform.forward * dropForceForward + transform.up * dropForceUp, ForceMode.VelocityChange);
        }

        // Restarting the save sequence makes the two-second wait count from the latest drop.
        if (saveSequenceCoroutine != null)
        {
            StopCoroutine(saveSequenceCoroutine);
        }
        saveSequenceCoroutine = StartCoroutine(SaveSequence());
        
        // Stops an unfinished pickup animation, for example a drop that happens while the object
        // is still easing toward the head.
        if(_pickupSequence == null) return;
        StopCoroutine(_pickupSequence);
        _pickupSequence = null;
    }

    public void Select(Pawn pawn)
    {
        Pickup(pawn);
    }
    
    public void Deselect()
    {
        Drop();
    }

    public void ReleaseBillboardEntities()
    {
        if (_movableObjectBillboardController != null)
        {
            _movableObjectBillboardController.ReleaseAll(false);
        }
    }

    /// <summary>
    /// Disappear only acts once visible is true, so Appear has to run before water contact can hide
    /// the object.
    /// </summary>
    public void Appear()
    {
        if (visible)
        {
            return;
        }

        visible = true;
        gameObject.SetActive(true);
    }

    private void Disappear()
    {
        if(!visible) return;

        if (_movableObjectBillboardController != null)
        {
            _movableObjectBillboardController.ReleaseAll(true);
        }

        visible = false;
        gameObject.SetActive(false);

        // The effect is spawned at the pose the object had when it was hidden.
        if (disappearEffects.Enabled)
        {
            EffectManager.Spawn(new EffectBuilder(disappearEffects.Value, new EffectSettings(transform.position, transform.rotation)));
        }
    }

    /// <summary>
    /// t grows by deltaTime/2 each frame, so the pose is saved after about two seconds; a pickup in
    /// that window ends the coroutine without saving.
    /// </summary>
    private IEnumerator SaveSequence()
    {
        float t = 0;

        while (t < 1)
        {
            t += Time.deltaTime / 2;

            if (Active)
            {
                yield break;
            }

            yield return null;
        }

        SaveManager.I.CurrentLevel.UpdateMovableObject(elementIndex, transform.localScale, transform.position, transform.rotation);
    }

    /// <summary>
    /// When Drop is called from here the object is already inactive, so Drop skips the throw and
    /// the save.
    /// </summary>
    public override void OnDisable()
    {
        base.OnDisable();

        if (Active)
        {
            Drop(true, false, false);
        }
    }

    public void OnLateUpdate(float deltaTime, bool force)
    {
        Vector3 transformPosition = transform.position;
        if (billboard != null)
        {
            billboardSet(transformPosition);
        }

        // Pickup only checks that this value is not positive, so it can keep falling below zero.
        _currentPickupDelay -= deltaTime;

        if (Moving)
        {
            // While the pawn moves, idleTime keeps moving ahead, so the player's billboard entity
            // is released; after 0.5 seconds of standing still it is shown again.
            if (pawn && pawn.Movement.MoveVelocity != Vector3.zero)
            {
                ResetIdleTime();
            }

            if (_movableObjectBillboardController)
            {
                if (pawn is Player player)
                {
                    if (Time.time > idleTime)
                    {
                        _movableObjectBillboardController.GetEntity(player);
                    }
                    else
                    {
                        _movableObjectBillboardController.ReleaseBillboardEntity(player);
                    }
                }
            }
        }

        if (Moving)
        {
            // A squared distance above 4 means more than 2 units from the head point, for example
            // when the object is blocked by geometry; it is then dropped with the default throw.
            if ((targetPoint.position - transformPosition).sqrMagnitude > 4)
            {
                Drop();
            }
        }

        if (previousPosition != Vector3.zero)
        {
            if ((previousPosition - transformPosition).sqrMagnitude > 4)
            {
                previousPosition = transformPosition;
                if (saveSequenceCoroutine != null)
                {
                    StopCoroutine(saveSequenceCoroutine);
                }
                saveSequenceCoroutine = StartCoroutine(SaveSequence());
            }
        }
    }

    private void SetBilboardOnSphere(Vector3 transformPosition)
    {
        // On a sphere, up is the direction away from the world origin: at (0,10,0) with
        // billboardOffset 3.5 the billboard sits at (0,13.5,0).
        var position = transformPosition + transformPosition.normalized * billboardOffset;
        billboard.transform.SetPositionAndRotation(position, _playerCameraController.Rotation);
    }
    
    private void SetBilboardOnFlat(Vector3 transformPosition)
    {
        // On a flat level the billboard is raised along world up by billboardOffset and turned to
        // the camera's rotation.
        var position = transformPosition + Vector3.up * billboardOffset;
        billboard.transform.SetPositionAndRotation(position, _playerCameraController.Rotation);
    }

    /// <summary>
    /// Only acts while carried. Each cross product gives an axis that turns the body's up or
    /// forward toward the head point's, scaled by rotationSpeed. Position uses a pull toward the
    /// point offset above the head, and both velocities then lose a share per step: with
    /// movementDamping 10 and a step of 0.02, 20% of the velocity is removed.
    /// </summary>
    public void OnFixedUpdate(float fixedDeltaTime, bool force)
    {
        if (!Moving)
        {
            return;
        }

        Vector3 alignTowards1 = Vector3.Cross(-targetPoint.up, rigidbody.rotation * Vector3.up);
        Vector3 alignTowards2 = Vector3.Cross(-targetPoint.forward, rigidbody.rotation * Vector3.forward);

        rigidbody.angularVelocity += alignTowards1 * (rotationSpeed * Time.fixedDeltaTime);
        rigidbody.angularVelocity += alignTowards2 * (rotationSpeed * Time.fixedDeltaTime);

        rigidbody.angularVelocity -= rigidbody.angularVelocity * (rotationDamping * Time.fixedDeltaTime);

        rigidbody.velocity += (targetPoint.position + targetPoint.up * offset - transform.position) * (movementSpeed * fixedDeltaTime);
        rigidbody.velocity -= rigidbody.velocity * (movementDamping * fixedDeltaTime);
    }

    public void OnInteractionEnter(Pawn pawn)
    {
        // No interaction while swimming or underwater; OnInteractionStay checks the same rule on
        // every call, so the state follows changes in movement.
        if (pawn.Movement.MovementType == MovementType.Swimming || pawn.Movement.MovementType == MovementType.Underwater)
        {
            return;
        }

        ToggleInteractionState(true);

        if (!_movableObjectBillboardController)
        {
            return;
        }

        if (pawn is not Player player)
        {
            return;
        }

        _movableObjectBillboardController.GetEntity(player);
    }

    public void OnInteractionStay(Pawn pawn)
    {
        ToggleInteractionState(pawn.Movement.MovementType != MovementType.Swimming && pawn.Movement.MovementType != MovementType.Underwater);
    }

    public void OnInteractionExit(Pawn pawn)
    {
        ToggleInteractionState(false);

        if (!_movableObjectBillboardController)
        {
            return;
        }

        if (pawn is not Player player)
        {
            return;
        }

        _movableObjectBillboardController.ReleaseBillboardEntity(player);
    }

    private void OnCollisionEnter(Collision other)
    {
        // Contact with any collider on the water layer hides the object through Disappear.
        if (waterLayer.LayerMaskContainsLayer(other.collider.gameObject.layer))
        {
            Disappear();
        }
    }

    /// <summary>
    /// Does nothing when already in the requested state unless force is set; Drop passes force so
    /// the inactive state is applied again. In scaling mode only the active collider's radius
    /// changes; otherwise the two colliders swap which one is enabled.
    /// </summary>
    private void ToggleInteractionState(bool enable, bool force = false)
    {
        if (interactionStateEnabled == enable && !force)
        {
            return;
        }

        interactionStateEnabled = enable;

        if (scaleInteractColliderOnEnter)
        {
            SetColliderSize(enable ? _activeColliderSize : _inactiveColliderSize);
        }
        else
        {
            interactionInactiveCollider.enabled = !enable;
            interactionActiveCollider.enabled = enable;
        }
    }

    private void ResetIdleTime()
    {
        idleTime = Time.time + 0.5f;
    }

    /// <summary>
    /// Enables the active collider, disables the inactive one and reads both radii, then shrinks
    /// the active one to the inactive radius, so in scaling mode one collider serves both states.
    /// For collider types other than sphere or capsule the cached size keeps its previous value,
    /// which is zero on the first call.
    /// </summary>
    private void CacheInteractColliderSizes()
    {
        interactionActiveCollider.enabled = true;
        interactionInactiveCollider.enabled = false;

        _inactiveColliderSize = interactionInactiveCollider switch
        {
            SphereCollider sphere => sphere.radius,
            CapsuleCollider capsule => capsule.radius,
            _ => _inactiveColliderSize
        };

        _activeColliderSize = interactionActiveCollider switch
        {
            SphereCollider sphere => sphere.radius,
            CapsuleCollider capsule => capsule.radius,
            _ => _activeColliderSize
        };

        SetColliderSize(_inactiveColliderSize);
    }

    /// <summary>
    /// Only the active collider is resized; collider types other than sphere and capsule are left
    /// as they are.
    /// </summary>
    private void SetColliderSize(float radius)
    {
        switch (interactionActiveCollider)
        {
            case SphereCollider sphere:
                sphere.radius = radius;
                break;

            case CapsuleCollider capsule:
                capsule.radius = radius;
                break;
        }
    }

    /// <summary>
    /// Keeps the billboard placement in step when the level's surface type changes after
    /// Initialize.
    /// </summary>
    [CalledByEvent]
    private void OnSurfaceTypeChanged(LevelSurfaceType surfaceType)
    {
        SetSurfaceType(surfaceType);
    }
}
