/*
 * Unity Selectable that also drives a SelectableAnimator. After the base handling, it applies the
 * selected look when the element gains selection and the normal look when it loses it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.Elements.Selectable
{
    public class CustomSelectable : UnityEngine.UI.Selectable
    {
        [Header("CustomSelectable")]
        [SerializeField]
        private SelectableAnimator selectableAnimator;
        
        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            selectableAnimator.SetSelected();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            selectableAnimator.SetNormal();
        }
    }
}
