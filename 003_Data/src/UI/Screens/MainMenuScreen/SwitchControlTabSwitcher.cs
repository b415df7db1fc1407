/*
 * Declares an empty MonoBehaviour component that defines no fields, methods or behavior.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Sirenix.OdinInspector;

namespace UI.Screens.MainMenuScreen
{
    public class SwitchControlTabSwitcher : MonoBehaviour
    {
      
    }
}
