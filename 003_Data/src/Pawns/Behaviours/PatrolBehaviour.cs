/*
 * Walks the NPC through an array of path transforms in order and can wait at each point. After the
 * last point it invokes the callback and then, according to PatrolType, goes idle or starts a new
 * patrol over the same array, reversed for PingPong. Any damage switches to AttackBehaviour
 * against the attacker.
 */
using System;
using UnityEngine;

namespace Pawns.Behaviours
{
    public class PatrolBehaviour : NPCBehaviour
    {
        private readonly PatrolType _patrolType;
        private readonly float _patrolPathPointWaitTime;
        private readonly Action _onCompleteCallback;
        private readonly Transform[] _targetPath;
        private float _patrolWaitTime;
        private int _currentPathPointIndex;
        private const float PointReachedDistanceSqrThreshold = 0.25f;

        public PatrolBehaviour(Transform[] pathTransforms, PatrolType patrolType, float patrolPathPointWaitTime, Action onComplete = null)
        {
            _targetPath = pathTransforms;
            _onCompleteCallback = onComplete;
            _patrolType = patrolType;
            _patrolPathPointWaitTime = patrolPathPointWaitTime;
        }
        
        public override void Initialize(NPC npc)
        { 
            base.Initialize(npc);
            Npc.Combat.OnDamaged.AddListener(OnAttacked);
        }

        public override void OnDestroy()
        {
            Npc.Combat.OnDamaged.RemoveListener(OnAttacked);
        }
        
        public override void OnLateUpdate(float deltaTime)
        {
            // A null or empty path, or an index past the end, finishes the patrol at once.
            if (_targetPath.IsNullOrEmpty() || _currentPathPointIndex >= _targetPath.Length)
            {
                OnCompletedPath();
                return;
            }

            var targetPosition = GetCurrentPathPoint().position;

            if (DidReachPosition(targetPosition))
            {
                // With no wait time the index advances on the same frame the point is reached.
                if (_patrolPathPointWaitTime <= 0)
                {
                    _currentPathPointIndex++;
                    return;
                }

                // A wait time of 0 means no wait is in progress, so the deadline is set on the
                // first frame at the point. A 2-second wait that starts at t=10 leaves on the
                // first frame after t=12.
                if (!(_patrolWaitTime > 0))
                    _patrolWaitTime = Time.time + _patrolPathPointWaitTime;

                if (Time.time <= _patrolWaitTime)
                    return;

                _patrolWaitTime = 0;
                _currentPathPointIndex++;
                
                return;
            }

            Npc.Movement.MoveToPoint(targetPosition, 1);
        }

        private void OnCompletedPath()
        {
            _onCompleteCallback?.Invoke();

            if (_targetPath.IsNullOrEmpty())
            {
                Npc.SetBehaviour(new IdleBehaviour());
                return;
            }
            
            switch (_patrolType)
            {
                case PatrolType.Once:
                    Npc.SetBehaviour(new IdleBehaviour());
                    break;
                case PatrolType.Looping:
                    // The new patrol gets no callback, so onComplete runs only after the first
                    // pass.
                    Npc.SetBehaviour(new PatrolBehaviour(_targetPath, _patrolType, _patrolPathPointWaitTime));
                    break;
                case PatrolType.PingPong:
                    // Reverses the shared array in place, so every holder of this array sees the
                    // new order.
                    Array.Reverse(_targetPath);
                    Npc.SetBehaviour(new PatrolBehaviour(_targetPath, _patrolType, _patrolPathPointWaitTime));
                    break;
                default:
                    Npc.SetBehaviour(new IdleBehaviour());
                    break;
            }
        }

        private void OnAttacked(Pawn pawn)
        {
            // The attacker is passed straight on, without the null and alive checks of the base
            // handler.
            Npc.SetBehaviour(new AttackBehaviour(pawn));
        }
        
        private bool DidReachPosition(Vector3 position)
        {
            return NpcTransform.InverseTransformPoint(position).SetY(0).sqrMagnitude < PointReachedDistanceSqrThreshold;
        }

        private Transform GetCurrentPathPoint()
        {
            // Min keeps the index inside the array even if it has run past the end.
            return _targetPath[Mathf.Min(_currentPathPointIndex, _targetPath.Length - 1)];
        }
    }
}
