using System;
using System.Collections.Generic;
using System.Globalization;
using MelriLor.Core;
using UnityEngine.UI;

/// <summary>
/// Number and time formatting for the screens, and the offline check before a network action.
/// </summary>
public static class ClickerHelpers
{
    static readonly string[] s_suffixes = { "", "K", "M", "B", "T", "Qa", "Qi", "Sx", "Sp", "Oc", "No", "Dc" };

    /// <summary>
    /// When the device is offline, tells the player so and returns true.
    /// </summary>
    public static bool ShowErrorIfOffine()
    {
        if (NetworkState.CurrentState == ReachabilityState.Offline)
        {
            MessagePopup.ShowErrorMessage("Dialog_Offline", "Dialog_Title_Error");
            return true;
        }
        return false;
    }

    /// <summary>
    /// The value with the given decimals and a thousands suffix (K, M, B ...); stripZeros drops
    /// trailing zeros of the decimals.
    /// </summary>
    public static string PrettyPrintDouble(double value, int decimals, bool stripZeros)
    {
        int suffix = 0;
        while (Math.Abs(value) >= 1000 && suffix < s_suffixes.Length - 1)
        {
            value /= 1000;
            suffix++;
        }
        string format = suffix == 0 && !stripZeros && value == Math.Floor(value) ? "0" : "0." + new string(stripZeros ? '#' : '0', decimals);
        return value.ToString(format, CultureInfo.InvariantCulture) + s_suffixes[suffix];
    }

    public static void PrettyPrintDoubleWithLabel(double value, Text label)
    {
        label.text = PrettyPrintDouble(value, 2, false);
    }

    public static void PrettyPrintDoubleWithLabelStrippingZeros(double value, Text label, int decimals = 2)
    {
        label.text = PrettyPrintDoubleWithLabelStrippingZeros(value, decimals);
    }

    public static string PrettyPrintDoubleWithLabelStrippingZeros(double value, int decimals)
    {
        return PrettyPrintDouble(value, decimals, true);
    }

    /// <summary>
    /// A countdown as hours, minutes and seconds: "01:05:09"; never below zero.
    /// </summary>
    public static string DoubleToTime(double seconds)
    {
        var span = TimeSpan.FromSeconds(Math.Max(0, seconds));
        return string.Format("{0:00}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds);
    }

    /// <summary>
    /// A time span in words, its two largest parts: "2 hours 5 minutes", "45 seconds".
    /// </summary>
    public static string DoubleToTimeLongVersion(float seconds)
    {
        var span = TimeSpan.FromSeconds(Math.Max(0, seconds));
        var parts = new List<string>();
        AddPart(parts, (int)span.TotalDays, "day");
        AddPart(parts, span.Hours, "hour");
        AddPart(parts, span.Minutes, "minute");
        AddPart(parts, span.Seconds, "second");
        if (parts.Count == 0)
        {
            return "0 seconds";
        }
        return string.Join(" ", parts.GetRange(0, Math.Min(2, parts.Count)));
    }

    static void AddPart(List<string> parts, int amount, string unit)
    {
        if (amount > 0)
        {
            parts.Add(string.Format("{0} {1}{2}", amount, unit, amount == 1 ? "" : "s"));
        }
    }
}
