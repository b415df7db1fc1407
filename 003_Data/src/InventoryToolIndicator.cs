using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Marker of one tool in the tool panel; lit while that tool is the one shown as equipped.
/// </summary>
public class InventoryToolIndicator : MonoBehaviour
{
    [SerializeField] private Image image;
    [SerializeField] private Color activeColor = Color.white;
    [SerializeField] private Color inactiveColor = new Color(1f, 1f, 1f, 0.35f);
    [SerializeField] private GameObject activeHighlight;

    public bool Active { get; private set; }

    public void Toggle(bool active)
    {
        Active = active;

        if (image)
            image.color = active ? activeColor : inactiveColor;

        if (activeHighlight)
            activeHighlight.SetActive(active);
    }
}
