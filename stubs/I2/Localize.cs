// Stand-in for I2.Loc.Localize and LocalizationParamsManager (I2 Localization's components): show the translation of a term, with prefix, suffix and {[parameters]}, in the text component beside them.
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        [SerializeField] private string mTerm = string.Empty;
        public string TermPrefix;
        public string TermSuffix;

        public string Term { get => mTerm; set => SetTerm(value); }

        public void SetTerm(string primary)
        {
            mTerm = primary ?? string.Empty;
            OnLocalize(true);
        }

        /// <summary>
        /// Writes prefix + translation (with parameters) + suffix into the TMP_Text on this object. Skipped while inactive
        /// or disabled unless forced. A term with no translation leaves the text as it is.
        /// </summary>
        public void OnLocalize(bool Force = false)
        {
            if (!Force && !isActiveAndEnabled) return;
            if (!LocalizationManager.TryGetTranslation(mTerm, out var translation)) return;
            var target = GetComponent<TMP_Text>();
            if (target == null) return;
            target.text = TermPrefix + ApplyParams(translation, gameObject) + TermSuffix;
        }

        /// <summary>The text the target shows now; empty without a target.</summary>
        public string GetMainTargetsText()
        {
            var target = GetComponent<TMP_Text>();
            return target != null ? target.text ?? string.Empty : string.Empty;
        }

        private void OnEnable() => OnLocalize();

        /// <summary>Replaces each {[name]} whose value a params manager on the object knows; unknown ones stay.</summary>
        static string ApplyParams(string text, GameObject owner)
        {
            var managers = owner.GetComponents<ILocalizationParamsManager>();
            if (managers.Length == 0 || text.IndexOf("{[", StringComparison.Ordinal) < 0) return text;
            var result = new StringBuilder();
            var index = 0;
            while (index < text.Length)
            {
                var start = text.IndexOf("{[", index, StringComparison.Ordinal);
                var end = start < 0 ? -1 : text.IndexOf("]}", start + 2, StringComparison.Ordinal);
                if (end < 0) break;
                result.Append(text, index, start - index);
                var name = text.Substring(start + 2, end - start - 2);
                string value = null;
                foreach (var manager in managers)
                    if ((value = manager.GetParameterValue(name)) != null) break;
                result.Append(value ?? text.Substring(start, end + 2 - start));
                index = end + 2;
            }
            if (index < text.Length) result.Append(text, index, text.Length - index);
            return result.ToString();
        }
    }

    public class LocalizationParamsManager : MonoBehaviour, ILocalizationParamsManager
    {
        [Serializable]
        public struct ParamValue
        {
            public string Name;
            public string Value;
        }

        public List<ParamValue> _Params = new List<ParamValue>();

        public string GetParameterValue(string ParamName)
        {
            foreach (var param in _Params)
                if (param.Name == ParamName) return param.Value;
            return null;
        }

        /// <summary>Sets (or adds) the parameter; with localize, the Localize components on this object refresh at once.</summary>
        public void SetParameterValue(string ParamName, string Value, bool localize = true)
        {
            var index = _Params.FindIndex(p => p.Name == ParamName);
            var param = new ParamValue { Name = ParamName, Value = Value };
            if (index >= 0) _Params[index] = param;
            else _Params.Add(param);
            if (!localize) return;
            foreach (var localizer in GetComponents<Localize>()) localizer.OnLocalize(true);
        }
    }
}
