/*
 * Resizes a UI button between collapsed and expanded sizes and cross-fades between two canvas
 * groups while doing so. Expand and Collapse either snap the size and swap the expanded and
 * collapsed objects, or start SizeSequence. SizeSequence runs three steps in order: it fades out
 * the old group, tweens the rect size, then fades in the new group. ButtonAppear stops every
 * running coroutine and plays an intro: the button grows from zero width while the icon fades in,
 * waits HIDE_DELAY seconds, then collapses. All coroutines are started on GameUI.I rather than on
 * this component, and they use unscaled time, so they keep running while the game's time scale is
 * zero.
 */
using System.Collections;
using UnityEngine;

public class ExpandableButton : MonoBehaviour
{
    [SerializeField] private RectTransform rectTransform;
    [SerializeField] private CanvasGroup expandableCanvasGroup;
    [SerializeField] private CanvasGroup collapsedCanvasGroup;
    [SerializeField] private CanvasGroup iconCanvasGroup;

    [SerializeField] private GameObject expandedGameObject;
    [SerializeField] private GameObject collapsedGameObject;

    [SerializeField] private Vector2 collapsedSize;
    [SerializeField] private Vector2 expandedSize;

    private Coroutine sizeCoroutine;
    private Coroutine buttonSequence;
    /// <summary>
    /// Set only by ButtonAppearSequence and stopped only in ButtonAppear.
    /// </summary>
    private Coroutine iconAlphaCoroutine;

    private readonly AnimationCurve fadeCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    private const float FADE_DURATION = 0.1f;
    private const float ICON_FADE_DURATION = 0.6f;
    private const float SIZE_CHANGE_DURATION = 0.25f;
    private const float HIDE_DELAY = 3;
    
    public void Expand(bool animate = true)
    {
        // Stops any resize still in flight so that two coroutines never write sizeDelta in the
        // same frame.
        CoroutineExt.Stop(ref sizeCoroutine, GameUI.I);
        
        if (animate)
        {
            // Fades the collapsed group out first, then grows to expandedSize, then fades the
            // expandable group in.
            sizeCoroutine = GameUI.I.StartCoroutine(SizeSequence(collapsedSize, expandedSize, collapsedCanvasGroup, expandableCanvasGroup, SIZE_CHANGE_DURATION));
        }
        else
        {
            // The instant path only swaps the two objects and leaves every canvas group's alpha as
            // it is.
            rectTransform.sizeDelta = expandedSize;
            SetExpandedGraphics(true);
        }
    }

    public void Collapse(bool animate = true)
    {
        CoroutineExt.Stop(ref sizeCoroutine, GameUI.I);
        
        if (animate)
        {
            sizeCoroutine = GameUI.I.StartCoroutine(SizeSequence(expandedSize, collapsedSize, expandableCanvasGroup, collapsedCanvasGroup, SIZE_CHANGE_DURATION));
        }
        else
        {
            rectTransform.sizeDelta = collapsedSize;
            SetExpandedGraphics(false);
        }
    }

    /// <summary>
    /// Returns the coroutine so a caller can yield on the whole intro, which ends when the
    /// automatic Collapse starts.
    /// </summary>
    public Coroutine ButtonAppear(float appearDelay)
    {
        CoroutineExt.Stop(ref sizeCoroutine, GameUI.I);
        CoroutineExt.Stop(ref buttonSequence, GameUI.I);
        CoroutineExt.Stop(ref iconAlphaCoroutine, GameUI.I);
        
        buttonSequence = GameUI.I.StartCoroutine(ButtonAppearSequence(appearDelay));
        return buttonSequence;
    }

    private void SetExpandedGraphics(bool expanded)
    {
        expandedGameObject.SetActive(expanded);
        collapsedGameObject.SetActive(!expanded);
    }

    private IEnumerator ButtonAppearSequence(float appearDelay)
    {
        iconCanvasGroup.alpha = 0f;
        expandableCanvasGroup.alpha = 0f;
        collapsedCanvasGroup.alpha = 0f;

        // Starts at zero width but full expanded height, so the button grows sideways only.
        var hiddenSize = new Vector2(0, expandedSize.y);
        
        rectTransform.sizeDelta = hiddenSize;

        yield return new WaitForSecondsRealtime(appearDelay);        

        iconAlphaCoroutine = GameUI.I.StartCoroutine(IconAlfaSequence());
        // fadeOut is false because collapsedCanvasGroup was just set to alpha 0, so it is
        // deactivated at once. The growth uses ICON_FADE_DURATION so that it runs alongside the
        // 0.6 s icon fade.
        sizeCoroutine = GameUI.I.StartCoroutine(SizeSequence(hiddenSize, expandedSize, collapsedCanvasGroup, expandableCanvasGroup, ICON_FADE_DURATION, false));
        // Waits for the growth and the following 0.1 s fade-in of the expandable group.
        yield return sizeCoroutine;
        
        yield return new WaitForSecondsRealtime(HIDE_DELAY);
        // By now sizeCoroutine has finished, so Collapse's Stop has nothing to cancel and the
        // shrink starts cleanly.
        Collapse();
    }

    private IEnumerator IconAlfaSequence()
    {
        var t = 0f;
        while(t < 1f)
        {
            // t advances by the frame's share of the duration. At 60 fps that is about 0.0167 /
            // 0.6 ≈ 0.028 per frame, so about 36 frames.
            t += Time.unscaledDeltaTime / ICON_FADE_DURATION;
            iconCanvasGroup.alpha = Mathf.Lerp(0f, 1f, fadeCurve.Evaluate(t));
             
            yield return null;
        }
        // The loop usually ends with t a little above 1, so full opacity is set explicitly.
        iconCanvasGroup.alpha = 1;
    }

    private IEnumerator SizeSequence(Vector2 startSize, Vector2 endSize, CanvasGroup fadeOutCanvas, CanvasGroup fadeInCanvas, float sizeDuration = SIZE_CHANGE_DURATION, bool fadeOut = true)
    {
        var t = 0f;

        // The incoming group is switched on but kept invisible while the size changes.
        fadeInCanvas.gameObject.SetActive(true);
        fadeInCanvas.alpha = 0;
        
        if (fadeOut)
        {
            while (t < 1f)
            {
                t += Time.unscaledDeltaTime / FADE_DURATION;
                fadeOutCanvas.alpha = Mathf.Lerp(1f, 0f, fadeCurve.Evaluate(t));

                yield return null;
            }
        }        
        
        // Runs even when fadeOut is false, so the outgoing group is always hidden before the
        // resize.
        fadeOutCanvas.gameObject.SetActive(false);
        fadeOutCanvas.alpha = 0;
        
        t = 0f;
        while(t < 1f)
        {
            // With the default 0.25 s, each frame at 60 fps moves t by about 0.067.
            t += Time.unscaledDeltaTime / sizeDuration;
            rectTransform.sizeDelta = Vector2.Lerp(startSize, endSize, fadeCurve.Evaluate(t));
             
            yield return null;
        }
        
        t = 0f;
        while (t < 1f)
        {
            t += Time.unscaledDeltaTime / FADE_DURATION;
            fadeInCanvas.alpha = Mathf.Lerp(0f, 1f, fadeCurve.Evaluate(t));

            yield return null;
        }
        
        // Fixes the final alpha at exactly 1 after any overshoot of t.
        fadeInCanvas.alpha = 1;
    }
}
