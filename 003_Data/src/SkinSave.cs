using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Player skins unlocked in one save slot, keyed by the skin's asset GUID.
/// </summary>
[Serializable]
public class SkinSave : SaveBase
{
    public static string Version => "1.0.0";
    public static string FileDirectory => $"{SaveManager.I.RemoteDirectory}/{SaveManager.I.Settings.SaveSlotIndex}";
    public static string FileName => "SkinSaveData";

    /// <summary>
    /// Serialized key "s"; the set below mirrors it for lookups and is rebuilt in Initialize.
    /// </summary>
    [SerializeField] private List<string> s = new List<string>();

    private HashSet<string> _unlockedSkins = new HashSet<string>();

    public List<string> UnlockedSkins { get => s; set => s = value; }

    public SkinSave() : base() { }
    public SkinSave(bool instance) : base(instance) { }

    public SkinSave(SkinSave save) : base(save)
    {
        UnlockedSkins = save.UnlockedSkins;
    }

    public override void CheckBackwardsCompatibility(string data = null)
    {
        if (savedVersion == Version) return;

        savedVersion = Version;
        Save();
    }

    public override void Initialize(SaveManager saveManager, SaveFileInfo fileInfo, string data = null)
    {
        base.Initialize(saveManager, fileInfo, data);

        if (UnlockedSkins == null)
            UnlockedSkins = new List<string>();

        // Duplicates in the file collapse here and are not written again.
        _unlockedSkins = new HashSet<string>(UnlockedSkins);
    }

    public bool SkinUnlocked(string skinGuid)
    {
        return !string.IsNullOrEmpty(skinGuid) && _unlockedSkins.Contains(skinGuid);
    }

    /// <summary>
    /// Unlocking a skin that is already unlocked changes nothing and does not save.
    /// </summary>
    public void UnlockSkin(string skinGuid)
    {
        if (string.IsNullOrEmpty(skinGuid) || !_unlockedSkins.Add(skinGuid)) return;

        UnlockedSkins.Add(skinGuid);
        Save();
    }
}
