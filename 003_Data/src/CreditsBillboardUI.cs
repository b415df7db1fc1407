/*
 * Setters for a credits panel's two text fields, its width, and the style and font of the name.
 */
using TMPro;
using UnityEngine;

public class CreditsBillboardUI : BillboardUI
{
    [Space, SerializeField] private RectTransform rect;
    [SerializeField] private TextMeshProUGUI jobTitleText;
    [SerializeField] private TextMeshProUGUI nameTitleText;

    public void SetText(string jobTitle, string nameTitle)
    {
        jobTitleText.text = jobTitle;
        nameTitleText.text = nameTitle;
    }

    public void SetWidth(float width)
    {
        // Only the width changes; the current height is kept.
        rect.sizeDelta = rect.sizeDelta.SetX(width);
    }

    public void SetNameFontStyle(FontStyles fontStyles)
    {
        nameTitleText.fontStyle = fontStyles;
    }
    
    public void SetNameFont(TMP_FontAsset fontAsset)
    {
        // A null font leaves the prefab's font in place.
        if (!fontAsset) return;
        nameTitleText.font = fontAsset;
    }
}
