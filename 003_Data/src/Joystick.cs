/*
 * On-screen joystick visual driven from viewport coordinates. Activate places both the background
 * and the knob at the touch point and starts a fade-in. UpdatePosition moves only the knob,
 * clamped to knobRange around the background's center. Each call pushes the deactivation time
 * forward, so ActivationSequence fades out only after deactivationDelay seconds without input. All
 * timing uses scaled time.
 */
using System.Collections;
using UnityEngine;

public class Joystick : MonoBehaviour
{
    [Space]
    [SerializeField] private RectTransform backgroundRect;
    [SerializeField] private RectTransform knobRect;
    [SerializeField] private CanvasGroup canvasGroup;

    [Space]
    [SerializeField] private float knobRange = 1f;
    [SerializeField] private float fadeDuration = 0.5f;
    [SerializeField] private float deactivationDelay = 1f;
    
    private bool active;
    private float deactivationTime;
    private Coroutine activationSequence;
    /// <summary>
    /// Read once in Awake, so a later change to the canvas size is not picked up.
    /// </summary>
    private Vector3 canvasSize;

    private void OnEnable()
    {
        // Disabling the object stops its coroutines, so the state is reset here to allow a fresh
        // fade-in.
        active = false;
        if (activationSequence != null)
        {
            StopCoroutine(activationSequence);
            activationSequence = null;
        }
        canvasGroup.alpha = 0;
    }

    private void Awake()
    {
        canvasSize = GameUI.I.CanvasRect.rect.size;
    }

    public void Activate(Vector3 viewportPosition)
    {
        // Maps viewport 0..1 onto minus half to plus half of the canvas. For example, width 1920
        // and x 0.25 give -960 + 480 = -480.
        var posX = (-canvasSize.x * 0.5f) + canvasSize.x * viewportPosition.x;
        var posY = (-canvasSize.y * 0.5f) + canvasSize.y * viewportPosition.y;

        backgroundRect.anchoredPosition = knobRect.anchoredPosition = new Vector3(posX, posY, 0);
        deactivationTime = Time.time + deactivationDelay;
        
        // active is false only before the fade-in or during the fade-out, so a touch during the
        // fade-out restarts the sequence from the current alpha.
        if(active == false && isActiveAndEnabled)
        {
            if (activationSequence != null)
            {
                StopCoroutine(activationSequence);
            }

            activationSequence = StartCoroutine(ActivationSequence());
        }
    }

    public void UpdatePosition(Vector3 viewportPosition)
    {
        var posX = (-canvasSize.x * 0.5f) + canvasSize.x * viewportPosition.x;
        var posY = (-canvasSize.y * 0.5f) + canvasSize.y * viewportPosition.y;

        var position = new Vector2(posX, posY);
        var center = backgroundRect.anchoredPosition;
        // Limits the knob's offset length. With knobRange 25, an offset of (30, 40), which has
        // length 50, becomes (15, 20).
        knobRect.anchoredPosition = center + Vector2.ClampMagnitude(position - center, knobRange);
        
        deactivationTime = Time.time + deactivationDelay;
    }

    private IEnumerator ActivationSequence()
    {
        active = true;
        var t = 0f;
        // Starting from the current alpha lets an interrupted fade-out turn back into a fade-in
        // without a jump.
        var currentAlpha = canvasGroup.alpha;
        
        while(t < 1)
        {
            t += Time.deltaTime / fadeDuration;
            canvasGroup.alpha = Mathf.Lerp(currentAlpha, 1, Curves.smooth.Evaluate(t));
            
            yield return null;
        }

        // Stays visible while Activate or UpdatePosition keep moving deactivationTime forward.
        yield return new WaitUntil(() => Time.time > deactivationTime);

        // Cleared before the fade-out so Activate can interrupt it.
        active = false;
        t = 0;
        currentAlpha = canvasGroup.alpha;
        
        while (t < 1)
        {
            t += Time.deltaTime / fadeDuration;
            canvasGroup.alpha = Mathf.Lerp(currentAlpha, 0, Curves.smooth.Evaluate(t));

            yield return null;
        }

        activationSequence = null;
    }
}
