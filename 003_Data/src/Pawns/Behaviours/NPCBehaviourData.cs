using UnityEngine;

namespace Pawns.Behaviours
{
    /// <summary>
    /// How an NPC answers a threat: fight or flee, whether it fights back at all when hit, and how far
    /// and at what angle jitter it runs when fleeing.
    /// </summary>
    [CreateAssetMenu(fileName = "NPCBehaviour", menuName = "Data/NPC Behaviour", order = 106)]
    public class NPCBehaviourData : ScriptableObject
    {
        public enum AttackResponseType
        {
            Fight,
            Flee
        }

        [SerializeField] private AttackResponseType attackResponse = AttackResponseType.Fight;
        [SerializeField] private bool combat = true;

        [Header("Flee")]
        [SerializeField] private RangeF fleeDistanceRange = new RangeF(6f, 10f);
        [SerializeField] private RangeF fleeAngleRange = new RangeF(-20f, 20f);

        public AttackResponseType AttackResponse => attackResponse;
        /// <summary>
        /// Without combat, a fighting NPC that is hit does not go after its attacker.
        /// </summary>
        public bool Combat => combat;
        /// <summary>
        /// Distance of one flee run, picked at random per flee.
        /// </summary>
        public RangeF FleeDistanceRange => fleeDistanceRange;
        /// <summary>
        /// Random jitter in degrees added to each probed flee direction.
        /// </summary>
        public RangeF FleeAngleRange => fleeAngleRange;
    }
}
