/*
 * Declares an empty MonoBehaviour component with no fields or behavior.
 */
using DG.Tweening;
using Managers;
using UnityEngine;
using UnityEngine.InputSystem;

namespace UI.Screens.MainMenuScreen
{
    public class SwitchControlListManager : MonoBehaviour
    {
        
    }
}
