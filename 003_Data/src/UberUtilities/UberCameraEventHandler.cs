using System;

namespace UberUtilities
{
    /// <summary>
    /// Tells every enabled UberCamera that something it depends on changed. Cameras subscribe in
    /// OnEnable and only raise a flag; the work is done in their next Update.
    /// </summary>
    public static class UberCameraEventHandler
    {
        /// <summary>
        /// A volume or profile was added, removed or replaced, so cameras look up their profile again.
        /// </summary>
        public static event Action OnProfilesChanged;

        /// <summary>
        /// Values read by the post process materials changed.
        /// </summary>
        public static event Action OnPropertiesChanged;

        /// <summary>
        /// Settings baked into the recorded command buffers changed, so cameras record them again.
        /// </summary>
        public static event Action OnCommandBuffersChanged;

        public static void RaiseProfilesChanged()
        {
            OnProfilesChanged?.Invoke();
        }

        public static void RaisePropertiesChanged()
        {
            OnPropertiesChanged?.Invoke();
        }

        public static void RaiseCommandBuffersChanged()
        {
            OnCommandBuffersChanged?.Invoke();
        }
    }
}
