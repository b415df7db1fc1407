/*
 * Holds the NPC in place and, after an optional delay, scans the aggro sphere every late update
 * for a hostile pawn. It then approaches or flees according to AttackResponse. The NPC first
 * returns home if it is past its home leash, and Friend-type NPCs never scan. Damage goes through
 * the base OnDamaged via a listener that Initialize adds and OnDestroy removes.
 */
using UnityEngine;

namespace Pawns.Behaviours
{
    public class IdleBehaviour : NPCBehaviour
    {
        private readonly bool _resetMoveSpeed;
        private readonly float _activationTime;
        private readonly Collider[] _pawnsInRange = new Collider[100];

        public IdleBehaviour(float delay = 0, bool resetMoveSpeed = true)
        {
            _resetMoveSpeed = resetMoveSpeed;
            // The delay counts from construction, not from Initialize.
            _activationTime = Time.time + delay;
        }
        
        public override void Initialize(NPC npc)
        {
            base.Initialize(npc);
            // Passing resetMoveSpeed false keeps whatever speed a previous behaviour had ramped up
            // to.
            if (_resetMoveSpeed)
                npc.MoveSpeed = 0;
            
            npc.Combat.OnDamaged.AddListener(OnDamaged);
            npc.Actions.ExecuteAction(PawnActions.State.Idle);
            
            if (npc.Inventory.ToolEquipped)
                npc.Inventory.Tool.Interrupted = false;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Npc.Combat.OnDamaged.RemoveListener(OnDamaged);
        }

        public override void OnLateUpdate(float deltaTime)
        {
            // Friend is compared by equality here, so only a Type exactly equal to Friend skips
            // the scan.
            if (Time.time < _activationTime || !Npc || !Npc.Data || Npc.Data.Type == PawnType.Friend)
                return;
            
            if (Npc.HomeDistanceSqr > Npc.Data.HomeDistanceMaxSqr)
            {
                Npc.SetBehaviour(new ReturnHomeBehaviour());
                return;
            }

            // At most 100 colliders fit in the buffer; any beyond that are not seen.
            var count = Physics.OverlapSphereNonAlloc(NpcTransform.position, 
                                          Npc.Data.AggroRange, 
                                          _pawnsInRange, 
                                          AssetManager.I.Assets.Layers.pawn | AssetManager.I.Assets.Layers.mountable);
            
            for (var i = 0; i < count; i++)
            {
                var targetCollider = _pawnsInRange[i];
                if (targetCollider == null || Npc.Skin.AttackableCollidersContains(targetCollider))
                    continue;

                if (!FindTarget(targetCollider, out var target))
                    continue;

                // A pawn carrying the pacifist effect is ignored unless this NPC's Type has the
                // Boss flag.
                if (TargetIsPacifist(target))
                    continue;

                SetBehaviour(target);
                return;
            }
        }

        private bool TargetIsPacifist(Pawn target)
        {
            return target.Effects.Has("PacifistEffectRecord") && !Npc.Data.Type.HasFlag(PawnType.Boss);
        }
        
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

        /// <summary>
        /// With an unknown AttackResponse it logs a warning and stays idle. The next frame scans
        /// again and logs again while a target is still in range.
        /// </summary>
        private void SetBehaviour(Pawn target)
        {
            switch (NpcBehaviourData.AttackResponse)
            {
                case NPCBehaviourData.AttackResponseType.Fight:
                    Npc.SetBehaviour(new ApproachBehaviour(target));
                    break;
                case NPCBehaviourData.AttackResponseType.Flee:
                    Npc.SetBehaviour(new FleeBehaviour(target));
                    break;
                default:
                    Debug.LogWarning("Invalid attack response type: " + NpcBehaviourData.AttackResponse);
                    break;
            }
        }
    }
}
