/*
 * Moves the NPC back to its spawn position with the same ramped movement as the chase behaviours.
 * It goes idle once inside HomeRange and despawns if it barely moves over a stuck-check interval.
 * When the NPC has a custom spawner with a destination path, Initialize replaces this behaviour at
 * once with a PatrolBehaviour along that path, whose callback invokes the spawner's
 * OnDestinationReached.
 */
using System;
using UnityEngine;

namespace Pawns.Behaviours
{
    public class ReturnHomeBehaviour : NPCBehaviour
    {
        private Vector3 _previousNPCPosition;
        private float _stuckCheckTime;
        private float _stuckCheckDistanceTraveledSqr;
        
        public override void Initialize(NPC npc)
        {
            base.Initialize(npc);
            
            if (Npc.CustomSpawner != null && !Npc.CustomSpawner.DestinationPath.IsNullOrEmpty())
            {
                Npc.SetBehaviour(new PatrolBehaviour(Npc.CustomSpawner.DestinationPath, Npc.CustomSpawner.PatrolBehaviourType, Npc.CustomSpawner.PatrolPathPointWaitTime, () =>
                {
                    // A failing OnDestinationReached listener is caught and logged with the level
                    // and spawner names, so the exception does not escape the patrol's completion
                    // callback.
                    try
                    {
                        Npc.CustomSpawner.OnDestinationReached.Invoke();
                    }
                    catch (Exception exception)
                    {
                        Debug.LogError($"CustomPawnSpawner's OnDestinationReached event is broken ({Npc.Level.name} - {Npc.CustomSpawner.name}). Exception: {exception}", Npc.gameObject);
                    }
                }));

                return;
            }
            
            // This setup runs only when no spawner path took over; the patrol branch returns
            // before the damage listener is added.
            _previousNPCPosition = NpcTransform.position;
            _stuckCheckTime = Time.time + StuckCheckInterval;
            npc.Combat.OnDamaged.AddListener(OnDamaged);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Npc.Combat.OnDamaged.RemoveListener(OnDamaged);
        }

        public override void OnFixedUpdate(float deltaTime)
        {
            _stuckCheckDistanceTraveledSqr += (NpcTransform.position - _previousNPCPosition).sqrMagnitude;
            _previousNPCPosition = NpcTransform.position;
        }

        public override void OnLateUpdate(float deltaTime)
        {
            // Only the out parameter is used: the squared distance to the spawn position.
            Npc.PositionReached(Npc.Movement.SpawnPosition, Npc.Data.HomeRangeSqr, out var targetDistanceSqr);

            // The stuck check runs before the home check, so a stuck NPC is despawned even on the
            // frame it would reach home.
            if (ShouldDespawn())
            {
                Npc.Despawn();
                return;
            }
            
            if (targetDistanceSqr < Npc.Data.HomeRangeSqr)
            {
                Npc.SetBehaviour(new IdleBehaviour());
                return;
            }

            var targetDistance = targetDistanceSqr < 1 ? Mathf.Sqrt(targetDistanceSqr) : Npc.MoveSpeed;

            if (Npc.MoveSpeed < 1)
            {
                Npc.Movement.MoveToPoint(Npc.Movement.SpawnPosition, targetDistance);
                Npc.MoveSpeed += Npc.Data.MoveAcceleration * deltaTime;
                return;
            }

            Npc.Movement.MoveToPoint(Npc.Movement.SpawnPosition, targetDistance < 1 ? Mathf.Sqrt(targetDistanceSqr) : 1);
        }
        
        /// <summary>
        /// Returns false until an interval has passed. After that it returns true if total squared
        /// travel stayed below 0.0002; otherwise it restarts the window.
        /// </summary>
        private bool ShouldDespawn()
        {
            if (Time.time < _stuckCheckTime)
                return false;

            if (_stuckCheckDistanceTraveledSqr < StuckDistanceThresholdSqr)
                return true;

            _stuckCheckTime = Time.time + StuckCheckInterval;
            _stuckCheckDistanceTraveledSqr = 0f;
            return false;
        }

        public override void OnDamaged(Pawn attacker)
        {
            // While returning home, any hit from a living attacker turns the NPC toward that
            // attacker, ignoring the Flee and Combat settings that the base handler checks.
            if (!attacker || !Npc.State.Alive)
                return;

            Npc.SetBehaviour(new ApproachBehaviour(attacker));
        }
    }
}
