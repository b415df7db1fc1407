/*
 * Completes a gather step once the saved amount of the step's resource reaches the required
 * amount. It checks immediately when the step starts and again on every resource count change.
 */
using UnityEngine;
using Data.Tutorial;

namespace World.Tutorial
{
    public class TutorialGatherStepTracker : TutorialStepTracker
    {
        protected override void OnDestroy()
        {
            EventManager.Events.ResourceCountChanged.RemoveListener(OnResourceCountChanged);
            base.OnDestroy();
        }

        protected override void StartStep(Data.Tutorial.TutorialStepData stepData)
        {
            // Steps whose requirement is not Gather never track through this class.
            if (data.RequirementType != RequirementType.Gather)
                return;

            //Make sure we don't count previously gathered resources
            if (SaveManager.I.Resources.GetResourceAmount(data.ResourceTypeToGather) >= data.AmountToGather)
                Track();
            else
                EventManager.Events.ResourceCountChanged.AddListener(OnResourceCountChanged);
        }

        protected override void OnTrack() => EventManager.Events.ResourceCountChanged.RemoveListener(OnResourceCountChanged);

        protected void OnResourceCountChanged(ResourceType resourceType)
        {
            if (resourceType != data.ResourceTypeToGather)
                return;

            // This reads the saved total, not a change amount, so with AmountToGather 10 a change
            // from 9 to 10 tracks.
            if (SaveManager.I.Resources.GetResourceAmount(resourceType) < data.AmountToGather)
                return;

            Track();
        }
    }
}
