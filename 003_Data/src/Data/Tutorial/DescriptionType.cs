/*
 * Two description modes, with Localized as the zero-valued default.
 */
namespace Data.Tutorial
{
    public enum DescriptionType
    {
        Localized,
        Direct
    }
}
