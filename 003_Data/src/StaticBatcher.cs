/*
 * Combines the meshes under a root object into static batches at one chosen point: Awake, Start,
 * OnEnable, or only when Batch is called.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class StaticBatcher : MonoBehaviour
{
    [SerializeField] private BatchOnType batchOn;
    [SerializeField] private GameObject batchRoot;

    public enum BatchOnType
    {
        Awake,
        Start,
        OnEnable,
        Manual
    }

    void Awake()
    {
        if (batchOn == BatchOnType.Awake)
        {
            Batch();
        }
    }

    void Start()
    {
        if (batchOn == BatchOnType.Start)
        {
            Batch();
        }
    }

    /// <summary>
    /// OnEnable runs on every enable, so this mode batches again each time the object is
    /// re-enabled.
    /// </summary>
    void OnEnable()
    {
        if (batchOn == BatchOnType.OnEnable)
        {
            Batch();
        }
    }

    public void Batch()
    {
        // A missing or destroyed batchRoot fails Unity's truth check, and the batcher then
        // combines its own GameObject's hierarchy.
        StaticBatchingUtility.Combine(batchRoot ? batchRoot : gameObject);
    }
}
