/*
 * Exposes a localized title component and a TextMeshPro icon text, both set in the inspector, as
 * read-only properties.
 */
using TMPro;
using UnityEngine;

namespace UI.Screens.MainMenuScreen
{
    public class ControllerActionUIItem : MonoBehaviour
    {
        [SerializeField] private I2.Loc.Localize title;
        [SerializeField] private TextMeshProUGUI icon;

        public I2.Loc.Localize Title => title;
        public TextMeshProUGUI Icon => icon;
    }
}
