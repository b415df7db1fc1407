/*
 * Kraken attack kinds, with None set to zero and the attacks numbered one to three.
 */
namespace World.Kraken
{
    public enum KrakenAttackType
    {
        None = 0,
        Straight = 1,
        Swipe = 2,
        StraightWave = 3,
    }
}
