/*
 * Sets its RectTransform's sizeDelta to the layout min or preferred size on each fitted axis when
 * UpdateSize is called. A call made while inactive is remembered and replayed in OnEnable.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public sealed class CustomContentSizeFitter : MonoBehaviour
{
	[Space]
	[SerializeField] private ContentSizeFitter.FitMode _horizontalFit;
	[SerializeField] private ContentSizeFitter.FitMode _verticalFit;

	private bool _updateQueued;

	private void OnEnable()
	{
		if(_updateQueued)
			UpdateSize();
	}

	public void UpdateSize()
	{
		// With both axes unconstrained there is nothing to fit.
		if (_horizontalFit == ContentSizeFitter.FitMode.Unconstrained && _verticalFit == ContentSizeFitter.FitMode.Unconstrained)
			return;
        
        if(!gameObject.activeInHierarchy)
        {
        	_updateQueued = true;
        	return;
        }
        
       	_updateQueued = false;

        RectTransform rectTransform = (RectTransform)transform;
        rectTransform.sizeDelta = new Vector2(GetSize(rectTransform, 0, _horizontalFit), GetSize(rectTransform, 1, _verticalFit));
	}

	private float GetSize(RectTransform rect, int axis, ContentSizeFitter.FitMode fitMode)
	{
		// Axis 0 is width and 1 is height; an unconstrained axis keeps its current sizeDelta, so
		// fitting only the height leaves the width unchanged.
		float size = fitMode switch
		{
			ContentSizeFitter.FitMode.MinSize => LayoutUtility.GetMinSize(rect, axis),
			ContentSizeFitter.FitMode.PreferredSize => LayoutUtility.GetPreferredSize(rect, axis),
			_ => axis == 0 ? rect.sizeDelta.x : rect.sizeDelta.y
		};

		return size;
	}

	private void ForceUpdate()
	{
		if (_horizontalFit == ContentSizeFitter.FitMode.Unconstrained && _verticalFit == ContentSizeFitter.FitMode.Unconstrained)
			return;
		
		UpdateSize();
	}
}
