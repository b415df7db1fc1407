using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Play time of one save slot and the date it was last played, shown on the save slot screen.
/// </summary>
[Serializable]
public class TimeSave : SaveBase
{
    public static string Version => "1.0.0";
    public static string FileDirectory => $"{SaveManager.I.RemoteDirectory}/{SaveManager.I.Settings.SaveSlotIndex}";
    public static string FileName => "TimeSaveData";

    /// <summary>
    /// Seconds played; -1 marks a slot that was never played.
    /// </summary>
    [SerializeField] private float tp = -1f;
    [SerializeField] private string d = string.Empty;

    public float TotalPlaytime { get => tp; set => tp = value; }

    /// <summary>
    /// Local date of the last change, for example "24/12/2024".
    /// </summary>
    public string Date => d;

    public TimeSave() : base() { }
    public TimeSave(bool instance) : base(instance) { }

    public override void CheckBackwardsCompatibility(string data = null)
    {
        if (savedVersion == Version) return;

        savedVersion = Version;
        Save();
    }

    /// <summary>
    /// Stamps today's date with every change.
    /// </summary>
    public override void Save()
    {
        d = DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        base.Save();
    }
}
