/*
 * Holds the live progress of one achievement: a value clamped between zero and the record's
 * MaxValue, plus its completion state. Initialize creates one AchievementAction per request id in
 * the record and wires each to Update, and Remove unwires them. Update raises OnUpdated after
 * every accepted change, and raises OnMaxValueReached whenever the value sits at the cap, which
 * the system answers by calling Complete.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rennotra.Achievements
{
    public class AchievementEntity : IIdentifier
    {
        public virtual string Id => Record.Id;
        public virtual AchievementRecord Record { get; protected set; }

        public virtual float Value { get; protected set; }
        public virtual float MaxValue => Record.MaxValue;

        public virtual bool Completed { get; protected set; }
        public virtual DateTime CompletedAt { get; protected set; } = DateTime.MinValue;

        public virtual List<AchievementAction> Actions { get; } = new List<AchievementAction>();

        public virtual event Action<AchievementEntity> OnUpdated = default;
        public virtual event Action<AchievementEntity> OnMaxValueReached = default;
        public virtual event Action<AchievementEntity> OnCompleted = default;

        public AchievementEntity(float value = 0, bool completed = false, DateTime completedAt = default)
        {
            Value = value;
            Completed = completed;
            CompletedAt = completedAt;
        }

        public virtual void Initialize(AchievementRecord record)
        {
            Record = record;

            foreach (var id in Record.UpdateValueRequestIds)
            {
                Actions.Add(new AchievementAction(id));
            }

            foreach (var action in Actions)
            {
                action.OnCall += Update;
            }
        }

        public virtual void Remove()
        {
            foreach (var action in Actions)
            {
                action.OnCall -= Update;
            }
        }

        /// <summary>
        /// Example with MaxValue 5: at Value 3, a request of +4 gives newValue 7, which is stored
        /// as 5, and then both events fire. At Value 5, a further +1 returns early, while -2 stores
        /// 3 and clears completion.
        /// </summary>
        public virtual void Update(UpdateAchievementValueRequest request)
        {
            var value = request.Value;

            // A zero delta changes nothing and raises no events.
            if (value == 0)
                return;

            // Negative deltas cannot take the value below zero.
            var newValue = Mathf.Max(0, Value + value);

            if (Value < newValue && Value >= MaxValue)
                return;

            Value = Mathf.Min(newValue, MaxValue);

            if(Value < MaxValue)
            {
                CompletedAt = default;
                Completed = false;
            }

            OnUpdated?.Invoke(this);

            if (Value >= MaxValue)
            {
                OnMaxValueReached?.Invoke(this);
            }
        }

        public virtual void Complete(DateTime dateTime)
        {
            CompletedAt = dateTime;
            Completed = true;

            OnCompleted?.Invoke(this);
        }
    }
}
