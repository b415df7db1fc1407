using UnityEngine;

/// <summary>
/// A rideable mount (raft, ship ...): the body and skin prefabs spawned from the pool, the movement
/// tuning per movement mode, and which ground layers it may show and die on.
/// </summary>
[CreateAssetMenu(fileName = "MountableData", menuName = "Data/Mountable", order = 110)]
public class MountableData : ScriptableObject
{
    [SerializeField] private string mountableName;
    [SerializeField] private Mountable prefab;
    [SerializeField] private MountableSkin skinPrefab;

    [Space]
    [SerializeField] private MovementDatas movementDatas = new MovementDatas();
    [Tooltip("Ground layers the mount may be on; ground of any other layer is not accepted")]
    [SerializeField] private LayerMask visibleLayers;
    [Tooltip("Keeps the mount alive on the death layer")]
    [SerializeField] private bool ignoreDeathLayer;

    /// <summary>
    /// Used to name spawned objects, e.g. "Raft" gives "RaftBody" and "RaftSkin".
    /// </summary>
    public string MountableName => mountableName;
    public Mountable Prefab => prefab;
    public MountableSkin SkinPrefab => skinPrefab;
    public MovementDatas MovementDatas => movementDatas;
    public LayerMask VisibleLayers => visibleLayers;
    public bool IgnoreDeathLayer => ignoreDeathLayer;
}
