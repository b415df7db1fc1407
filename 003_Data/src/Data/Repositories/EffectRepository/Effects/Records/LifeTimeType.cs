/*
 * Two lifetime choices; Reset is zero, so an unset value reads as Reset.
 */
namespace Data.Repositories.EffectRepository.Effects.Records
{
    public enum LifeTimeType
    {
        Reset,
        Add,
    }
}
