/*
 * Shows the version text, then loads the game scene additively through Addressables without
 * activating it. Once the load succeeds it activates that scene and unloads the loading scene.
 * Background loading priority is lowered for the whole sequence and restored at the end.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

public class LoadingScene : MonoBehaviour
{
  [Header("Loading Scene")]
  [SerializeField] private TextMeshProUGUI versionText;

  private void Start()
  {
    versionText.text = DeviceInfo.GameVersionInfo();
    StartCoroutine(LoadGameSceneSequence());
  }

  private IEnumerator LoadGameSceneSequence()
  {
    // This is captured up front so the later unload targets this loading scene.
    var loadingScene = SceneManager.GetActiveScene();
    Application.backgroundLoadingPriority = ThreadPriority.Low;
    var gameSceneHandle = Addressables.LoadSceneAsync("GameScene", LoadSceneMode.Additive, false);

    yield return new WaitUntil(() => gameSceneHandle.IsDone);
    if (gameSceneHandle.Status != AsyncOperationStatus.Succeeded)
    {
      Debug.LogError("Game scene load failed", gameObject);
      // On failure the coroutine ends here, so the priority stays Low and the loading scene
      // remains.
      yield break;
    }
    yield return gameSceneHandle.Result.ActivateAsync();

    yield return SceneManager.UnloadSceneAsync(loadingScene);

    Application.backgroundLoadingPriority = ThreadPriority.Normal;
  }
}
