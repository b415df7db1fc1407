/*
 * Supporting types for language data: load flags, an interface holding source data, a bundle
 * loader, plural categories, spreadsheet update modes and a byte-sized translation flag.
 */
using UnityEngine;

namespace I2.Loc
{
    /// <summary>
    /// Each value is a distinct power of two (1, 2, 4).
    /// </summary>
    public enum eLanguageDataFlags
    {
        DISABLED = 1,
        KEEP_LOADED = 2,
        NOT_LOADED = 4,
    }

    public interface ILanguageSource
    {
        LanguageSourceData SourceData { get; set; }
    }

    public interface IResourceManager_Bundles
    {
        Object LoadFromBundle(string path, System.Type assetType);
    }

    public enum ePluralType
    {
#pragma warning disable 1591
        Zero,
        One,
        Two,
        Few,
        Many,
        Plural
#pragma warning restore 1591
    }
    public enum eSpreadsheetUpdateMode
    {
        None,
        Replace,
        Merge,
        AddNewTerms
    }

    /// <summary>
    /// Stored in one byte, and no member is zero, so a default TranslationFlag is neither Normal
    /// nor AutoTranslated.
    /// </summary>
    public enum TranslationFlag : byte
    {
        Normal = 0x01,

        AutoTranslated = 0x02
    }
}
