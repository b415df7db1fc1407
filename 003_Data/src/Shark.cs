using System;
using UnityEngine;

/// <summary>
/// Hunts a pawn that stayed in the water too long: it appears some way off, swims at the pawn and
/// kills it on reaching it. If the pawn leaves the water or dies first, the shark goes back to its
/// pool. An instant shark kills at once.
/// </summary>
public class Shark : LevelElement
{
    [SerializeField] private float spawnDistance = 12f;
    [SerializeField] private float spawnDepth = 1f;
    [SerializeField] private float swimSpeed = 6f;
    [SerializeField] private float attackDistance = 1f;

    private Shark _prefab;
    private Pawn _target;
    private Transform _transform;

    public override void Initialize(Level level, Action onInitialized = null)
    {
        _transform = transform;
        base.Initialize(level, onInitialized);
    }

    /// <summary>
    /// The prefab is kept so the shark can return itself to the pool it was spawned from.
    /// </summary>
    public void Setup(Shark prefab, Pawn target, bool instant)
    {
        _prefab = prefab;
        _target = target;

        if (!TargetInWater())
        {
            Leave();
            return;
        }

        if (instant)
        {
            Attack();
            return;
        }

        Transform targetTransform = target.transform;
        Vector3 up = targetTransform.up;
        // Starts behind the pawn, slightly under the surface, along the pawn's own horizontal plane.
        Vector3 away = Vector3.ProjectOnPlane(-targetTransform.forward, up).normalized;

        if (away == Vector3.zero)
            away = Vector3.ProjectOnPlane(Vector3.forward, up).normalized;

        _transform.position = targetTransform.position + away * spawnDistance - up * spawnDepth;
        _transform.rotation = Quaternion.LookRotation(-away, up);
    }

    private void Update()
    {
        if (!Initialized || _target == null)
            return;

        if (!TargetInWater())
        {
            Leave();
            return;
        }

        Vector3 targetPosition = _target.transform.position;
        Vector3 position = Vector3.MoveTowards(_transform.position, targetPosition, swimSpeed * Time.deltaTime);
        Vector3 direction = targetPosition - position;

        if (direction.sqrMagnitude > 0.0001f)
            _transform.rotation = Quaternion.LookRotation(direction, _target.transform.up);

        _transform.position = position;

        if ((targetPosition - position).sqrMagnitude <= attackDistance * attackDistance)
            Attack();
    }

    private bool TargetInWater()
    {
        return _target != null
               && _target.State.Alive
               && _target.Movement.MovementType == MovementType.Swimming;
    }

    private void Attack()
    {
        _target.Kill(AttackType.Shark);
        Leave();
    }

    private void Leave()
    {
        _target = null;

        if (_prefab != null)
            PoolManager.Return(_prefab, this);
        else
            Destroy(gameObject);
    }
}
