/*
 * Forwards an update request to OnCall subscribers only when the request Id equals this action's
 * Id. AchievementEntity creates one action per listed request id and subscribes its Update to it.
 */
using System;
using UnityEngine;

namespace Rennotra.Achievements
{
    public class AchievementAction : IIdentifier
    {
        public virtual string Id { get; }

        public virtual event Action<UpdateAchievementValueRequest> OnCall = default;

        public AchievementAction(string id)
        {
            Id = id;
        }

        public virtual void Call(UpdateAchievementValueRequest request)
        {
            if (!string.Equals(Id, request.Id))
                return;

            OnCall?.Invoke(request);
        }
    }
}
