/*
 * Formats seconds as minutes and seconds. For example, 125.7 gives "02:05". Minutes do not wrap,
 * so 3700 gives "61:40".
 */
using System.Globalization;
using UnityEngine;

public class TextModifications
{
    public static string FloatToTime(float timer)
    {
        var minutes = Mathf.FloorToInt(timer / 60);
        var seconds = Mathf.FloorToInt(timer - minutes * 60);
        var formattedTime = string.Format("{0:00}:{1:00}", minutes, seconds, CultureInfo.InvariantCulture);

        return formattedTime;
    }
}
