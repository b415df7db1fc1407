/*
 * A log entry with title and info text. It fades in through ShowBlock and reports through SizeSet
 * when its height has grown past the height recorded at Initialize.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class UpdateBlock : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI additionalInfo;

    [SerializeField] private CanvasGroup canvas;
    [SerializeField] private RectTransform _rectTransform;
    
    private float _defaultSize;

    private const float AppearDelaySeconds = 0.2f;

    public void Initialize(string updateTitleKey, string updateAdditionalInfoKey)
    {
        title.text = updateTitleKey;
        additionalInfo.text = updateAdditionalInfoKey;
        // This is the baseline for SizeSet, so it must be read before layout resizes the block.
        _defaultSize = _rectTransform.sizeDelta.y;
    }
        
    public IEnumerator ShowBlock()
    {
        canvas.alpha = 0;
        float delay = 0.0005f;
        float stepOffset = 0.05f;
        yield return new WaitForSecondsRealtime(AppearDelaySeconds);
        // Alpha rises by the frame time plus 0.05 each step, so 0.016 s frames take about 16
        // steps. Lerp clamps the final value to 1.
        for (float i = 0f; i <= 1.01; i += Time.deltaTime + stepOffset)
        {
            canvas.alpha = Mathf.Lerp(0, 1, i);
            yield return new WaitForSecondsRealtime(delay);
        }
        yield return null;
    }

    public bool SizeSet()
    {
        return _rectTransform.sizeDelta.y > _defaultSize;
    }
}
