/*
 * Turns the server's epoch seconds into UTC times and reads typed values out of string-keyed
 * dictionaries, converting between number types when the value fits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MelriLor.PCubed
{
    public static class Helpers
    {
        public static DateTime EpochTimeStamp
        {
            get { return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc); }
        }

        /// <summary>
        /// Counts from midnight UTC at EpochTimeStamp, so 86400 gives one day later, with
        /// DateTimeKind Utc.
        /// </summary>
        public static DateTime EpochTimeToUTCTime(long epochSeconds)
        {
            return EpochTimeStamp.AddSeconds(epochSeconds);
        }

        /// <summary>
        /// True when the key holds a value of type T; a number is converted to T when T is a
        /// number type and the value fits.
        /// </summary>
        public static bool TryGetTypedValue<T>(this IDictionary<string, object> dict, string key, out T value)
        {
            object raw;
            value = default(T);
            if (dict == null || key == null || !dict.TryGetValue(key, out raw) || raw == null)
            {
                return false;
            }
            if (raw is T)
            {
                value = (T)raw;
                return true;
            }
            // For T = int? the target is int, so a stored long 5 converts to int and then unboxes
            // into the nullable.
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            // A stored long 3000000000 read as int overflows; the exception is caught and false is
            // returned with value 0.
            if (raw is IConvertible && IsNumber(raw.GetType()) && (IsNumber(target) || target.IsEnum))
            {
                try
                {
                    value = (T)(target.IsEnum ? Enum.ToObject(target, raw) : Convert.ChangeType(raw, target, CultureInfo.InvariantCulture));
                    return true;
                }
                catch (OverflowException)
                {
                }
            }
            return false;
        }

        public static bool TryGetTypedValue<T>(this IDictionary<string, object> dict, string key, T defaultValue, out T value)
        {
            if (TryGetTypedValue(dict, key, out value))
            {
                return true;
            }
            value = defaultValue;
            return false;
        }

        /// <summary>
        /// Covers the TypeCodes from SByte through Decimal, so bool, char and string never count as
        /// numbers.
        /// </summary>
        static bool IsNumber(Type type)
        {
            var code = Type.GetTypeCode(type);
            return code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }
    }
}
