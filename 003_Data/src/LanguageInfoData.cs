using System;
using UnityEngine;

/// <summary>
/// One entry of the language list in the settings. Title is the I2 Localization language name,
/// for example "English", and is also the text shown for the option.
/// </summary>
[Serializable]
public class LanguageInfoData
{
    [SerializeField] private string title;

    public string Title => title;
}
