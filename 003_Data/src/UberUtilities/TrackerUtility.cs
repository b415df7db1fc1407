using System;
using System.Collections.Generic;

namespace UberUtilities
{
    /// <summary>
    /// Builds and removes property trackers: each one reads a value through a getter and reports
    /// whether it differs from the value seen at the previous check.
    /// </summary>
    public static class TrackerUtility
    {
        /// <summary>
        /// Adds a tracker for the value under the given name. A name that is already tracked is left
        /// as it is, so calling this again does not add a second tracker. The tracker starts from the
        /// current value, so its first check reports no change.
        /// </summary>
        public static void AddTracker<T>(IList<IPropertyTracker> trackers, Func<T> getter, string propertyName)
        {
            if (trackers == null || getter == null)
            {
                return;
            }

            for (int i = 0; i < trackers.Count; i++)
            {
                if (trackers[i].PropertyName == propertyName)
                {
                    return;
                }
            }

            trackers.Add(new PropertyTracker<T>(propertyName, getter));
        }

        /// <summary>
        /// Removes every tracker with the given name; a name that is not tracked is ignored.
        /// </summary>
        public static void RemoveTracker(IList<IPropertyTracker> trackers, string propertyName)
        {
            if (trackers == null)
            {
                return;
            }

            for (int i = trackers.Count - 1; i >= 0; i--)
            {
                if (trackers[i].PropertyName == propertyName)
                {
                    trackers.RemoveAt(i);
                }
            }
        }

        private sealed class PropertyTracker<T> : IPropertyTracker
        {
            private readonly Func<T> getter;
            private T lastValue;

            public string PropertyName { get; }

            public PropertyTracker(string propertyName, Func<T> getter)
            {
                PropertyName = propertyName;
                this.getter = getter;
                lastValue = getter();
            }

            /// <summary>
            /// Compares with the value seen last time and keeps the new one, so a change is reported
            /// once.
            /// </summary>
            public bool HasChanged()
            {
                T current = getter();
                if (EqualityComparer<T>.Default.Equals(current, lastValue))
                {
                    return false;
                }

                lastValue = current;
                return true;
            }
        }
    }
}
