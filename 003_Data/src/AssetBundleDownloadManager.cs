/*
 * Holds one shared handle for an Addressables dependency download, so other code can poll its
 * progress.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public static class AssetBundleDownloadManager
{
    /// <summary>
    /// Each call overwrites the handle, and pollers then follow only the latest download.
    /// </summary>
    public static AsyncOperationHandle downloadTask;
    public static void StartDependecyDownload(string address)
    {
        downloadTask = Addressables.DownloadDependenciesAsync(address, true);
    }
}
