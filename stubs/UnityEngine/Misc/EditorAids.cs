// Stand-in for UnityEngine.Gizmos, ColorUtility, GUIUtility and UnityEngine.Assertions (engine helpers): nothing is drawn; colors format as HTML hex; the clipboard is kept in memory.
using System;

namespace UnityEngine
{
    /// <summary>Scene-view drawing: there is no scene view, so draws do nothing; the color is kept.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class ColorUtility
    {
        /// <summary>"RRGGBB" in upper-case hex, each channel clamped to 0..1 and scaled to 0..255.</summary>
        public static string ToHtmlStringRGB(Color color) => $"{Channel(color.r):X2}{Channel(color.g):X2}{Channel(color.b):X2}";

        static int Channel(float value) => (int)Math.Round(Mathf.Clamp01(value) * 255f, MidpointRounding.AwayFromZero);
    }

    public class GUIUtility
    {
        /// <summary>The system clipboard, kept in memory.</summary>
        public static string systemCopyBuffer { get; set; } = "";
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>The game names this namespace but calls nothing in it.</summary>
    public static class Assert
    {
    }
}
