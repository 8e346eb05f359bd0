using System;
using System.Globalization;

/// <summary>
/// Reads numbers from parsed JSON values, which may be long, double or text.
/// </summary>
public static class JSONTools
{
    public static int ReadInt(object value)
    {
        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    public static double ReadDouble(object value)
    {
        return Convert.ToDouble(value, CultureInfo.InvariantCulture);
    }
}
