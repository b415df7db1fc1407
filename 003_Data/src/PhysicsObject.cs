/*
 * Applies a per-body gravity to a Rigidbody each fixed step, pulling toward the world origin on a
 * spherical level or along negative world up on a flat one. Initialize picks the handler from the
 * level's surface type and subscribes to surface changes so the handler can be swapped later, and
 * OnFixedUpdate forwards to whichever handler is current. While IsResetting, the same acceleration
 * is applied in the opposite direction, and Toggle(false) stops the body by zeroing both
 * velocities.
 */
using System;
using Rennotra.ProcessManagement;
using UnityEngine;
using UnityEngine.Assertions;

public class PhysicsObject : LevelElement, IFixedUpdate, IExecutableElement
{
    #region Delegates
    private delegate void FixedUpdate(float fixedDeltaTime, params bool[] args);
    #endregion

    #region Fields
    [SerializeField]
    private float gravityMultiplier = 10f;

    [Space]
    [SerializeField]
    private Collider collider;
    [SerializeField]
    private Rigidbody rigidbody;

    /// <summary>
    /// Null until Initialize or a surface change sets it, so OnFixedUpdate throws if it is called
    /// before Initialize.
    /// </summary>
    private FixedUpdate fixedUpdate;
    #endregion

    #region Properties
    public Collider Collider => collider;
    public Rigidbody Rigidbody => rigidbody;
    public bool Active { get; private set; }
    public bool IsResetting { get; set; }
    #endregion

    #region Function - OnDestroy
    private void OnDestroy()
    {
        EventManager.Events.OnSurfaceTypeChanged.RemoveListener(OnSurfaceTypeChanged);
    }

    #endregion

    #region Function - Reset
    /// <summary>
    /// Unity calls Reset when the component is added or reset in the Inspector, which fills both
    /// references from this object or its children.
    /// </summary>
    private void Reset()
    {
        collider = GetComponentInChildren<Collider>();
        rigidbody = GetComponentInChildren<Rigidbody>();
    }

    #endregion

    #region Function - Initialize
    public override void Initialize(Level level, Action onInitialized = null)
	{
        Active = true;

        SetSurfaceType(level.LevelSurfaceType);

        base.Initialize(level, onInitialized);
        EventManager.Events.OnSurfaceTypeChanged.AddListener(OnSurfaceTypeChanged);
    }

    private void SetSurfaceType(LevelSurfaceType surfaceType)
    {
        if (surfaceType == LevelSurfaceType.Flat)
        {
            fixedUpdate = FixedUpdateOnFlat;
            return;
        }

        fixedUpdate = FixedUpdateOnSphere;
    }

    #endregion

    #region Function - Toggle
    public void Toggle(bool enable)
    {
        // A call with the current state does nothing, so velocities are only zeroed on a real
        // switch to inactive.
        if (Active == enable) return;

        if (enable)
        {
            Active = true;

            return;
        }

        Active = false;

        rigidbody.velocity = Vector3.zero;
        rigidbody.angularVelocity = Vector3.zero;
    }
    #endregion

    #region Function - FixedUpdate

    private void FixedUpdateOnSphere(float fixedDeltaTime, params bool[] args)
    {
        // The resetting push ignores Active, so an inactive body still moves away from the origin.
        if (IsResetting)
        {
            rigidbody.velocity += fixedDeltaTime * gravityMultiplier * Level.LevelSurfaceGravity * rigidbody.position.normalized;
            return;
        }

        if (gravityMultiplier == 0 || !Active) return;

        // Each step the velocity changes by fixedDeltaTime × multiplier × gravity: with 0.02 and
        // 10, that is 0.2 times LevelSurfaceGravity toward the origin. A body at the origin gets
        // no pull because its normalized position is zero.
        rigidbody.velocity -= fixedDeltaTime * gravityMultiplier * Level.LevelSurfaceGravity * rigidbody.position.normalized;

    }

    private void FixedUpdateOnFlat(float fixedDeltaTime, params bool[] args)
    {
        if (IsResetting)
        {
            rigidbody.velocity += fixedDeltaTime * gravityMultiplier * Level.LevelSurfaceGravity * Vector3.up;
            return;
        }

        if (gravityMultiplier == 0 || !Active) return;

        rigidbody.velocity -= fixedDeltaTime * gravityMultiplier * Level.LevelSurfaceGravity * Vector3.up;
    }

    public void OnFixedUpdate(float fixedDeltaTime, bool force)
    {
        // The force flag reaches the handler as its args array.
        fixedUpdate.Invoke(fixedDeltaTime, force);
    }

    #endregion

    #region Functions - Events

    [CalledByEvent]
    private void OnSurfaceTypeChanged(LevelSurfaceType surfaceType)
    {
        SetSurfaceType(surfaceType);
    }
    #endregion
}
