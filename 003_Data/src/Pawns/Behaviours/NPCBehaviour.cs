/*
 * Base for NPC behaviours. Initialize caches the NPC, its transform and its behaviour data, which
 * the update hooks of subclasses read. It also supplies the stuck-check constants and a default
 * damage response.
 */
using System;
using UnityEngine;

namespace Pawns.Behaviours
{
    [Serializable]
    public class NPCBehaviour
    {
        protected NPC Npc;
        protected Transform NpcTransform;
        protected NPCBehaviourData NpcBehaviourData;

        protected const float StuckCheckInterval = 1f;
        /// <summary>
        /// Compared against a sum of squared step lengths taken over one StuckCheckInterval.
        /// </summary>
        protected const float StuckDistanceThresholdSqr = 0.0002f;

        public virtual void OnDestroy() { }
        
        public virtual void Initialize(NPC npc)
        {
            Npc = npc;
            NpcTransform = npc.transform;
            NpcBehaviourData = npc.Data.BehaviourData;
        }

        public virtual void OnLateUpdate(float deltaTime) { }

        public virtual void OnFixedUpdate(float deltaTime) { }

        /// <summary>
        /// A Flee response wins over Combat. When Combat is off and the response is not Flee, the
        /// current behaviour stays in place.
        /// </summary>
        public virtual void OnDamaged(Pawn attacker)
        {
            if (!attacker || !Npc.State.Alive)
                return;

            if (NpcBehaviourData.AttackResponse == NPCBehaviourData.AttackResponseType.Flee)
            {
                Npc.SetBehaviour(new FleeBehaviour(attacker));
                return;
            }
            
            if(!NpcBehaviourData.Combat)
                return;

            Npc.SetBehaviour(new ApproachBehaviour(attacker));
        }
    }
}
