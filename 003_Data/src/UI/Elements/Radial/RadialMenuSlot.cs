using UnityEngine;

namespace UI.Elements.Radial
{
    /// <summary>
    /// One slot of a radial menu, picked by pointing the stick toward it. Its direction from the
    /// menu centre is its local position; the highlight shows while it is selected.
    /// </summary>
    public abstract class RadialMenuSlot : MonoBehaviour
    {
        [SerializeField]
        private GameObject selectedHighlight;

        protected RadialMenu RadialMenu { get; private set; }

        public bool Selected { get; private set; }

        public virtual void Initialize(RadialMenu radialMenu)
        {
            RadialMenu = radialMenu;
            ShowHighlight(false);
        }

        public void Select()
        {
            if (Selected)
                return;

            Selected = true;
            ShowHighlight(true);
            OnSelected();
        }

        public void Deselect()
        {
            if (!Selected)
                return;

            Selected = false;
            ShowHighlight(false);
            OnDeselected();
        }

        public void Press()
        {
            OnPressed();
        }

        protected abstract void OnPressed();

        protected abstract void OnSelected();

        protected abstract void OnDeselected();

        private void ShowHighlight(bool show)
        {
            if (selectedHighlight)
                selectedHighlight.SetActive(show);
        }
    }
}
