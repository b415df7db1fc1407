/*
 * Shows one of several control-type panels and selects the tab button with the same index. The
 * requested index is clamped into range first. NextControl and PreviousControl step by one through
 * the same clamp, so going past either end stays on the end panel.
 */
using UI.Elements.Selectable;
using UnityEngine;
using UnityEngine.EventSystems;

public class SettingsPCControlManager : MonoBehaviour
{
    [SerializeField] private GameObject[] controlTypes;
    [SerializeField] private CustomButton[] customButtons;
    private int currentControlIndex;

    public void SelectControlType(int index)
    {
        // For example, with 3 panels, index 7 becomes 2 and -1 becomes 0.
        currentControlIndex = index;
        if (currentControlIndex < 0)
        {
            currentControlIndex = 0;
        }
        else if (controlTypes.Length <= currentControlIndex)
        {
            currentControlIndex = controlTypes.Length - 1;   
        }

        // All buttons are deselected and all panels hidden, so only the chosen pair shows as
        // active.
        foreach (var buttons in customButtons)
        {
            buttons.OnDeselect(null);
        }
        
        foreach (var controlObj in controlTypes)
        {
            controlObj.SetActive(false);
        }
        
        customButtons[currentControlIndex].Select();
        controlTypes[currentControlIndex].SetActive(true);
    }

    public void NextControl()
    {
        currentControlIndex++;
        SelectControlType(currentControlIndex);
    }

    public void PreviousControl()
    {
        currentControlIndex--;
        SelectControlType(currentControlIndex);
    }
}
