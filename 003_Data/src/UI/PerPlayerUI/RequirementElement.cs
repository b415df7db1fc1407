/*
 * Row that shows a localized resource name and a value, both wrapped in the same colour tag.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

namespace UI.PerPlayerUI
{
    public class RequirementElement : MonoBehaviour
    {
        [SerializeField] private Localize titleText;
        [SerializeField] private TextMeshProUGUI valueText;

        public void SetText(string title, string value, string color)
        {
            // The colour is given as bare hex; the '#' is added here, and the tag goes on as the
            // term prefix so the localized title is coloured too.
            titleText.TermPrefix = $"<color=#{color}>";
            titleText.SetTerm(title);
            valueText.text = $"<color=#{color}> {value}";
        }
    }
}
