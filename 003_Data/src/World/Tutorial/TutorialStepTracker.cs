/*
 * Base for tutorial step trackers placed in a tutorial level. Each tracker owns one step data
 * entry, follows the manager's start and complete events for that entry, and calls Track when its
 * condition is met. Track only takes effect while the step is active and current; completion is
 * then requested from the manager after the end of the frame plus the step's optional delay.
 * Subclasses hook StartStep and OnTrack, and each stage raises its own UnityEvent.
 */
using System.Collections;
using Rennotra.ProcessManagement;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using Data.Tutorial;

namespace World.Tutorial
{
    public class TutorialStepTracker : LevelElement
    {
        [SerializeField] protected TutorialStepData data;
        [SerializeField] private UnityEvent onInitialize;
        [SerializeField] protected UnityEvent onStart, onTrack, onComplete, onCompleted;

        protected TutorialManager _tutorialManager;

        /// <summary>
        /// Active is true from the step's start until it tracks; Tracked records a Track call even
        /// when it came before the start.
        /// </summary>
        protected bool Active { get; set; } = false;
        protected bool Tracked { get; set; } = false;

        /// <summary>
        /// Needs the cached manager, and is -1 when the data is not in the manager's step list.
        /// </summary>
        protected int StepIndex => _tutorialManager.GetStepIndex(data);
        private readonly ProcessHandle _completeStepProcess = new ProcessHandle($"{nameof(TutorialStepTracker)}/Complete Step");
        private ProcessManager _processManager;

        public override void Initialize(Level level, System.Action onInitialized = null)
        {
            _processManager = AssetManager.I.ProcessManager;

            CacheTutorialManager(level);

            //Invoke complete when OnCompleted for steps that are already completed
            if (StepIndex < SaveManager.I.Game.TutorialStepIndex)
                onCompleted?.Invoke();

            _tutorialManager.OnStepStarted.AddListener(HandleStepStarted);
            _tutorialManager.OnStepCompleted.AddListener(HandleStepCompleted);

            onInitialize?.Invoke();

            base.Initialize(level, onInitialized);
        }

        protected void CacheTutorialManager(Level level)
        {
            // Subclasses may cache early to read StepIndex, and a second call keeps the first
            // reference.
            if (_tutorialManager)
                return;

            if (!(level is TutorialLevel tutorialLevel))
            {
                Debug.LogError($"Tutorial Step Tracker is used in level that is not a Tutorial Level. ({name})", gameObject);
                return;
            }

            _tutorialManager = tutorialLevel.TutorialManager;
        }

        protected virtual void OnDestroy()
        {
            if (_processManager != null)
                _processManager.Kill(_completeStepProcess);

            if (GameManager.Restarting || GameManager.QuittingApplication)
                return;

            _tutorialManager.OnStepStarted.RemoveListener(HandleStepStarted);
            _tutorialManager.OnStepCompleted.RemoveListener(HandleStepCompleted);
        }

        void HandleStepStarted(TutorialStepData stepData)
        {
            if (stepData != data)
                return;

            Active = true;

            StartStep(stepData);
            onStart?.Invoke();

            // A Track call received before the step started completes it right away.
            if (Tracked)
                Track();
        }

        protected void HandleStepCompleted(TutorialStepData stepData)
        {
            if (stepData != data)
                return;

            CompleteStep(stepData);
            onComplete?.Invoke();
            onCompleted?.Invoke();
        }

        protected virtual void StartStep(TutorialStepData stepData) { }
        protected void CompleteStep(TutorialStepData stepData) { }

        public virtual void Track()
        {
            // Set before the checks so that an early call is replayed by HandleStepStarted.
            Tracked = true;

            if (!Active)
                return;

            if (!_tutorialManager.IsCurrentStep(data))
                return;

            // Cleared first so that repeated Track calls start the completion process only once.
            Active = false;

            OnTrack();
            onTrack?.Invoke();

            // Complete goes through the manager, which ignores it unless this step is still
            // current.
            _processManager.Run(_completeStepProcess, CompleteSequence());
        }

        protected virtual void OnTrack() { }

        IEnumerator CompleteSequence()
        {
            yield return new WaitForEndOfFrame(); //Wait for another tutorial step tracker to start (allow steps to progress in the same frame)

            // A delay of zero or less completes right after the frame ends.
            if (data.DelayBetweenTrackAndComplete <= 0f)
                Complete();
            else
            {
                yield return new WaitForSeconds(data.DelayBetweenTrackAndComplete);
                Complete();
            }
        }

        private void Complete() => _tutorialManager.CompleteStep(data);
    }
}
