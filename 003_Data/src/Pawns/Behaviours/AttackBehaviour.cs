/*
 * Keeps the NPC engaged with one target inside attack range. It hands off to ApproachBehaviour
 * when the target leaves range, to ReturnHomeBehaviour when the NPC is past its home leash outside
 * combat or the target loses physics, and to IdleBehaviour when either side dies or the target
 * teleports. When the target dies, it scans the aggro sphere and approaches the first valid
 * hostile pawn, or goes home if none is found.
 */
using UnityEngine;

namespace Pawns.Behaviours
{
    public class AttackBehaviour : NPCBehaviour
    {
        private Pawn _target;
        private Transform _targetTransform;
        /// <summary>
        /// OverlapSphereNonAlloc fills at most these 100 slots, so any further colliders in range
        /// are not seen.
        /// </summary>
        private readonly Collider[] _pawnsInRange = new Collider[100];

        public AttackBehaviour(Pawn target)
        {
            _target = target;
            _targetTransform = _target.transform;
            target.OnDeathEvent.AddListener(OnTargetDeath);
        }

        public override void Initialize(NPC npc)
        {
            base.Initialize(npc);
            Npc.Combat.OnDamaged.AddListener(OnDamaged);
        }

        public override void OnDestroy()
        {
            Npc.Combat.OnDamaged.RemoveListener(OnDamaged);

            if (!_target)
                return;
            
            _target.OnDeathEvent.RemoveListener(OnTargetDeath);
        }

        public override void OnLateUpdate(float deltaTime)
        {
            Npc.Combat.InitialCastingAbilitiesCooldown -= deltaTime;

            if (!Npc.State.Alive || !_target ||!_target.State.Alive || _target.State.Teleporting) 
            {
                Npc.SetBehaviour(new IdleBehaviour());
                return;
            }

            // The home leash is ignored while combat is active.
            if (Npc.HomeDistanceSqr > Npc.Data.HomeDistanceMaxSqr && !Npc.Combat.Active)
            {
                Npc.SetBehaviour(new ReturnHomeBehaviour());
                return;
            }
            
            var targetDistanceSqr = NpcTransform.InverseTransformPoint(_targetTransform.position).SetY(0).sqrMagnitude;
            if (targetDistanceSqr > Npc.Attributes.AttackRange.ValueSqr)
            {
                Npc.SetBehaviour(new ApproachBehaviour(_target));
                return;
            }

            if (!_target.PhysicsEnabled)
            {
                _target.OnDeathEvent.RemoveListener(OnTargetDeath);
                _target = null;
                _targetTransform = null;
                Npc.SetBehaviour(new ReturnHomeBehaviour());
                return;
            }
            
            // With line of sight the method returns before any movement. Only when sight is lost
            // does the NPC close in.
            if (Npc.CanSee(_targetTransform))
                return;
            
            // Stops when closer than about 0.32 units (the square root of 0.1) or while a tool is
            // in use.
            if (targetDistanceSqr < 0.1f || Npc.Actions.CurrentState == PawnActions.State.UsingTool)
            {
                Npc.MoveSpeed = 0;
                return;
            }

            // Uses the same ramped movement as ApproachBehaviour: below speed 1 it accelerates,
            // and above it the move amount is the smaller of the distance and 1.
            var targetDistance = targetDistanceSqr < 1 ? Mathf.Sqrt(targetDistanceSqr) : Npc.MoveSpeed;
            
            if (Npc.MoveSpeed < 1)
            {
                Npc.Movement.MoveToPoint(_targetTransform.position, targetDistance);
                Npc.MoveSpeed += Npc.Data.MoveAcceleration * deltaTime;
                return;
            }
            
            Npc.Movement.MoveToPoint(_targetTransform.position, targetDistance < 1 ? Mathf.Sqrt(targetDistanceSqr) : 1);
        }

        public override void OnDamaged(Pawn attacker)
        {
            // Combat is activated first, and then the base handler may replace this behaviour with
            // a FleeBehaviour or an ApproachBehaviour toward the attacker, depending on the
            // behaviour data.
            Npc.Combat.ActivateCombat(3f);
            base.OnDamaged(attacker);
        }

        private void OnTargetDeath(AttackType attackType)
        {
            // Clearing both fields first means no later frame acts on the dead target.
            _target = null;
            _targetTransform = null;
            
            if (Npc == null || !Npc.State.Alive)
                return;

            var count = Physics.OverlapSphereNonAlloc(NpcTransform.position,
                                          Npc.Data.AggroRange,
                                          _pawnsInRange,
                                          AssetManager.I.Assets.Layers.pawn | AssetManager.I.Assets.Layers.mountable);

            for (var i = 0; i < count; i++)
            {
                var targetCollider = _pawnsInRange[i];
                // Skips empty slots and any collider that Npc.Skin.AttackableCollidersContains
                // reports.
                if (targetCollider == null || Npc.Skin.AttackableCollidersContains(targetCollider))
                    continue;

                if (!FindTarget(targetCollider, out var target))
                    continue;

                Npc.SetBehaviour(new ApproachBehaviour(target));
                return;
            }
            
            Npc.SetBehaviour(new ReturnHomeBehaviour());
        }

        /// <summary>
        /// Looks for a Pawn on the collider's transform and otherwise for the Pawn of a Mountable
        /// there. It accepts only living, non-teleporting pawns of a different gang whose Type is
        /// not equal to Friend.
        /// </summary>
        private bool FindTarget(Collider targetCollider, out Pawn target)
        {
            target = targetCollider.transform.GetComponent<Pawn>();

            if (target == null)
            {
                targetCollider.transform.TryGetComponent(out Mountable mountable);
                target = mountable != null ? mountable.Pawn : null;
            }

            if (target == null)
                return false;

            return target.State.Alive
                   && target.Data.Gang != Npc.Data.Gang 
                   && !target.State.Teleporting 
                   && target.Data.Type != PawnType.Friend;
        }
    }
}
