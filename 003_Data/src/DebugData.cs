using UnityEngine;

/// <summary>
/// Debug profile read through DebugManager.Profile: the debug switch, input and time overrides, the
/// level lists as JSON and the level and spawn point to force.
/// </summary>
[CreateAssetMenu(fileName = "DebugData", menuName = "Data/Debug/DebugData", order = 10000)]
public class DebugData : ScriptableObject
{
    [SerializeField] private bool debugMode;

    [Header("Input")]
    [SerializeField] private bool overrideDeviceType;
    [SerializeField] private InputManagement.PCDeviceType pcDeviceType;

    [Header("Time")]
    [SerializeField] private float fastForwardTimeScale = 4f;

    /// <summary>
    /// JSON of RemoteLevels: every level's key and content.
    /// </summary>
    [Header("Levels")]
    [SerializeField, TextArea] private string remoteLevelJSON;
    /// <summary>
    /// JSON of ManualLevels: the level number each level key is played at.
    /// </summary>
    [SerializeField, TextArea] private string manualLevelJSON;
    /// <summary>
    /// A level prefab key loaded instead of the saved level; empty for none.
    /// </summary>
    [SerializeField] private string levelString;
    /// <summary>
    /// A Vector3 as JSON, for example {"x":0,"y":10,"z":0}; empty for the level's own spawn point.
    /// </summary>
    [SerializeField] private string playerSpawnPoint;

    [Header("Combat")]
    [SerializeField] private bool showAttackRange;

    public bool DebugMode => debugMode;
    public bool OverrideDeviceType => overrideDeviceType;
    public InputManagement.PCDeviceType PCDeviceType => pcDeviceType;
    public float FastForwardTimeScale => fastForwardTimeScale;
    public string RemoteLevelJSON => remoteLevelJSON;
    public string ManualLevelJSON => manualLevelJSON;
    public string LevelString => levelString;
    public string PlayerSpawnPoint => playerSpawnPoint;
    public bool ShowAttackRange => showAttackRange;
}
