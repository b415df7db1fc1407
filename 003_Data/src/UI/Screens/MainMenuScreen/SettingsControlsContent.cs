/*
 * Declares an empty MonoBehaviour component with no fields or behavior.
 */
using Cinemachine;
using Managers;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.MainMenuScreen
{
    public class SettingsControlsContent : MonoBehaviour
    {
        
    }
}
