using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Number and position helpers shared by the UI and gameplay code.
/// </summary>
public static class MathExt
{
    private static string[] _numberSuffixes = DefaultNumberSuffixes;

    /// <summary>
    /// "", "K", "M", "B", "T": one suffix per power of 1000. A new array on every read.
    /// </summary>
    public static string[] DefaultNumberSuffixes => new[] { "", "K", "M", "B", "T" };

    /// <summary>
    /// Replaces the suffixes used by <see cref="GetNumberWithSuffix"/>. Entry i is the suffix for
    /// 1000^i, so entry 0 is the suffix of numbers below 1000 (normally empty). A null or empty
    /// list restores the defaults.
    /// </summary>
    public static void SetNumberSuffixes(string[] suffixes)
    {
        _numberSuffixes = suffixes == null || suffixes.Length == 0
            ? DefaultNumberSuffixes
            : (string[])suffixes.Clone();
    }

    /// <summary>
    /// Same as <see cref="GetNumberWithSuffix"/>: e.g. 950 gives "950", 1234 gives "1.2K" and
    /// 1001 with RoundingType.Up gives "1.1K".
    /// </summary>
    public static string FormatNumber(this int value, RoundingType rounding = RoundingType.Default)
    {
        return GetNumberWithSuffix(value, rounding);
    }

    /// <summary>
    /// Same as <see cref="GetNumberWithSuffix"/>: e.g. 12.4f gives "12", and with RoundingType.Up
    /// "13".
    /// </summary>
    public static string FormatNumber(this float value, RoundingType rounding = RoundingType.Default)
    {
        return GetNumberWithSuffix(value, rounding);
    }

    /// <summary>
    /// Short display form of a number. Below 1000 it is a whole number ("950"). From 1000 on it is
    /// divided down by 1000 per step and gets that step's suffix, with one decimal below 100 and
    /// none from 100: 1234 gives "1.2K", 12345 "12.3K", 123456 "123K", 2500000 "2.5M"; a trailing
    /// ".0" is dropped, so 1000 gives "1K". The rounding applies to the last digit shown: Default
    /// rounds to the nearest (halves away from zero), Up never shows less than the value (used for
    /// costs and requirements: 1001 gives "1.1K") and Down never shows more (used for rewards and
    /// amounts owned: 1099 gives "1K"). A number that rounds up to the next step moves on to it,
    /// so 999999 with Up gives "1M". Negative numbers are formatted by size and get a leading "-".
    /// </summary>
    public static string GetNumberWithSuffix(double value, RoundingType rounding = RoundingType.Default)
    {
        if (double.IsNaN(value) || double.IsInfinity(value))
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        string[] suffixes = _numberSuffixes;
        double scaled = Math.Abs(value);
        int step = 0;

        while (scaled >= 1000d && step < suffixes.Length - 1)
        {
            scaled /= 1000d;
            step++;
        }

        int decimals = DecimalsFor(scaled, step);
        double shown = Round(scaled, decimals, rounding);

        // Rounding may reach the next step, e.g. 999.96K shown with no decimals is 1000K.
        if (shown >= 1000d && step < suffixes.Length - 1)
        {
            scaled /= 1000d;
            step++;
            decimals = DecimalsFor(scaled, step);
            shown = Round(scaled, decimals, rounding);
        }

        string text = shown.ToString(decimals == 0 ? "0" : "0.#", CultureInfo.InvariantCulture);
        string sign = value < 0d && shown != 0d ? "-" : "";

        return sign + text + suffixes[step];
    }

    /// <summary>
    /// Minutes and seconds as "MM:SS", the same layout as TextModifications.FloatToTime: 125.7 gives
    /// "02:05" and 3700 gives "61:40". Time left below zero shows "00:00".
    /// </summary>
    public static string FloatToTime(this float seconds)
    {
        return TextModifications.FloatToTime(Mathf.Max(0f, seconds));
    }

    /// <summary>
    /// The mean of the positions of the given transforms; null entries are left out. With none
    /// left it is Vector3.zero.
    /// </summary>
    public static Vector3 AveragePosition(params Transform[] transforms)
    {
        Vector3 sum = Vector3.zero;
        int count = 0;

        if (transforms != null)
        {
            foreach (Transform transform in transforms)
            {
                if (!transform)
                {
                    continue;
                }

                sum += transform.position;
                count++;
            }
        }

        return count == 0 ? Vector3.zero : sum / count;
    }

    /// <summary>
    /// A point on the quadratic Bézier curve from start to end that bends toward control: t 0 is
    /// start, t 1 is end, and t 0.5 lies halfway between the chord's midpoint and control. t is
    /// clamped to 0..1.
    /// </summary>
    public static Vector3 LerpBezier(Vector3 start, Vector3 end, Vector3 control, float t)
    {
        t = Mathf.Clamp01(t);
        float u = 1f - t;

        return u * u * start + 2f * u * t * control + t * t * end;
    }

    private static int DecimalsFor(double scaled, int step)
    {
        return step == 0 || scaled >= 100d ? 0 : 1;
    }

    private static double Round(double value, int decimals, RoundingType rounding)
    {
        double factor = Math.Pow(10d, decimals);
        // Rounded to 6 places first, so float noise such as 12.0000001 does not round up to 13.
        double shifted = Math.Round(value * factor, 6);

        double rounded = rounding switch
        {
            RoundingType.Up => Math.Ceiling(shifted),
            RoundingType.Down => Math.Floor(shifted),
            _ => Math.Round(shifted, MidpointRounding.AwayFromZero),
        };

        return rounded / factor;
    }
}
