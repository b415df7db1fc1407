/*
 * Starts a dependency download for a serialized address and then announces that it has begun.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.AddressableAssets;

public class AssetBundleLoadTrigger : MonoBehaviour
{
    [SerializeField] string address;
    public void ActivateDownload()
    {
        Debug.LogError("Activate Download");
        AssetBundleDownloadManager.StartDependecyDownload(address);
        // The event fires after the handle is assigned, so listeners that read downloadTask see
        // this download.
        EventManager.Assets.OnDependencyDownloadStarted.Invoke();
    }
}
