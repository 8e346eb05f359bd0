/*
 * Stores each value in the player prefs under its key with a "kvs:" prefix, as one string made of
 * a one-letter type tag, a colon and the value's text, so GetValue can rebuild the same type after
 * a restart. SetValue and SetDictionary write the tagged string, GetValue reads the tag and parses
 * the rest, and TryGetValue and TryGetKeyValue build on GetValue. Writes stay in the player prefs'
 * memory until Flush saves them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace MelriLor.Core.Storage
{
    /// <summary>
    /// Persistent key/value store over the player prefs. Each value keeps its type (string, int,
    /// long, bool, float, double or a string dictionary) across a restart; Flush saves to disc.
    /// </summary>
    public static class KeyValueStorage
    {
        /// <summary>
        /// Keeps these keys apart from other player prefs; Contains and Remove add it as well, so
        /// callers always pass the bare key.
        /// </summary>
        const string c_prefix = "kvs:";

        public static void SetValue(string key, object value)
        {
            string tag;
            string text;
            switch (value)
            {
                case string s: tag = "s"; text = s; break;
                // Numbers use the invariant culture, and floats and doubles the round-trip "R"
                // format, so a value parses back unchanged on any device; for example
                // SetValue("score", 42) stores "i:42" under "kvs:score".
                case int i: tag = "i"; text = i.ToString(CultureInfo.InvariantCulture); break;
                case long l: tag = "l"; text = l.ToString(CultureInfo.InvariantCulture); break;
                case bool b: tag = "b"; text = b ? "1" : "0"; break;
                case float f: tag = "f"; text = f.ToString("R", CultureInfo.InvariantCulture); break;
                case double d: tag = "d"; text = d.ToString("R", CultureInfo.InvariantCulture); break;
                // Null and every other type, a dictionary included, throw here; dictionaries are
                // written through SetDictionary.
                default: throw new ArgumentException("KeyValueStorage cannot store a " + (value == null ? "null" : value.GetType().Name));
            }
            PlayerPrefs.SetString(c_prefix + key, tag + ":" + text);
        }

        public static object GetValue(string key, object defaultValue)
        {
            if (!PlayerPrefs.HasKey(c_prefix + key))
            {
                return defaultValue;
            }
            string stored = PlayerPrefs.GetString(c_prefix + key);
            // Skips the tag and its colon, so for "b:1" the text is "1" and the result is true.
            string text = stored.Substring(2);
            switch (stored[0])
            {
                case 's': return text;
                case 'i': return int.Parse(text, CultureInfo.InvariantCulture);
                case 'l': return long.Parse(text, CultureInfo.InvariantCulture);
                case 'b': return text == "1";
                case 'f': return float.Parse(text, CultureInfo.InvariantCulture);
                case 'd': return double.Parse(text, CultureInfo.InvariantCulture);
                // If the parsed JSON is not a string-keyed dictionary, the cast gives null and
                // DictionaryValue holds an empty one instead.
                case 'j': return new DictionaryValue(JSON.Deserialise(text) as Dictionary<string, object>);
                default: return defaultValue;
            }
        }

        public static bool TryGetValue<T>(string key, out T value)
        {
            object stored = GetValue(key, null);
            // No conversion is made, so a value stored as an int and read with T = long returns
            // false with value 0.
            if (stored is T)
            {
                value = (T)stored;
                return true;
            }
            value = default(T);
            return false;
        }

        public static bool Contains(string key)
        {
            return PlayerPrefs.HasKey(c_prefix + key);
        }

        public static void Remove(string key)
        {
            PlayerPrefs.DeleteKey(c_prefix + key);
        }

        public static void Flush()
        {
            PlayerPrefs.Save();
        }

        public static void SetDictionary(string key, Dictionary<string, string> entries)
        {
            PlayerPrefs.SetString(c_prefix + key, "j:" + JSON.Serialise(entries));
        }

        public static bool TryGetKeyValue(string key, out DictionaryValue value)
        {
            return TryGetValue(key, out value);
        }
    }

    /// <summary>
    /// A stored dictionary, read back entry by entry.
    /// </summary>
    public class DictionaryValue : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> m_entries;

        public DictionaryValue(Dictionary<string, object> entries)
        {
            m_entries = entries ?? new Dictionary<string, object>();
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return m_entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
