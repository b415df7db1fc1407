/*
 * Serializable helpers that restyle a UI element for each interaction state. SelectableAnimator
 * holds lists of color entries and scale entries. Each of its five state methods applies that
 * state to every color entry and then to every scale entry, and with no entries a call changes
 * nothing. SelectableGraphicColorEntry sets one Graphic's color to the color configured for the
 * requested state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Elements.Selectable
{
    [Serializable]
    public struct SelectableAnimator
    {
        [SerializeField]
        private SelectableGraphicColorEntry[] graphicColorEntries;
        
        [SerializeField]
        private SelectableTransformScaleEntry[] transformScaleEntries;

        /// <summary>
        /// The getters return the serialized arrays themselves, so changes made through them affect
        /// later state calls.
        /// </summary>
        public SelectableGraphicColorEntry[] GraphicColorEntries => graphicColorEntries;

        public SelectableTransformScaleEntry[] TransformScaleEntries => transformScaleEntries;

        public void SetNormal()
        {
            foreach (var graphicColorEntry in graphicColorEntries)
                graphicColorEntry.SetNormal();

            foreach (var transformScaleEntry in transformScaleEntries)
                transformScaleEntry.SetNormal();
        }
        
        public void SetSelected()
        {
            foreach (var graphicColorEntry in graphicColorEntries)
                graphicColorEntry.SetSelected();

            foreach (var transformScaleEntry in transformScaleEntries)
                transformScaleEntry.SetSelected();
        }
        
        public void SetPressed()
        {
            foreach (var graphicColorEntry in graphicColorEntries)
                graphicColorEntry.SetPressed();
            
            foreach (var transformScaleEntry in transformScaleEntries)
                transformScaleEntry.SetPressed();
        }
        
        public void SetMouseOver()
        {
            foreach (var graphicColorEntry in graphicColorEntries)
                graphicColorEntry.SetMouseOver();
            
            foreach (var transformScaleEntry in transformScaleEntries)
                transformScaleEntry.SetMouseOver();
        }
        
        public void SetDisabled()
        {
            foreach (var graphicColorEntry in graphicColorEntries)
                graphicColorEntry.SetDisabled();
            
            foreach (var transformScaleEntry in transformScaleEntries)
                transformScaleEntry.SetDisabled();
        }
    }

    [Serializable]
    public class SelectableGraphicColorEntry
    {
        [SerializeField]
        private Graphic graphic;
        [SerializeField]
        private Color normalColor = Color.white;
        [SerializeField]
        private Color selectedColor = Color.white;
        [SerializeField]
        private Color pressedColor = Color.white;
        [SerializeField]
        private Color mouseOverColor = Color.white;
        [SerializeField]
        private Color disabledColor = Color.gray;
        
        public Graphic Graphic => graphic;
        public Color NormalColor => normalColor;
        public Color SelectedColor => selectedColor;
        public Color PressedColor => pressedColor;
        public Color MouseOverColor => mouseOverColor;
        public Color DisabledColor => disabledColor;

        public void SetNormal()
        {
            // Assigning Graphic.color replaces the tint at once, with no fade between states.
            graphic.color = normalColor;
        }
        
        public void SetSelected()
        {
            graphic.color = selectedColor;
        }
        
        public void SetPressed()
        {
            graphic.color = pressedColor;
        }
        
        public void SetMouseOver()
        {
            graphic.color = mouseOverColor;
        }
        
        public void SetDisabled()
        {
            graphic.color = disabledColor;
        }
    }
}
