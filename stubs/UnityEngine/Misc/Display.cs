// Stand-in for UnityEngine.Screen, Resolution, Cursor and SystemInfo (engine platform): the host's headless display and this machine's memory.
using System;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        // The stand-in display has one mode.
        static readonly Resolution mode = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static int width => mode.width;
        public static int height => mode.height;
        public static Resolution currentResolution => mode;
        /// <summary>The display's modes, smallest first (one here).</summary>
        public static Resolution[] resolutions => new[] { mode };
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    /// <summary>Headless: there is no graphics device (as the engine reports it without graphics); the system memory is this machine's.</summary>
    public static class SystemInfo
    {
        public static string graphicsDeviceName => "Null Device";
        public static int graphicsMemorySize => 0;
        /// <summary>In megabytes.</summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
    }
}
