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
        // The stand-in display's modes, smallest first; it starts full screen in the largest.
        static readonly Resolution[] modes =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        static Resolution current = modes[modes.Length - 1];

        /// <summary>The size the game was last given.</summary>
        public static int width => current.width;
        public static int height => current.height;
        public static bool fullScreen { get; set; } = true;
        /// <summary>Full screen, the mode in use; in a window, the desktop's (the display's largest mode).</summary>
        public static Resolution currentResolution => fullScreen ? current : modes[modes.Length - 1];
        /// <summary>The display's modes, smallest first.</summary>
        public static Resolution[] resolutions => (Resolution[])modes.Clone();

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            current = new Resolution { width = width, height = height, refreshRate = current.refreshRate };
            fullScreen = fullscreen;
        }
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
