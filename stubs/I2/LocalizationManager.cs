// Stand-in for I2.Loc.LocalizationManager and I2BasePersistentStorage (I2 Localization): looks terms up in the sources it has been given, in the current language; with no source it finds nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();

        /// <summary>Raised after every Localize component was refreshed for a new language.</summary>
        public static event OnLocalizeCallback OnLocalizeEvent;

        /// <summary>The sources searched, in order; the host or a test adds them with AddSource (and may clear the list).</summary>
        public static readonly List<LanguageSourceData> Sources = new List<LanguageSourceData>();

        static string currentLanguage = string.Empty, currentLanguageCode = string.Empty;

        /// <summary>Empty until a source with a language is added (then its first language, unless a source already has the current one). Setting a language that no source has changes nothing.</summary>
        public static string CurrentLanguage
        {
            get => currentLanguage;
            set
            {
                var language = FindLanguage(value);
                if (language == null || language.Name == currentLanguage) return;
                currentLanguage = language.Name;
                currentLanguageCode = language.Code ?? string.Empty;
                LocalizeAll(true);
            }
        }

        public static string CurrentLanguageCode => currentLanguageCode;

        public static void AddSource(LanguageSourceData source)
        {
            if (source == null || Sources.Contains(source)) return;
            Sources.Add(source);
            if (FindLanguage(currentLanguage) == null && source.mLanguages.Count > 0) CurrentLanguage = source.mLanguages[0].Name;
        }

        public static bool HasLanguage(string Language) => FindLanguage(Language) != null;

        /// <summary>The term's text in the current language; false when no source has a non-empty one.</summary>
        public static bool TryGetTranslation(string Term, out string Translation)
        {
            Translation = null;
            if (string.IsNullOrEmpty(Term) || currentLanguage.Length == 0) return false;
            foreach (var source in Sources)
                if (source.TryGetTranslation(Term, out Translation, currentLanguage)) return true;
            return false;
        }

        /// <summary>Null when the term has no translation.</summary>
        public static string GetTranslation(string Term) => TryGetTranslation(Term, out var translation) ? translation : null;

        /// <summary>The translation, or Default (null unless given) when the term has none.</summary>
        public static string GetTranslationOrDefault(string Term, string Default = null)
            => TryGetTranslation(Term, out var translation) ? translation : Default;

        /// <summary>Refreshes the active Localize components, then raises OnLocalizeEvent.</summary>
        public static void LocalizeAll(bool Force = false)
        {
            foreach (var localize in UnityEngine.Object.FindObjectsOfType<Localize>()) localize.OnLocalize(Force);
            OnLocalizeEvent?.Invoke();
        }

        static LanguageData FindLanguage(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            foreach (var source in Sources)
            {
                var index = source.GetLanguageIndex(name);
                if (index >= 0) return source.mLanguages[index];
            }
            return null;
        }
    }

    /// <summary>I2's base for persistent settings storage; the game only derives from it, and the stand-in stores nothing.</summary>
    public class I2BasePersistentStorage
    {
    }
}
