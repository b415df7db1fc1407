/*
 * Base for save objects. It holds the file info and stored version string, and Save only sets
 * SaveReady on itself and on the SaveManager it was given. Initialize must run before Save, since
 * Save uses the saveManager field set there. The version helpers let subclasses compare a dotted
 * version string part by part.
 */
using System.Linq;
using UnityEngine;

[System.Serializable]
public abstract class SaveBase
{
    [SerializeField] protected string savedVersion;

    protected SaveManager saveManager;

    public string SavedVersion => savedVersion;

    public bool SaveReady { get; set; } = false;

    public SaveFileInfo FileInfo { get; protected set; }

    public SaveBase() { }

    /// <summary>
    /// The bool constructor is used by InstantiateSave for fresh saves; its value is ignored.
    /// </summary>
    public SaveBase(bool instance)
    {
        savedVersion = string.Empty;
    }

    public SaveBase(SaveBase save)
    {
        savedVersion = save.savedVersion;
        FileInfo = save.FileInfo;
    }

    public virtual void Initialize(SaveManager saveManager, SaveFileInfo fileInfo, string data = null)
    {
        this.saveManager = saveManager;
        FileInfo = fileInfo;
        CheckBackwardsCompatibility(data);
    }

    public virtual void Save()
    {
        SaveReady = true;
        saveManager.SaveReady = true;
    }

    public virtual void RunCoal()
    { }

    public abstract void CheckBackwardsCompatibility(string data = null);

    /// <summary>
    /// Compares part by part. ("1.2.0", [1,1]) is true because 1 &lt; 2; ("1.1.1", [1,1]) is true
    /// because the third part is missing; equal versions give false.
    /// </summary>
    protected bool VersionSmallerThan(string targetVersion, int[] versionNumbers)
    {
        int[] checkVersion = GetVersionNumbers(targetVersion);

        for (int i = 0; i < checkVersion.Length; i++)
        {
            if (versionNumbers.Length <= i)
                return true; // Current version is 1.1 but checked version is in fact 1.1.1

            int number = versionNumbers[i];
            int checkNumber = checkVersion[i];

            if (number != checkNumber)
                return number < checkNumber;
        }

        return false;
    }

    protected int[] GetVersionNumbers(string version)
    {
        // Throws ArgumentException on any non-numeric part, such as "1.a".
        return version.Split('.').Select(number=>
        {
            if(int.TryParse(number,out int num))
            {
                return num;
            }
            else
            {
                throw new System.ArgumentException("Invalid version, cannot parse!");
            }
        }).ToArray();
    }
}

/// <summary>
/// directory is passed to CreateDirectory, path names the file, and index -1 means no "_n" suffix.
/// </summary>
[System.Serializable]
public struct SaveFileInfo
{
    public string directory;
    public string path;
    public int index;

    public SaveFileInfo(string directory, string path, int index = -1)
    {
        this.directory = directory;
        this.path = path;
        this.index = index;
    }
}
