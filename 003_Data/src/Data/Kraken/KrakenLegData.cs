/*
 * Holds the stats of one Kraken leg as an asset: health, damage and knockback ranges, and a rumble
 * record. It also holds four integer modifiers, one for each player count, which GetModifiers
 * turns into a fraction.
 */
using UnityEngine;

namespace Data.Kraken
{
    [CreateAssetMenu(fileName = "KrakenLegData", menuName = "Data/Kraken Leg", order = 1)]
    public class KrakenLegData : ScriptableObject
    {
        [SerializeField] private float  health  = 100;
        [SerializeField] private RangeF damage = new RangeF(10f);
            [SerializeField] private RangeF knockbackUp   = new RangeF(1f);
            [SerializeField] private RangeF knockbackBack = new RangeF(5f);

            /// <summary>
            /// These are whole-number percentages and are read only through GetModifiers.
            /// </summary>
            [SerializeField] private int onePlayerModifier;
            [SerializeField] private int twoPlayerModifier;
            [SerializeField] private int threePlayerModifier;
            [SerializeField] private int fourPlayerModifier;

        [Space]
        [SerializeField] private RumbleRecord rumbleRecord;
        public float Health => health;
        public RangeF Damage => damage;
        public RangeF KnockbackUp => knockbackUp;
        public RangeF KnockbackBack => knockbackBack;
        public RumbleRecord RumbleRecord => rumbleRecord;

        /// <summary>
        /// Picks the modifier for player counts 1 to 4 and divides it by 100, so a
        /// twoPlayerModifier of 25 gives 0.25. Any other count, including 0 or 5, gives 0.
        /// </summary>
        public float GetModifiers(int playerCount)
        {
            int modifier = playerCount switch
            {
                1 => onePlayerModifier,
                2 => twoPlayerModifier,
                3 => threePlayerModifier,
                4 => fourPlayerModifier,
                _ => 0,
            };

            return modifier / 100f;
        }
    }
}
