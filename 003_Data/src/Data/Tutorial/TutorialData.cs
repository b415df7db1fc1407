/*
 * Holds an array of tutorial step assets and a prefix string used for localization.
 */
using UnityEngine;

namespace Data.Tutorial
{
    [CreateAssetMenu(fileName = "TutorialData", menuName = "Data/Tutorial/TutorialData", order = 0)]
    public class TutorialData : ScriptableObject
    {
        [SerializeField] private TutorialStepData[] stepDatas;
        [SerializeField] private string             localizationPrefix;

        public TutorialStepData[] StepDatas => stepDatas;

        public string LocalizationPrefix => localizationPrefix;
    }
}
