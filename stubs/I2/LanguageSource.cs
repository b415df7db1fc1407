// Stand-in for I2.Loc.LanguageSourceData, LanguageData and TermData (I2 Localization): a source of languages and of terms with one translation per language.
using System;
using System.Collections.Generic;

namespace I2.Loc
{
    [Serializable]
    public class LanguageData
    {
        public string Name;
        public string Code;
    }

    [Serializable]
    public class TermData
    {
        public string Term;
        /// <summary>One translation per language of the source, in the source's language order.</summary>
        public string[] Languages = new string[0];

        public string GetTranslation(int idx) => idx >= 0 && idx < Languages.Length ? Languages[idx] : null;

        public void SetTranslation(int idx, string translation)
        {
            if (idx < 0) return;
            if (idx >= Languages.Length) Array.Resize(ref Languages, idx + 1);
            Languages[idx] = translation;
        }
    }

    [Serializable]
    public class LanguageSourceData
    {
        public List<TermData> mTerms = new List<TermData>();
        public List<LanguageData> mLanguages = new List<LanguageData>();

        /// <summary>Adds the language unless the source has it already (by name).</summary>
        public void AddLanguage(string LanguageName, string LanguageCode)
        {
            if (string.IsNullOrEmpty(LanguageName) || GetLanguageIndex(LanguageName) >= 0) return;
            mLanguages.Add(new LanguageData { Name = LanguageName, Code = LanguageCode });
            foreach (var term in mTerms)
                if (term.Languages.Length < mLanguages.Count) Array.Resize(ref term.Languages, mLanguages.Count);
        }

        /// <summary>Index of the language by name (or code), ignoring case; -1 when the source has no such language.</summary>
        public int GetLanguageIndex(string language)
        {
            var index = mLanguages.FindIndex(l => string.Equals(l.Name, language, StringComparison.OrdinalIgnoreCase));
            return index >= 0 ? index : mLanguages.FindIndex(l => !string.IsNullOrEmpty(l.Code) && string.Equals(l.Code, language, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The term's data, or a new empty term added to the source.</summary>
        public TermData AddTerm(string term)
        {
            var data = GetTermData(term);
            if (data != null) return data;
            data = new TermData { Term = term, Languages = new string[mLanguages.Count] };
            mTerms.Add(data);
            return data;
        }

        public TermData GetTermData(string term) => mTerms.Find(t => t.Term == term);

        /// <summary>False when the term or language is missing here, or its translation is empty.</summary>
        public bool TryGetTranslation(string term, out string Translation, string overrideLanguage = null)
        {
            Translation = null;
            var index = GetLanguageIndex(overrideLanguage ?? LocalizationManager.CurrentLanguage);
            var data = GetTermData(term);
            if (index < 0 || data == null) return false;
            Translation = data.GetTranslation(index);
            if (!string.IsNullOrEmpty(Translation)) return true;
            Translation = null;
            return false;
        }
    }
}
