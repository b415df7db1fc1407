/*
 * Persistent singleton that shows a fill bar and percent text while an Addressables operation
 * runs. It starts automatically when the dependency download event fires and polls the shared
 * handle. Callers can also pass their own handle. Both paths poll once per frame and hide the
 * visuals when the task is done.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.ResourceManagement.AsyncOperations;
using TMPro;

public class LoadingIndicator : MonoBehaviour
{
    public static LoadingIndicator I;
    [SerializeField] Image fillImage;
    [SerializeField] TextMeshProUGUI percentText;

    private void Awake()
    {
        // A second instance destroys itself before subscribing, so the event has only one
        // listener.
        if (I != null)
        {
            Destroy(gameObject);
            return;
        }
        I = this;
        DontDestroyOnLoad(gameObject);

        EventManager.Assets.OnDependencyDownloadStarted.AddListener(DownloadStarted);
        // Starts hidden until a download begins.
        Toggle(false);
    }
    void DownloadStarted()
    {
        StartCoroutine(DownloadCoroutine());
    }
    public void DownloadStarted(AsyncOperationHandle task)
    {
        StartCoroutine(DownloadCoroutine(task));
    }
    IEnumerator DownloadCoroutine(AsyncOperationHandle task)
    {
        Toggle(true);
        // Polled once per frame by yielding null.
        while(task.IsDone == false)
        {
            SetVisual(task.PercentComplete);
            yield return null;
        }
        Toggle(false);
    }
    IEnumerator DownloadCoroutine()
    {
        Toggle(true);
        // Reads the static handle on every frame, so a newer download replaces the tracked one
        // mid-loop.
        while(AssetBundleDownloadManager.downloadTask.IsDone == false)
        {
            SetVisual(AssetBundleDownloadManager.downloadTask.PercentComplete);
            yield return null;
        }
        Toggle(false);
    }

    void SetVisual(float percent)
    {
        fillImage.fillAmount = percent;
        // PercentComplete runs from 0 to 1. For example, 0.456 fills 45.6% of the bar and shows
        // "46".
        percentText.text =$"{Mathf.RoundToInt(percent * 100)}";
    }
    void Toggle(bool enabled)
    {
        this.fillImage.enabled = enabled;
        this.percentText.enabled = enabled;
    }
}
