/*
 * Panel that shows tutorial hints as the TutorialManager starts and completes steps. Initialize
 * starts everything: it activates the object, hides the hint content instantly, remembers the
 * label's default color and subscribes to step and split-screen events. When a step with a
 * requirement starts, the panel waits for any running content fade to finish, fills in the hint
 * text and fades the content in. When a step completes, the content fades out. Show and Hide
 * separately fade the whole panel and set whether it blocks raycasts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Data.Tutorial;
using DG.Tweening;
using Rennotra.ProcessManagement;
using I2.Loc;
using TMPro;
using UnityEngine;
using World.Tutorial;
using UnityEngine.UI;

namespace UI.Elements
{
    public class TutorialPanel : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup panelCanvasGroup;
        [SerializeField]
        private CanvasGroup contentCanvasGroup;
        [SerializeField]
        private RectTransform rect;
        [SerializeField]
        private Localize hintLabel;
        [SerializeField]
        private TextMeshProUGUI hintLabelTextMeshPro;
        [Space]
        [SerializeField]
        private float contentFadeDuration = 0.5f;
        [SerializeField]
        private Ease contentFadeToActiveEase = Ease.OutSine;
        [SerializeField]
        private Ease contentFadeToInactiveEase = Ease.InSine;
        [Space]
        [SerializeField]
        private float panelFadeDuration = 0.1f;
        [SerializeField]
        private LocalizationParamsManager localizationParamsManager;
        /// <summary>
        /// Label color from before any step overrides it; it is restored for steps whose color
        /// override is not enabled.
        /// </summary>
        [Space]
        private Color _textColorDefault;
        private TutorialManager _tutorialManager;
        private const string ResourceAmountParameter = "ResourceAmount";
        private bool _initialized;
        private bool _active;
        /// <summary>
        /// Process handles name the coroutines run through the process manager, so a pending step
        /// setup or panel fade can be killed by its handle.
        /// </summary>
        private readonly ProcessHandle _startStepProcess = new("TutorialPanel/Start Step");
        private readonly ProcessHandle _panelVisibilityProcess = new("TutorialPanel/Visibility");
        private ProcessManager _processManager;
        /// <summary>
        /// The current content fade. Its OnKill and OnComplete callbacks set it back to null, and
        /// StartStep waits for that.
        /// </summary>
        private Tween _toggleContentTween;
        
        public void Initialize(TutorialManager tutorialManager)
        {
            _processManager = AssetManager.I.ProcessManager;
            _tutorialManager = tutorialManager;
            
            //Ensures the object is enabled, so HandleStepStarted() wont fail when enabling a non-active game object
            gameObject.SetActive(true);
            ToggleContent(toggle: false, animate: false);
            _textColorDefault = hintLabelTextMeshPro.color;

            _tutorialManager.OnStepStarted.AddListener(HandleStepStarted);
            _tutorialManager.OnStepCompleted.AddListener(HandleStepCompleted);
            
            InputManagement.InputManager.I.OnSplitScreenUpdated += OnSplitScreenUpdated;
            EventManager.Events.OnSplitScreenPresetChange.AddListener(OnSplitScreenPresetChange);
            _initialized = true;
        }

        private void OnDestroy()
        {
            // Unsubscribing from the tutorial and input managers is skipped while the game
            // restarts or quits. The split-screen preset listener, the processes and the content
            // tween are cleaned up in every case.
            if (!GameManager.Restarting && !GameManager.QuittingApplication)
            {
                _tutorialManager.OnStepStarted.RemoveListener(HandleStepStarted);
                _tutorialManager.OnStepCompleted.RemoveListener(HandleStepCompleted);
            
                InputManagement.InputManager.I.OnSplitScreenUpdated -= OnSplitScreenUpdated;
            }
            
            EventManager.Events.OnSplitScreenPresetChange.RemoveListener(OnSplitScreenPresetChange);
            
            _processManager.Kill(_startStepProcess);
            _processManager.Kill(_panelVisibilityProcess);
            _toggleContentTween?.Kill();
        }

        private void HandleStepStarted(TutorialStepData stepData)
        {
            // Steps without a requirement leave the panel untouched.
            if(stepData.RequirementType == RequirementType.None)
                return;

            // Killing first drops a step setup that is still waiting, so only the latest step's
            // text is shown.
            _processManager.Kill(_startStepProcess);
            _processManager.Run(_startStepProcess, StartStep(stepData));
        }

        private IEnumerator StartStep(TutorialStepData stepData)
        {
            //We wait until the content tween is null in case we are still fading back in from the completion of a previous step
            yield return new WaitUntil(() => _toggleContentTween == null);

            SetupText(stepData);
            ToggleContent(toggle: true);
        }

        private void HandleStepCompleted(TutorialStepData stepData)
        {
            // The pending setup and the current fade are killed so a fade-in cannot finish after
            // completion. The fade-out started next becomes the tween that the next StartStep
            // waits for.
            _processManager.Kill(_startStepProcess);
            _toggleContentTween?.Kill();
            ToggleContent(toggle: false);
        }

        private void SetupText(TutorialStepData stepData)
        {
            hintLabelTextMeshPro.color = stepData.TextColor.Enabled ? stepData.TextColor.Value : _textColorDefault;
            
            
            // Direct descriptions are written as given, with no parameter handling. Other steps
            // use the localization term made from the manager's prefix and the step key.
            if (stepData.DescriptionType == DescriptionType.Direct)
                hintLabelTextMeshPro.text = stepData.DirectDescription;
            else
            {
               hintLabel.SetTerm(_tutorialManager.LocalizationPrefix + stepData.LocalizationKey);
               var inputParameters = GetParameters(hintLabel.GetMainTargetsText());
            
               foreach (var parameter in inputParameters)
               {
                   // The ResourceAmount parameter becomes the gather count only for Gather steps.
                   // Every other parameter, including ResourceAmount in other step types, is
                   // treated as an input action name and replaced by its sprite string for all
                   // players.
                   if (parameter.Equals(ResourceAmountParameter) && stepData.RequirementType == RequirementType.Gather)
                       localizationParamsManager.SetParameterValue(parameter, stepData.AmountToGather.ToString(), true);
                   else
                       localizationParamsManager.SetParameterValue(parameter, $"{InputSpriteHandler.GetSpriteStringForAllPlayers(parameter, new InputSpriteConfig("#ffbf00", "225", "-0.22"))}<line-height=120%> ", true);
               }
            }
        }

        private List<string> GetParameters(string text)
        {
            // Collects each non-empty name between "{[" and "]}", in order, keeping duplicates.
            // For "A {[Jump]} B" the opener is at 2 and the closer at 8, so Substring(4, 4) gives
            // "Jump" and the scan resumes at 10. Empty pairs "{[]}" are skipped, and an opener
            // with no closer ends the scan.
            var parameters = new List<string>();
            int startIndex = 0;

            while (startIndex >= 0 && startIndex < text.Length)
            {
                var startInputSpriteParameterIndex = text.IndexOf("{[", startIndex, StringComparison.Ordinal);
                if (startInputSpriteParameterIndex < 0)
                    break;

                var endInputSpriteParameterIndex = text.IndexOf("]}", startInputSpriteParameterIndex, StringComparison.Ordinal);
                if (endInputSpriteParameterIndex < 0)
                    break;

                var parameter = text.Substring(startInputSpriteParameterIndex + 2, endInputSpriteParameterIndex - startInputSpriteParameterIndex - 2);
                
                if(string.IsNullOrEmpty(parameter))
                    startIndex = endInputSpriteParameterIndex + 2;
                else
                {
                    parameters.Add(parameter);
                    startIndex = endInputSpriteParameterIndex + 2;
                }
            }
            
            return parameters;
        }

        public void ToggleContent(bool toggle, bool animate = true)
        {
            // Without animation, any running fade is killed, which clears _toggleContentTween
            // through its OnKill callback, and the alpha is set at once.
            if (!animate)
            {
                _toggleContentTween?.Kill();
                contentCanvasGroup.alpha = toggle ? 1 : 0;
                return;
            }
            
            _toggleContentTween = toggle ? contentCanvasGroup.DOFade(1, contentFadeDuration).SetEase(contentFadeToActiveEase)
                .OnKill(() => _toggleContentTween = null).OnComplete(() => _toggleContentTween = null) 
                : contentCanvasGroup.DOFade(0, contentFadeDuration).SetEase(contentFadeToInactiveEase).OnKill(() => _toggleContentTween = null).OnComplete(() => _toggleContentTween = null);
        }

        private void OnSplitScreenPresetChange(int preset) 
        {
            UpdatePosition();
        }

        private void OnSplitScreenUpdated()
        {
            UpdatePosition();
        }

        private void UpdatePosition()
        {
           
        }

        public void Show(bool animate = true)
        {
            // Show and Hide do nothing before Initialize or when the panel is already in the
            // requested state.
            if (!_initialized || _active)
                return;

            _active = true;

            if (animate)
            {
                var transition = new TransitionCanvasGroupAlpha(panelCanvasGroup, panelFadeDuration, panelCanvasGroup.alpha, 1.0f, Curves.smooth);
                // Raycasts are blocked only once the fade-in completes, so the panel cannot catch
                // input while it is still appearing.
                _processManager.Run(_panelVisibilityProcess, transition.GetTransition(), onComplete: () => panelCanvasGroup.blocksRaycasts = true);
            }
            else
            {
                // Kills any running fade so it cannot overwrite the alpha set here.
                _processManager.Kill(_panelVisibilityProcess);
                panelCanvasGroup.alpha = 1.0f;
                panelCanvasGroup.blocksRaycasts = true;
            }
        }

        public void Hide(bool animate = true)
        {
            if (!_initialized || !_active)
                return;

            _active = false;
            // Raycasts stop at once, before the fade-out starts.
            panelCanvasGroup.blocksRaycasts = false;

            if (animate)
            {
                var transition = new TransitionCanvasGroupAlpha(panelCanvasGroup, panelFadeDuration, panelCanvasGroup.alpha, 0.0f, Curves.smooth);
                _processManager.Run(_panelVisibilityProcess, transition.GetTransition());
            }
            else
            {
                _processManager.Kill(_panelVisibilityProcess);
                panelCanvasGroup.alpha = 0.0f;
            }
        }
    }
}
