/*
 * Chases one target pawn each late update and picks, in priority order, one of these: give up,
 * cast an ability, return home, switch to AttackBehaviour once inside attack range, stand still
 * while a tool is in use, or move toward the target. OnFixedUpdate adds up squared step lengths,
 * and ShouldReturnHome compares that total once per interval to judge whether the NPC is stuck.
 * The constructor subscribes to the target's death event and Initialize to the NPC's damage event;
 * OnDestroy removes both.
 */
using System.Linq;
using UnityEngine;

namespace Pawns.Behaviours
{
    public sealed class ApproachBehaviour : NPCBehaviour
    {
        private Pawn _targetPawn;
        private Transform _targetTransform;
        private Vector3 _previousNpcPosition;
        private float _stuckCheckTime;
        private float _stuckCheckDistanceTraveledSqr;
        
        public ApproachBehaviour(Pawn target)
        {
            _targetPawn = target;
            _targetTransform = _targetPawn.transform;
            _targetPawn.OnDeathEvent.AddListener(OnTargetDeath);
        }

        public override void OnDestroy()
        {
            Npc.Combat.OnDamaged.RemoveListener(OnDamaged);
            if (_targetPawn)
                _targetPawn.OnDeathEvent.RemoveListener(OnTargetDeath);
        }

        public override void Initialize(NPC npc)
        {
            base.Initialize(npc);
            _previousNpcPosition = NpcTransform.position;
            // The first stuck check falls one second after start; later checks use
            // StuckCheckInterval.
            _stuckCheckTime = Time.time + 1;
            Npc.Combat.OnDamaged.AddListener(OnDamaged);
            Npc.Actions.ExecuteAction(PawnActions.State.Idle);
        }

        public override void OnFixedUpdate(float deltaTime)
        {
            var currentPosition = NpcTransform.position;
            // This is a sum of squared step lengths, not the square of the total distance. Two
            // steps of 0.01 give 0.0002, while one step of 0.02 gives 0.0004.
            _stuckCheckDistanceTraveledSqr += (currentPosition - _previousNpcPosition).sqrMagnitude;
            _previousNpcPosition = currentPosition;
        }

        public override void OnLateUpdate(float deltaTime)
        {
            Npc.Combat.InitialCastingAbilitiesCooldown -= deltaTime;

            // Unity's bool check on objects also catches destroyed targets, not only null
            // references.
            if (!_targetPawn || !_targetTransform)
            {
                Npc.SetBehaviour(new IdleBehaviour());
                return;
            }

            // Casting comes before any distance check or movement, and it needs line of sight to
            // the target.
            if (Npc.Combat.Abilities.Any()
                && !Npc.State.CombatBusy
                && Npc.Combat.HasAvailableAbility(out var ability)
                && Npc.CanSee(_targetTransform))
            {
                Npc.Combat.UseAbility(ability);
                return;
            }

            // The distance is taken in the NPC's local space with the local up component dropped,
            // so height along the NPC's up axis is ignored.
            var targetDistanceSqr = NpcTransform.InverseTransformPoint(_targetTransform.position).SetY(0).sqrMagnitude;

            // The death listener is removed before the fields are cleared, so no death callback
            // can reach this behaviour afterwards.
            if (_targetPawn != null && !_targetPawn.PhysicsEnabled)
            {
                _targetPawn.OnDeathEvent.RemoveListener(OnTargetDeath);
                _targetPawn = null;
                _targetTransform = null;
                Npc.SetBehaviour(new ReturnHomeBehaviour());
                return;
            }
            
            if (ShouldReturnHome(targetDistanceSqr))
            {
                Npc.SetBehaviour(new ReturnHomeBehaviour());
                return;
            }

            // Squared distance is compared with ValueSqr, which squares a fresh AttackRange read
            // each frame.
            if (targetDistanceSqr <= Npc.Attributes.AttackRange.ValueSqr)
            {
                Npc.SetBehaviour(new AttackBehaviour(_targetPawn));
                return;
            }

            if (Npc.Actions.CurrentState == PawnActions.State.UsingTool)
            {
                Npc.MoveSpeed = 0;
                return;
            }

            // Inside one unit the move amount is the real distance (0.64 squared gives 0.8);
            // otherwise it is the current MoveSpeed. Below speed 1, MoveSpeed ramps up by
            // MoveAcceleration per second. At speed 1 or above, the amount passed is the smaller
            // of the distance and 1.
            var targetDistance = targetDistanceSqr < 1 ? Mathf.Sqrt(targetDistanceSqr) : Npc.MoveSpeed;

            if (Npc.MoveSpeed < 1)
            {
                Npc.Movement.MoveToPoint(_targetTransform.position, targetDistance);
                Npc.MoveSpeed += Npc.Data.MoveAcceleration * deltaTime;
                return;
            }

            Npc.Movement.MoveToPoint(_targetTransform.position, targetDistance < 1 ? Mathf.Sqrt(targetDistanceSqr) : 1);
        }

        /// <summary>
        /// Never returns home while combat is active or busy. When a check is due, the NPC is
        /// treated as stuck if it travelled below the threshold and is beyond chase distance; this
        /// returns true without restarting the window, and otherwise the window restarts. After
        /// that it returns true when the NPC is past its home leash or the target is gone,
        /// teleporting or beyond chase distance.
        /// </summary>
        private bool ShouldReturnHome(float targetDistanceSqr)
        {
            if (Npc.Combat.Active 
                || Npc.State.CombatBusy)
                return false;
            
            if (Time.time >= _stuckCheckTime)
            {
                if (_stuckCheckDistanceTraveledSqr < StuckDistanceThresholdSqr
                    && targetDistanceSqr > Npc.Data.ChaseDistanceSqr)
                {
                    return true;
                }

                _stuckCheckTime = Time.time + StuckCheckInterval;
                _stuckCheckDistanceTraveledSqr = 0f;
            }

            return Npc.HomeDistanceSqr > Npc.Data.HomeDistanceMaxSqr 
                   || !_targetPawn
                   || _targetPawn.State.Teleporting
                   || targetDistanceSqr > Npc.Data.ChaseDistanceSqr;
        }

        /// <summary>
        /// With a living NPC it switches straight to IdleBehaviour and leaves the listener for
        /// OnDestroy to remove. The unsubscribe path below runs only when Npc is null or dead, and
        /// then the final check returns without setting a behaviour.
        /// </summary>
        private void OnTargetDeath(AttackType attackType)
        {
            if (Npc != null && Npc.State.Alive)
            {
                Npc.SetBehaviour(new IdleBehaviour());
                return;
            }
            
            if(_targetPawn == null)
                return;
            
            _targetPawn.OnDeathEvent.RemoveListener(OnTargetDeath);
            _targetPawn = null;
            _targetTransform = null;
            
            if(Npc == null || !Npc.State.Alive)
                return;
            
            Npc.SetBehaviour(new IdleBehaviour());
        }

        public override void OnDamaged(Pawn attacker)
        {
            if (!attacker || !Npc.State.Alive)
                return;

            // Being hit only activates combat with 3 and keeps the current target, unlike the base
            // handler, which would flee or retarget.
            Npc.Combat.ActivateCombat(3);
        }
    }
}
