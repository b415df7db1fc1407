/*
 * Selectable that cycles through a list of option strings and shows the current one in its label.
 * Left and right moves step backwards and forwards with wrap-around, and other directions navigate
 * as usual. Each change updates the label and raises onOptionChanged with the new index. Selection
 * applies the animator's selected look and plays a sound.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using I2.Loc;
using UnityEngine.InputSystem;

namespace UI.Elements.Selectable
{
    public class SelectableOptions : UnityEngine.UI.Selectable
    {
        [Header("SelectableOptions")]
        [SerializeField]
        private string[] options;
        [SerializeField]
        private TextMeshProUGUI valueText;
        [SerializeField]
        private Localize localisation;
        [SerializeField]
        private SelectableAnimator selectableAnimator;
        
        private Player _player;
        private const int LeftPriority = 0;
        private const int RightPriority = 0;

        public int SelectedOptionIndex { get; private set; }

        public readonly UnityEvent<int> onOptionChanged = new();

        protected override void Awake()
        {
            base.Awake();

            // Selectable also runs Awake in edit mode, so the main player is looked up only while
            // the game is playing.
            if (!Application.isPlaying) 
                return;

            _player = LevelManager.I.CurrentLevel.MainPlayer;
        }

        public void OverrideOptionTexts(params string[] optionOverride)
        {
            // Replaces the option list only; the label keeps its old text until SelectOption is
            // called again.
            options = optionOverride;
        }

        public void SelectOption(int index)
        {
            // Negative indexes are clamped to 0. The label shows the option through its
            // localization term when a Localize is assigned, and as raw text otherwise. The event
            // fires even if the index did not change.
            if (index < 0)
                index = 0;
            
            SelectedOptionIndex = index;
            if (localisation)
                localisation.SetTerm(options[index]);
            else
                valueText.text = options[index];
            onOptionChanged.Invoke(SelectedOptionIndex);
        }

        public void SelectNextOption()
        {
            SoundManager.I.ButtonClick(SoundManager.ButtonType.Select);
            var nextIndex = SelectedOptionIndex + 1;

            // Wraps to the start: with three options, index 2 moves to 0.
            if (nextIndex >= options.Length)
                nextIndex = 0;
            
            SelectOption(nextIndex);
            // Reselects this element after the change so it keeps focus and the selected look.
            Select();
        }

        public void SelectPreviousOption()
        {
            SoundManager.I.ButtonClick(SoundManager.ButtonType.Select);
            var previousIndex = SelectedOptionIndex - 1;

            // Wraps to the end: with three options, index 0 moves to 2.
            if (previousIndex < 0)
                previousIndex = options.Length - 1;
            
            SelectOption(previousIndex);
            Select();
        }

        public void AddOptionChangedListener(UnityAction<int> callback)
        {
            onOptionChanged.AddListener(callback);
        }
        
        public void RemoveOptionChangedListener(UnityAction<int> callback)
        {
            onOptionChanged.RemoveListener(callback);
        }
        
        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            selectableAnimator.SetSelected();
            SoundManager.I.ButtonClick(SoundManager.ButtonType.Settings);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            selectableAnimator.SetNormal();
        }

        private void HandleLeft(InputAction.CallbackContext context)
        {
            // Acts only on the Performed phase, so one press steps one option.
            if (context.phase != InputActionPhase.Performed)
                return;
            
            SelectPreviousOption();
        }

        private void HandleRight(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Performed)
                return;
            
            SelectNextOption();
        }

        public override void OnMove(AxisEventData eventData)
        {
            if (eventData.moveDir == MoveDirection.Left)
                SelectPreviousOption();
            else if (eventData.moveDir == MoveDirection.Right)
                SelectNextOption();
            else
                base.OnMove(eventData);
        }
    }
}
