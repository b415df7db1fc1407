/*
 * An editor-creatable asset that gathers level saves through the SaveManager singleton. LoadLevels
 * walks every unlocked level index and keeps only the saves that load.
 */
using System.Collections.Generic;

using UnityEngine;
using Sirenix.OdinInspector;
using Random = UnityEngine.Random;

[CreateAssetMenu(fileName = "SaveCreator", menuName = "Data/SaveCreator", order = 10001)]
public class SaveCreator : ScriptableObject
{
    private const string path = "Assets/Data/Debug/DebugSaves/";

    public void SaveProgressToFile()
    {
       
    }

    /// <summary>
    /// Tries indices 0 up to UnlockedLevel minus 1, so an UnlockedLevel of 0 gives an empty
    /// dictionary. A failed load skips its index, which leaves a gap in the keys.
    /// </summary>
    public Dictionary<int, LevelSave> LoadLevels()
    {
        Dictionary<int, LevelSave> levels = new Dictionary<int, LevelSave>();

        for (int i = 0; i < SaveManager.I.Game.UnlockedLevel; i++)
        {
            SaveFileInfo fileInfo = SaveManager.I.GetFileInfo(LevelSave.FileDirectory, LevelSave.FileName, i);
            if (SaveManager.I.LoadSaveFile(fileInfo, out LevelSave loadSave, true, true))
            {
                levels.Add(i, loadSave);
            }
        }
        
        return levels;
    }
    
}
