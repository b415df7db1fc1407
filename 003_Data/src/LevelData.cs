using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runtime description of the level being loaded: its index, the key it is listed under, the scene
/// prefab address and the gangs whose waves it does not spawn. LevelManager creates one per load
/// and fills it through Initialize.
/// </summary>
public class LevelData : ScriptableObject
{
    [SerializeField] private int index;
    [SerializeField] private string key;
    [SerializeField] private string prefab;
    [SerializeField] private bool debug;
    [SerializeField] private List<Gang> disabledGangs = new List<Gang>();

    public int Index => index;
    public string Key => key;
    /// <summary>
    /// Address of the level scene, loaded additively by LevelManager.
    /// </summary>
    public string Prefab => prefab;
    /// <summary>
    /// True for levels loaded through an override; such levels never save the return point.
    /// </summary>
    public bool Debug => debug;
    public List<Gang> DisabledGangs => disabledGangs;

    /// <summary>
    /// Takes key and prefab from the level info; the asset is named after the key.
    /// </summary>
    public void Initialize(int levelIndex, LevelInfo levelInfo, bool isDebug)
    {
        index = levelIndex;
        key = levelInfo.Key;
        prefab = levelInfo.Prefab;
        debug = isDebug;
        name = levelInfo.Key;
    }
}
