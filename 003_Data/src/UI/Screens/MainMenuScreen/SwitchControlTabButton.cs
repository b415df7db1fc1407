/*
 * Subclasses CustomButton without adding members, so it behaves exactly like CustomButton.
 */
using UnityEngine;

namespace UI.Screens.MainMenuScreen
{
    public class SwitchControlTabButton : CustomButton
    {
        
    }
}
