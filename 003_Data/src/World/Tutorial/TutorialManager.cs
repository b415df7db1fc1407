/*
 * Drives tutorial progress kept in the save. After the start game sequence finishes it starts the
 * saved step. When a tracker reports the current step done, it moves the saved index to the next
 * required step, saves, and announces that step. Trackers listen to OnStepStarted and
 * OnStepCompleted and compare the step data with their own.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Data.Tutorial;

namespace World.Tutorial
{
    public class TutorialManager : LevelElement
    {
        [SerializeField] private TutorialData data;

        public string LocalizationPrefix => data.LocalizationPrefix;

        public UnityEvent<TutorialStepData> OnStepStarted { get; set; } = new UnityEvent<TutorialStepData>();
        public UnityEvent<TutorialStepData> OnStepCompleted { get; set; } = new UnityEvent<TutorialStepData>();

        public override void Initialize(Level level, System.Action onInitialized = null)
        {
            //Don't initialize if tutorial is finished
            if (SaveManager.I.Game.TutorialStepIndex >= data.StepDatas.Length)
            {
                // A finished tutorial still completes base initialization but never opens the
                // panel or starts a step.
                base.Initialize(level, onInitialized);
                return;
            }

            GameUI.I.TutorialPanel.Initialize(this);

            EventManager.Events.StartGameSequenceFinished.AddListener(StartTutorial);

            base.Initialize(level, onInitialized);
        }

        private void OnDestroy() => EventManager.Events.StartGameSequenceFinished.RemoveListener(StartTutorial);

        private void StartTutorial()
        {
            // Removing itself first makes the tutorial start run only once.
            EventManager.Events.StartGameSequenceFinished.RemoveListener(StartTutorial);

            //Open Select Action Type Screen before begin step for first time users
            if (!SaveManager.I.Game.ActionTypeSelected)
                GameUI.I.OpenScreen(GameScreenType.SelectActionType);

            OnStepStarted?.Invoke(data.StepDatas[SaveManager.I.Game.TutorialStepIndex]);
        }

        /// <summary>
        /// Array.IndexOf returns -1 for step data that is not in the list, so such data is never
        /// current.
        /// </summary>
        public bool IsCurrentStep(TutorialStepData stepData)
            => GetStepIndex(stepData) == SaveManager.I.Game.TutorialStepIndex;

        public void CompleteStep(TutorialStepData stepData)
        {
            if (!IsCurrentStep(stepData))
                return;

            CompleteCurrentStep();
        }

        private void CompleteCurrentStep()
        {
            // Completion is announced before the index moves, so listeners still see this step as
            // current.
            OnStepCompleted?.Invoke(data.StepDatas[SaveManager.I.Game.TutorialStepIndex]);

            //Find next required step
            var nextStepIndex = SaveManager.I.Game.TutorialStepIndex + 1;

            // Steps not marked required are skipped. With steps A, B (optional) and C at index 0,
            // completing A sets the index to 2 and B never starts. Past the last step the index
            // equals the length, which counts as finished.
            for (; nextStepIndex < data.StepDatas.Length; nextStepIndex++)
            {
                if (data.StepDatas[nextStepIndex].Required)
                    break;
            }

            //Set tutorial step index
            SaveManager.I.Game.TutorialStepIndex = nextStepIndex;
            SaveManager.I.Game.Save();

            //Just return if tutorial is finished
            if (SaveManager.I.Game.TutorialStepIndex >= data.StepDatas.Length)
                return;

            OnStepStarted?.Invoke(data.StepDatas[SaveManager.I.Game.TutorialStepIndex]);
        }

        public int GetStepIndex(TutorialStepData stepData) => Array.IndexOf(data.StepDatas, stepData);
    }
}
