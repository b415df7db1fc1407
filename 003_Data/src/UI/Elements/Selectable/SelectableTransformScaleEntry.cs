/*
 * Serializable entry, used by SelectableAnimator, that sets one Transform's local scale to the
 * value configured for each interaction state.
 */
using System;
using UnityEngine;

namespace UI.Elements.Selectable
{
    [Serializable]
    public class SelectableTransformScaleEntry
    {
        [SerializeField]
        private Transform transform;
        /// <summary>
        /// By default, selection grows the element to 110% and pressing shrinks it to 90%. Normal,
        /// mouse-over and disabled all keep the unscaled 1, 1, 1.
        /// </summary>
        [SerializeField]
        private Vector3 normalScale = new (1, 1, 1);
        [SerializeField]
        private Vector3 selectedScale = new (1.1f, 1.1f, 1.1f);
        [SerializeField]
        private Vector3 pressedScale = new (0.9f, 0.9f, 0.9f);
        [SerializeField]
        private Vector3 mouseOverScale = new (1, 1, 1);
        [SerializeField]
        private Vector3 disabledScale = new (1, 1, 1);
        
        public Transform Transform => transform;
        public Vector3 NormalScale => normalScale;
        public Vector3 SelectedScale => selectedScale;
        public Vector3 PressedScale => pressedScale;
        public Vector3 MouseOverScale => mouseOverScale;
        public Vector3 DisabledScale => disabledScale;
        
        public void SetNormal()
        {
            // The scale is assigned directly, so a state change snaps with no animation.
            transform.localScale = normalScale;
        }
        
        public void SetSelected()
        {
            transform.localScale = selectedScale;
        }
        
        public void SetPressed()
        {
            transform.localScale = pressedScale;
        }
        
        public void SetMouseOver()
        {
            transform.localScale = mouseOverScale;
        }
        
        public void SetDisabled()
        {
            transform.localScale = disabledScale;
        }
    }
}
