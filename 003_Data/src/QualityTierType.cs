/// <summary>
/// Graphics presets, lowest first. The values are saved as the settings' quality index and run from
/// 0 to count minus 1, and the names are shown as the preset options; the default index 2
/// (SettingDefaults) is High.
/// </summary>
public enum QualityTierType
{
    Low,
    Medium,
    High
}
