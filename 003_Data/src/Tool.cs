/*
 * Drives a pooled hand-held tool for a Pawn: it attaches to one of the skin's hand points, shows
 * or hides itself and its trails, and turns the pawn's tool animation into hits. Initialize must
 * run before OnUpdate, Toggle, OnSmashHit or FinishAction, because all of them read _pawn and
 * _baseTransform. Tool types outside SmashTools are handled each frame through OnUpdate and Slash,
 * which sweep raycasts across an arc in step with animator layer 1. Types in SmashTools hit only
 * when OnSmashHit is called, using one overlap sphere. Both paths feed DetectInteraction, which
 * uses _detectedColliders to strike each collider once per swing, and Slash ends by calling
 * FinishAction to set the pawn's cooldown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.Repositories.EffectRepository;
using DG.Tweening;
using Managers;
using Managers.Pool;
using MEC;
using Managers.Effect;
using Sirenix.OdinInspector;
using UnityEngine;
using Random = UnityEngine.Random;

public class Tool : MonoBehaviour, IPoolable
{
    [SerializeField]
    private ToolData toolData;

    [SerializeField]
    private Transform handle;

    [SerializeField]
    private Optional<Transform> end;

    [Space]
    [SerializeField]
    private Animator animator;

    [Space]
    [SerializeField]
    private TrailRenderer[] trails;

    protected Pawn _pawn;

    /// <summary>
    /// The pawn skin's transform, which all attack origins and directions are measured from.
    /// </summary>
    private Transform _baseTransform;

    protected bool _active;
    private bool _initialized;
    private bool _trailsEnabled;

    /// <summary>
    /// Animator layer 1 normalized time reached by the last sweep; its integer part counts
    /// completed loops, and 0 means no swing is being tracked.
    /// </summary>
    private float _interactionPreviousTime;
    /// <summary>
    /// Animation speed read when the tool was last shown, used as the divisor in FinishAction.
    /// </summary>
    private float _lastAttackAnimationSpeed;

    /// <summary>
    /// Colliders already hit during the current swing; cleared whenever a new swing or loop begins.
    /// </summary>
    private readonly List<Collider> _detectedColliders = new List<Collider>();

    /// <summary>
    /// Fixed buffers for the non-allocating physics queries; any hits beyond 20 in one query are
    /// dropped.
    /// </summary>
    private readonly RaycastHit[] _hits = new RaycastHit[20];
    private readonly Collider[] _smashHits = new Collider[20];

    /// <summary>
    /// Tool types that hit through OnSmashHit's sphere instead of the per-frame raycast sweep.
    /// </summary>
    private static readonly List<ToolType> SmashTools = new List<ToolType>
    {
        ToolType.Sword,
        ToolType.Pickaxe,
        ToolType.Universal
    };

    public Transform End => end.Value;

    private IEnumerable<TrailRenderer> Trails => trails;

    public ToolData ToolData => toolData;

    private Transform Handle => handle;

    public Tool ToolPrefab
    {
        get;
        private set;
    }

    public bool Interrupted
    {
        get;
        set;
    }

    private int AttackLayerMask
    {
        get;
        set;
    }

    public readonly World.ToolModifiers Modifiers = new World.ToolModifiers();

    public void OnSpawn()
    {
    }


    public virtual void OnReturn()
    {
        // The guard makes a second return do nothing until Initialize runs again.
        if (!_initialized)
        {
            return;
        }

        _initialized = false;

        Toggle(false, false, true);
    }


    private void OnDisable()
    {
        // Disabling the object hands it back to the pool under the prefab it was created from,
        // which in turn triggers OnReturn.
        PoolManager.Return(ToolPrefab, this);
    }


    public virtual void Initialize(Pawn pawn, ToolData data, Tool toolPrefab)
    {
        _pawn = pawn;
        _baseTransform = _pawn.Skin.transform;

        toolData = data;

        ToolPrefab = toolPrefab;

        // Keeps the animator's visibility state when the object is disabled and enabled again.
        animator.keepAnimatorStateOnDisable = true;

        Transform transform = base.transform;

        AttackLayerMask = (int)AssetManager.I.Assets.Layers.attackable |
                          (int)AssetManager.I.Assets.Layers.interactable;

        // Forced, so the tool starts hidden with trails off whatever _active held before it was
        // pooled.
        Toggle(false, false, true);

        // Detached first so the scale reset to one is not made relative to a previous parent.
        transform.SetParent(null);
        transform.localScale = Vector3.one;

        this.transform.SetParent(toolData.Hand == ToolHand.Left
            ? _pawn.Skin.LeftHandPoint
            : _pawn.Skin.RightHandPoint);

        transform.localRotation = Quaternion.identity;

        // Places the handle, not the pivot, on the hand point by copying the prefab's
        // pivot-to-handle offset. For example, a prefab whose pivot sits 0.3 above its handle
        // gives a local position of (0, 0.3, 0) at unit scale.
        Vector3 offset = toolPrefab.transform.position - toolPrefab.Handle.position;

        this.transform.localPosition =
            new Vector3(offset.x * transform.localScale.x,
                offset.y * transform.localScale.y,
                offset.z * transform.localScale.z);

        _initialized = true;
    }


    public virtual void OnUpdate(float deltaTime)
    {
        if (!_active)
        {
            return;
        }

        if (!_pawn.SkinSet)
        {
            return;
        }

        if (_pawn.Combat.AbilityInProgress || _pawn.Combat.AbilityInCasting)
        {
            return;
        }

        if (_pawn.Actions.CurrentState != PawnActions.State.UsingTool ||
            _pawn.Skin.Animator.GetCurrentAnimatorStateInfo(1).IsTag("Empty") ||
            _pawn.Skin.Animator.GetNextAnimatorStateInfo(1).IsTag("Empty"))
        {
            // The clear runs only on the first frame out of the swing, and the zero time marks
            // that it has been done.
            if (_interactionPreviousTime == 0)
            {
                return;
            }

            _interactionPreviousTime = 0;

            _detectedColliders.Clear();

            return;
        }

        if (!_pawn.Inventory.ToolEquipped)
        {
            return;
        }

        // Smash tools hit through OnSmashHit, so they skip the sweep.
        if (SmashTools.Contains(_pawn.Inventory.Tool.toolData.Type))
        {
            return;
        }

        Slash();
    }


    public void Toggle(bool enable, bool animate = true, bool force = false)
    {
        if (_active == enable &&
            !force)
        {
            return;
        }

        _active = enable;

        if (enable)
        {
            // _active has already been set, so enabling an inactive object only records the state
            // and leaves the animator untouched.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            if (animate)
            {
                animator.SetTrigger(AnimHash.Appear);
            }

            animator.SetBool(AnimHash.Visible, true);

            // The speed is sampled here, so a change in the pawn's attributes affects FinishAction
            // only after the next show.
            _lastAttackAnimationSpeed = _pawn
                ? _pawn.Attributes.GetAnimationSpeed()
                : 0;
        }
        else
        {
            if (gameObject.activeInHierarchy)
            {
                if (animate)
                {
                    animator.SetTrigger(AnimHash.Disappear);
                }

                animator.SetBool(AnimHash.Visible, false);
            }

            // The force flag is passed on so a forced hide also resets the trails whatever their
            // cached state.
            ToggleTrails(false, force);
        }
    }


    public void ShowToolTrails()
    {
        ToggleTrails(true);
    }


    public void HideToolTrails()
    {
        ToggleTrails(false);
    }


    public void ToggleTrails(bool enable, bool force = false)
    {
        // The cached flag skips setting every renderer when nothing would change.
        if (_trailsEnabled == enable &&
            !force)
        {
            return;
        }

        _trailsEnabled = enable;

        foreach (TrailRenderer trail in Trails)
        {
            trail.emitting = enable;
        }
    }


    public void OnSmashHit()
    {
        if (!SmashTools.Contains(_pawn.Inventory.Tool.ToolData.Type))
        {
            return;
        }

        // Cleared so that a previous smash leaves no stale colliders in the buffer.
        Array.Clear(_smashHits, 0, _smashHits.Length);
        _detectedColliders.Clear();

        // The sphere's radius equals its forward offset, so its rear edge touches the body point.
        // With AttackRange 3 the radius is 2 and the centre lies 2 ahead, so the sphere reaches 4
        // ahead.
        float radius = _pawn.Attributes.AttackRange.Value / 1.5f;

        Vector3 bodyCenter = _baseTransform.TransformPoint(_pawn.Data.InteractionBodyOffset);
        Vector3 forward = _baseTransform.forward * radius;

        Vector3 smashCenter = bodyCenter + forward;

        SpawnHitVFX(_baseTransform, smashCenter);

        int thisOverlapSmashHitCount = Physics.OverlapSphereNonAlloc(
            smashCenter,
            radius,
            _smashHits,
            AttackLayerMask);

        for (int i = 0; i < thisOverlapSmashHitCount; i++)
        {
            // The loop stops as soon as the attacking pawn is no longer alive.
            if (!_pawn.State.Alive)
            {
                break;
            }

            Collider targetCollider = _smashHits[i];

            if (targetCollider == null)
            {
                continue;
            }

            // The pawn's own colliders are skipped so it never hits itself.
            if (_pawn.Skin.AttackableCollidersContains(targetCollider))
            {
                continue;
            }

            DetectInteraction(targetCollider);
        }
    }

    private void SpawnHitVFX(Transform baseTransform, Vector3 smashCenter)
    {
        if (!ToolData.HitVFX.Any() &&
            !Modifiers.HitVFX.Any())
        {
            return;
        }

        (Collider, Vector3) grounded =
            EnvironmentManager.TransformFloatingPositionToGrounded(baseTransform, smashCenter, -baseTransform.up);

        Vector3 groundedPosition = grounded.Item2;
        Quaternion rotation =
            grounded.Item1 != null
                ? grounded.Item1.transform.rotation
                : baseTransform.rotation;

        // The tool's own hit effects and the modifier effects are spawned as two separate sets at
        // the same grounded spot.
        EffectManager.Spawn(new EffectBuilder
        (
            ToolData.HitVFX,
            new EffectSettings
            (
                groundedPosition,
                rotation,
                default,
                default,
                default,
                true,
                true
            )));

        EffectManager.Spawn(new EffectBuilder
        (
            Modifiers.AllHitVFX,
            new EffectSettings
            (
                groundedPosition,
                rotation,
                default,
                default,
                default,
                true,
                true
            )));
    }


    private void Slash()
    {
        if (_pawn.State.Frozen ||
            _pawn.State.CombatBusy)
        {
            return;
        }

        float thisInteractionTime =
            _pawn.Skin.Animator.GetCurrentAnimatorStateInfo(1).normalizedTime;

        // The fractional part is the progress within the current animation loop.
        float normalizedCurrentInteractionTime = thisInteractionTime % 1;

        // Within one loop of the last sweep, nothing is swept before the active window opens at
        // ToolTimeOffsetStart.
        if (thisInteractionTime - _interactionPreviousTime <= 1 &&
            normalizedCurrentInteractionTime < _pawn.Data.ToolTimeOffsetStart)
        {
            return;
        }

        int hitChecksCount = 1;

        // Past the window's end, the time is clamped to that end in the previous sweep's loop. For
        // example, with an end of 0.6, a previous time of 1.3 and a current time of 1.8, the sweep
        // runs to 1.6; on the next frame the clamp gives 1.6 again, which equals the previous
        // time, so the method returns.
        if (normalizedCurrentInteractionTime > _pawn.Data.ToolTimeOffsetEnd)
        {
            thisInteractionTime =
                Mathf.FloorToInt(_interactionPreviousTime) +
                _pawn.Data.ToolTimeOffsetEnd;

            if (thisInteractionTime == _interactionPreviousTime)
            {
                return;
            }

            hitChecksCount += 1;
        }

        Vector3 origin = _baseTransform.TransformPoint(Vector3.up);

        // DamageRange is a total angle in degrees, split evenly on either side of the pawn's
        // forward direction.
        Quaternion leftRotationLimit =
            Quaternion.AngleAxis(-_pawn.Data.DamageRange / 2.0f, Vector3.down);

        Quaternion rightRotationLimit =
            Quaternion.AngleAxis(_pawn.Data.DamageRange / 2.0f, Vector3.down);

        float interactionRange =
            _pawn.Attributes.AttackRange.Value;

        // The limit directions are scaled by AttackRange, so each ray's length later comes from
        // its direction's magnitude.
        Vector3 directionLimitA =
            _baseTransform.TransformDirection(
                leftRotationLimit * Vector3.forward * interactionRange);

        Vector3 directionLimitB =
            _baseTransform.TransformDirection(
                rightRotationLimit * Vector3.forward * interactionRange);

        Vector3 directionFrom =
            directionLimitA;

        Vector3 directionTo =
            directionLimitB;

        if (thisInteractionTime - _interactionPreviousTime <= 1)
        {
            float previousNormalizedInteractionTime =
                _interactionPreviousTime % 1;

            // A smaller fraction than last time means the animation looped, so the sweep restarts
            // from the window's start and a new swing may hit the same colliders again.
            if (previousNormalizedInteractionTime > normalizedCurrentInteractionTime)
            {
                previousNormalizedInteractionTime = 0;
                _detectedColliders.Clear();
            }

            // Only the part of the arc covered since the last sweep is cast. InverseLerp clamps
            // the result to 0..1, so with a window of 0.2 to 0.6 a previous fraction of 0.3 starts
            // at 25% of the arc and a current 0.8 ends at 100%.
            directionFrom = Vector3.Slerp(
                directionLimitA,
                directionLimitB,
                Mathf.InverseLerp(
                    _pawn.Data.ToolTimeOffsetStart,
                    _pawn.Data.ToolTimeOffsetEnd,
                    previousNormalizedInteractionTime));

            directionTo = Vector3.Slerp(
                directionLimitA,
                directionLimitB,
                Mathf.InverseLerp(
                    _pawn.Data.ToolTimeOffsetStart,
                    _pawn.Data.ToolTimeOffsetEnd,
                    normalizedCurrentInteractionTime));
        }
        else
        {
            // More than one loop has passed since the last sweep, so the whole arc is swept and it
            // counts as a new swing.
            _detectedColliders.Clear();
        }

        float checkDirectionAngle =
            Vector3.Angle(directionFrom, directionTo);

        // About one ray per 6 degrees of arc, so a 30 degree step gives 5 rays at 0, 0.25, 0.5,
        // 0.75 and 1. With a single check the step is infinite, so only the ray at 0 is cast.
        hitChecksCount = Mathf.Max(
            hitChecksCount,
            Mathf.FloorToInt(checkDirectionAngle / 6));

        Array.Clear(_hits, 0, _hits.Length);
        float slerpDeltaCurrent = 1.0f / (hitChecksCount - 1);

        for (float slerpValueCurrent = 0;
             slerpValueCurrent <= 1;
             slerpValueCurrent += slerpDeltaCurrent)
        {
            // Interrupted is set from outside this method and stops the remaining rays of this
            // sweep.
            if (Interrupted)
            {
                break;
            }

            Vector3 checkDirectionCurrent =
                Vector3.Slerp(directionFrom, directionTo, slerpValueCurrent);

            int thisRaycastHitCount = Physics.RaycastNonAlloc(
                origin + _baseTransform.TransformVector(_pawn.Data.InteractionBodyOffset),
                checkDirectionCurrent,
                _hits,
                checkDirectionCurrent.magnitude);

            for (int i = 0; i < thisRaycastHitCount; i++)
            {
                if (_hits[i].collider == null)
                {
                    continue;
                }

                DetectInteraction(_hits[i].collider);
            }
        }

        // Recorded only after a full pass, so the next frame continues from here.
        _interactionPreviousTime = thisInteractionTime;

        FinishAction();
    }

    private void DetectInteraction(Collider targetCollider)
    {
        // Each collider counts once per swing, whether or not it leads to an attack.
        if (_detectedColliders.Contains(targetCollider))
        {
            return;
        }

        _detectedColliders.Add(targetCollider);

        IAttackable attackable = targetCollider.GetComponentInParent<IAttackable>();

        if (attackable == null)
        {
            return;
        }

        // Pawn targets receive the tool's hit effects, with this pawn as the source, before the
        // attack itself.
        if (attackable is PawnSkin skin)
        {
            if (skin.Pawn != null)
            {
                EffectApplicationContext context = new EffectApplicationContext
                {
                    source = _pawn
                };

                skin.Pawn.Effects.Add(ToolData.HitEffects, context);
            }
        }

        _pawn.Combat.Attack(attackable, AttackType.Melee);
    }


    public void FinishAction()
    {
        if (_pawn.Inventory.ToolEquipped)
        {
            if (_pawn.Inventory.Tool.ToolData.Type.Equals(ToolType.Sword))
            {
                // Cooldown is the attack period minus the time the animation takes. With
                // AttackSpeed 2, AttackDuration 0.3 and an animation speed of 1.5, this gives 0.5
                // - 0.2 = 0.3.
                _pawn.Combat.AttackCooldown =
                    1.0f / _pawn.Attributes.AttackSpeed.Value -
                    _pawn.Attributes.AttackDuration.Value / _lastAttackAnimationSpeed;

                return;
            }
        }

        // Tools other than swords use the same formula with GatherSpeed and set the gather
        // cooldown.
        _pawn.Combat.GatherCooldown =
            1.0f / _pawn.Attributes.GatherSpeed.Value -
            _pawn.Attributes.AttackDuration.Value / _lastAttackAnimationSpeed;
    }


    private void OnDrawGizmos()
    {
        if (!_pawn ||
            !_pawn.Inventory.ToolEquipped ||
            !DebugManager.I.Profile.ShowAttackRange)
        {
            return;
        }

        List<ToolType> types = new List<ToolType>
        {
            ToolType.Sword,
            ToolType.Pickaxe,
            ToolType.Universal
        };

        if (!types.Contains(_pawn.Inventory.Tool.toolData.Type))
        {
            return;
        }

        // Draws the same sphere that OnSmashHit tests against.
        float radius = _pawn.Attributes.AttackRange.Value / 1.5f;

        Vector3 bodyCenter = _baseTransform.TransformPoint(_pawn.Data.InteractionBodyOffset);
        Vector3 forward = _baseTransform.forward * radius;

        Vector3 smashCenter = bodyCenter + forward;

        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(smashCenter, radius);
    }

    public void ForceSetup()
    {
        if (end.Value == null)
        {
            // Fills End from the ToolPivot/End child when no end is assigned.
            end = new Optional<Transform>(transform.Find("ToolPivot").Find("End"), true);
        }
    }
}
