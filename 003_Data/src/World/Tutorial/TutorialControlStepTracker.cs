/*
 * Base tracker for input-driven steps. Subclasses supply AddListeners and RemoveListeners; this
 * class adds them when the step starts, removes them while the game is paused, restores them on
 * unpause, and drops everything on track or destroy.
 */
using UnityEngine.InputSystem;

namespace World.Tutorial
{
    public class TutorialControlStepTracker : TutorialStepTracker
    {
        /// <summary>
        /// Keeps AddListeners and RemoveListeners paired, so a second add or remove in a row is
        /// ignored, for example an unpause arriving while listeners are already added.
        /// </summary>
        protected bool _inputListenersAdded;

        protected override void OnDestroy()
        {
            RemoveAllListeners();
            base.OnDestroy();
        }

        protected override void StartStep(Data.Tutorial.TutorialStepData stepData)
        {
            AddInputListeners();
            EventManager.Events.OnGamePaused.AddListener(RemoveInputListeners);
            EventManager.Events.OnGameUnPaused.AddListener(AddInputListeners);
        }

        protected override void OnTrack() => RemoveAllListeners();

        protected void RemoveAllListeners()
        {
            EventManager.Events.OnGamePaused.RemoveListener(RemoveInputListeners);
            EventManager.Events.OnGameUnPaused.RemoveListener(AddInputListeners);
            RemoveInputListeners();
        }

        protected virtual void AddInputListeners()
        {
            if (_inputListenersAdded)
                return;

            _inputListenersAdded = true;
            AddListeners();
        }

        protected virtual void RemoveInputListeners()
        {
            if (!_inputListenersAdded)
                return;

            _inputListenersAdded = false;
            RemoveListeners();
        }

        protected virtual void AddListeners() { }
        protected virtual void RemoveListeners() { }
    }
}
