/*
 * Holds tuning values for a Kraken encounter as an inspector-editable asset: how long a leg
 * rotation takes, the delay before activation, and whether to rotate after an attack. It also
 * holds start, end and per-leg delays for the straight, straight-wave and swipe attacks, a swipe
 * threshold multiplier and a Gang reference. Each serialized field is exposed through a matching
 * read-only property, so runtime code reads the values but cannot change the asset.
 */
using UnityEngine;

namespace Data.Kraken
{
    /// <summary>
    /// Instances are created from the Data &gt; Kraken asset menu, and each asset is one set of
    /// tuning values.
    /// </summary>
    [CreateAssetMenu(fileName = "KrakenData", menuName = "Data/Kraken", order = 1)]
    public class KrakenData : ScriptableObject
    {
        [SerializeField]
        private float legRotationDuration = 0.5f;
            [Space]
            [SerializeField] private float activationDelay = 3f;
            [SerializeField] private bool  rotateAfterAttack = true;
            [Header("Straight Attack")]
                [SerializeField] private float straightAttackStartDelay = 0.5f;
                [SerializeField] private float straightAttackEndDelay   = 1f;
            [Header("Straight Wave Attack")]
                [SerializeField] private float straightWaveAttackLegDelay = 0.5f;
            [Header("Swipe Attack")]
                [SerializeField] private float swipeAttackLegThresholdMultiplier = 0.7f;
                [SerializeField] private float swipeAttackStartDelay             = 2f;
                [SerializeField] private float swipeAttackEndDelay               = 1f;

        [SerializeField] private Gang gang;
        private                  int  StraightAttackActionType     => 1;
        private                  int  StraightWaveAttackActionType => 3;
        private                  int  SwipeAttackActionType        => 2;

        /// <summary>
        /// Returns the inspector-assigned reference as is, which may be null if the field was left
        /// empty.
        /// </summary>
        public Gang Gang => gang;

        public float LegRotationDuration                => legRotationDuration;
        public float ActivationDelay                    => activationDelay;
        public bool  RotateAfterAttack                  => rotateAfterAttack;
        public float StraightAttackStartDelay           => straightAttackStartDelay;
        public float StraightAttackEndDelay             => straightAttackEndDelay;
        public float StraightWaveAttackLegDelay          => straightWaveAttackLegDelay;
        public float SwipeAttackLegThresholdMultiplier  => swipeAttackLegThresholdMultiplier;
        public float SwipeAttackStartDelay              => swipeAttackStartDelay;
        public float SwipeAttackEndDelay                => swipeAttackEndDelay;
    }
}
