/*
 * Three delay modes; ShrinkStep is zero and therefore the default value.
 */
namespace Data.Repositories.FishRepository
{
    public enum DelayType
    {
        ShrinkStep, 
        RandomShrinkStep,
        RandomDelay
    }
}
