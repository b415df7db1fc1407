/*
 * A full-screen loading overlay whose CanvasGroup blocks raycasts while it is shown. Awake shows
 * it and starts a bar animation that eases Fill toward the externally set Progress until full.
 * FadeIntoGameSequence fades the bar, then the whole overlay, and releases input.
 * FadeOutOfGameSequence resets the bar and fades the overlay back in, blocking input again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LoadingScreen : MonoBehaviour
{
    [Header("Loading Screen")]
    [SerializeField] private Image loadingBar;
    [SerializeField] private TextMeshProUGUI versionText;
    [SerializeField, Space] private float fadeInDuration = 0.5f;
    [SerializeField] private float fadeOutDuration = 0.35f;

    private CanvasGroup _canvasGroup;

    public float Progress { get; set; }
    public float Fill { get; private set; }

    /// <summary>
    /// True from Awake until a fade into the game finishes, and true again after a fade out of the
    /// game completes.
    /// </summary>
    public bool IsBlocking => _canvasGroup.blocksRaycasts;

    private Coroutine _loadingBarAnimationCo;

    private void Awake()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
        _canvasGroup.blocksRaycasts = true;
        _canvasGroup.alpha = 1f;

        versionText.text = DeviceInfo.GameVersionInfo();

        // Stops any running copy first, so only one bar animation drives Fill at a time.
        if (_loadingBarAnimationCo != null)
        {
            StopCoroutine(_loadingBarAnimationCo);
        }

        _loadingBarAnimationCo = StartCoroutine(LoadingBarAnimation());
    }

    public void OpenDebugPanel()
    {
    }

    public IEnumerator LoadingBarAnimation()
    {
        loadingBar.fillAmount = Fill = 0f;

        while (loadingBar.fillAmount < 1f)
        {
            // Fill moves at most 1.1 per second of unscaled time. Reaching a Progress of 0.5 from
            // 0 takes about 0.45 s, and the loop ends only once Progress reaches 1.
            loadingBar.fillAmount = Fill = Mathf.MoveTowards(Fill, Progress, 1.1f * Time.unscaledDeltaTime);
            yield return null;
        }

        loadingBar.fillAmount = Fill = 1f;
    }

    public IEnumerator FadeIntoGameSequence()
    {
        _canvasGroup.alpha = 1f;

        var t = 0f;

        while (t <= 1f)
        {
            // The bar fade always lasts 0.5 s of unscaled time, independent of fadeInDuration.
            t += Time.unscaledDeltaTime / 0.5f;
            loadingBar.color = loadingBar.color.SetA(Curves.smooth.Evaluate(1f - t));
            yield return null;
        }

        t = 0;

        while (t <= 1f)
        {
            _canvasGroup.alpha = Curves.smooth.Evaluate(1f - t);
            t += Time.unscaledDeltaTime / fadeInDuration;
            yield return null;
        }

        // Alpha is snapped to exact values because the curve loop can stop slightly short of its
        // end point.
        _canvasGroup.alpha = 0f;
        _canvasGroup.blocksRaycasts = false;
    }

    public IEnumerator FadeOutOfGameSequence()
    {
        if (GameUI.I)
        {
            GameUI.I.ControlsOverlay.Hide();
        }

        SoundManager.I.OnGameFadeOut();

        if (_loadingBarAnimationCo != null)
        {
            StopCoroutine(_loadingBarAnimationCo);
        }

        _canvasGroup.alpha = 0f;
        // With the animation coroutine stopped, the bar stays at zero until LoadingBarAnimation is
        // run again.
        loadingBar.fillAmount = Fill = Progress = 0f;

        var t = 0f;

        while (t <= 1f)
        {
            _canvasGroup.alpha = Curves.smooth.Evaluate(t);
            t += Time.unscaledDeltaTime / fadeOutDuration;
            yield return null;
        }

        _canvasGroup.alpha = 1f;
        // Input is blocked only once the overlay is fully opaque.
        _canvasGroup.blocksRaycasts = true;
    }
}
