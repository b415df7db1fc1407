/*
 * Walks the NPC toward a fixed point and switches to IdleBehaviour once the point is under 0.5
 * units away in the NPC's local horizontal plane (squared threshold 0.25).
 */
using UnityEngine;

namespace Pawns.Behaviours
{
    public class ApproachPositionBehaviour : NPCBehaviour
    {
        private readonly Vector3 _targetPosition;
        private const float PointReachedDistanceSqrThreshold = 0.25f;

        public ApproachPositionBehaviour(Vector3 targetPosition)
        {
            _targetPosition = targetPosition;
        }

        public override void OnLateUpdate(float deltaTime)
        {
            if (DidReachPosition(_targetPosition))
            {
                Npc.SetBehaviour(new IdleBehaviour());
                return;
            }
            
            // Always passes a move amount of 1, without the speed ramp that the chase and return
            // behaviours use.
            Npc.Movement.MoveToPoint(_targetPosition, 1);
        }
        
        private bool DidReachPosition(Vector3 targetPosition)
        {
            return NpcTransform.InverseTransformPoint(targetPosition).SetY(0).sqrMagnitude < PointReachedDistanceSqrThreshold;
        }
    }
}
