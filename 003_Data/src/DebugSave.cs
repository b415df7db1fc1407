/*
 * Keeps a named save as raw strings in a ScriptableObject asset, with one string per save section
 * and a list of strings for levels. Every field except the name can be read and replaced through
 * its property.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugSave : ScriptableObject
{
    /// <summary>
    /// The name has only a getter, so other code can read it but only the serialized field sets it.
    /// </summary>
    public string SaveNameString => saveName;
    public string GameDataString { get { return gameDataString; } set { gameDataString = value;  } }
    public string HomeDataString { get { return homeDataString; } set { homeDataString = value; } }
    public string ItemDataString { get { return itemDataString; } set { itemDataString = value; } }
    public string ResourcesDataString { get { return resourcesDataString; } set { resourcesDataString = value; } }
    public string QuestDataString { get { return questDataString; } set { questDataString = value; } }
    public string SkinDataString { get { return skinDataString; } set { skinDataString = value; } }
    public string ChallengeDataString { get { return challengeDataString; } set { challengeDataString = value; } }
    /// <summary>
    /// The setter swaps in the given list object as it is, so later changes to that list show up
    /// here as well.
    /// </summary>
    public List<string> LevelsDataString { get { return levelsDataString; } set { levelsDataString = value; } }

    /// <summary>
    /// Fields are serialized so the strings persist in the asset between sessions.
    /// </summary>
    [SerializeField] private string                 saveName;
    [SerializeField] private string                 gameDataString;
    [SerializeField] private string                 homeDataString;
    [SerializeField] private string                 itemDataString;
    [SerializeField] private string                 resourcesDataString;
    [SerializeField] private string questDataString;
    [SerializeField] private string skinDataString;
    [SerializeField] private string challengeDataString;
    [SerializeField] private List<string>           levelsDataString;
}
