namespace Data.Repositories.EffectRepository
{
    /// <summary>
    /// As a struct this is copied on assignment; a default instance has a null source and the None
    /// save context.
    /// </summary>
    public struct EffectApplicationContext
    {
        public Pawn source;
        public EffectSaveContext saveContext;
    }

    /// <summary>
    /// None is the zero value that a default context carries.
    /// </summary>
    public enum EffectSaveContext
    {
        None,
        Default,
        Boosters,
        Debuff,
        FishingShop,
        // A saved effect restored with lifetime left.
        Continue
    }
}
