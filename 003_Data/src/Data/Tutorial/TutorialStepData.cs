/*
 * Defines one tutorial step: its requirement type, the delay between tracking and completion, how
 * its description is shown, a gather target and an optional text color. The text properties and
 * Required read SaveManager settings each time, so their results follow the current setting of
 * whether manual actions are enabled.
 */
using UnityEngine;

namespace Data.Tutorial
{
    [CreateAssetMenu(fileName = "TutorialStepData", menuName = "Data/Tutorial/TutorialStepData", order = 0)]
    public class TutorialStepData : ScriptableObject
    {
        [SerializeField] private RequirementType                requirementType;
        [SerializeField] private float                           delayBetweenTrackAndComplete;
        [SerializeField] private DescriptionType                 descriptionType;
        [Tooltip("Key used to get localized description of a step from I2Languages.asset")]
        [SerializeField] private string                          localizationKey;
        [Tooltip("Description of a step. Intented to be used during step development and should be replaced with localization key eventually.")]
        [SerializeField] private string                          directDescription;
        [SerializeField] private bool                            useAlternativeKeyForManualAction;
        [SerializeField] private string                          localizationKeyForManualAction;
        [SerializeField] private string                          directDescriptionForManualAction;
        [SerializeField] private ResourceType                    resourceTypeToGather;
        [SerializeField] private int                             amountToGather = 10;
        /// <summary>
        /// Defaults to white, with the Optional's second argument set to false.
        /// </summary>
        [SerializeField] private Optional<Color>                 textColor      = new(Color.white, false);

        public RequirementType RequirementType => requirementType;

        public float DelayBetweenTrackAndComplete => delayBetweenTrackAndComplete;

        public DescriptionType DescriptionType => descriptionType;

        /// <summary>
        /// The alternative key is used only when all three hold: the step is ManualAction, manual
        /// actions are enabled in settings, and useAlternativeKeyForManualAction is set.
        /// </summary>
        public string LocalizationKey => RequirementType == RequirementType.ManualAction && SaveManager.I.Settings.ManualActionsEnabled && useAlternativeKeyForManualAction
            ? localizationKeyForManualAction
            : localizationKey;

        /// <summary>
        /// Follows the same three-way condition as LocalizationKey, choosing between the two direct
        /// texts.
        /// </summary>
        public string DirectDescription => RequirementType == RequirementType.ManualAction && SaveManager.I.Settings.ManualActionsEnabled && useAlternativeKeyForManualAction
            ? directDescriptionForManualAction
            : directDescription;

        public ResourceType ResourceTypeToGather => resourceTypeToGather;

        public int AmountToGather => amountToGather;

        /// <summary>
        /// True for every step that is not ManualAction. A ManualAction step is required when its
        /// alternative-key flag is set or manual actions are enabled, and it is not required only
        /// when both are off.
        /// </summary>
        public bool Required => RequirementType == RequirementType.ManualAction == false || RequirementType == RequirementType.ManualAction && useAlternativeKeyForManualAction ||
                                RequirementType == RequirementType.ManualAction && SaveManager.I.Settings.ManualActionsEnabled;

        private bool ShouldShowLocalizationKeyForManualAction() => requirementType == RequirementType.ManualAction && useAlternativeKeyForManualAction && DescriptionType == DescriptionType.Localized;

        private bool ShouldShowDirectDescriptionForManualAction() => requirementType == RequirementType.ManualAction && useAlternativeKeyForManualAction && DescriptionType == DescriptionType.Direct;

        public Optional <Color> TextColor => textColor;
    }
}
