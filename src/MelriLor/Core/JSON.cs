using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace MelriLor.Core
{
    /// <summary>
    /// The core JSON serialiser. Objects read back as Dictionary&lt;string,object&gt;, arrays as
    /// List&lt;object&gt;, whole numbers as long, other numbers as double; text that is not JSON
    /// reads as null.
    /// </summary>
    public static class JSON
    {
        /// <summary>
        /// Keys and list items are written in their own order, so the same tree always gives the
        /// same text. is_nested is accepted for the callers' sake and changes nothing.
        /// </summary>
        public static string Serialise(object obj, bool do_pretty_print = false, bool is_nested = false)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = do_pretty_print, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    Write(writer, obj);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// The reading is MiniJSON's, which the app ships with the Facebook SDK.
        /// </summary>
        public static object Deserialise(string json)
        {
            return Facebook.MiniJSON.Json.Deserialize(json);
        }

        static void Write(Utf8JsonWriter writer, object obj)
        {
            switch (obj)
            {
                case null: writer.WriteNullValue(); break;
                case string s: writer.WriteStringValue(s); break;
                case bool b: writer.WriteBooleanValue(b); break;
                case char c: writer.WriteStringValue(c.ToString()); break;
                case Enum e: writer.WriteNumberValue(Convert.ToInt64(e)); break;
                case float f: writer.WriteNumberValue(f); break;
                case double d: writer.WriteNumberValue(d); break;
                case decimal m: writer.WriteNumberValue(m); break;
                case ulong u: writer.WriteNumberValue(u); break;
                case IConvertible n when n.GetTypeCode() >= TypeCode.SByte && n.GetTypeCode() <= TypeCode.Int64:
                    writer.WriteNumberValue(n.ToInt64(CultureInfo.InvariantCulture)); break;
                case DateTime t: writer.WriteStringValue(t.ToString("o", CultureInfo.InvariantCulture)); break;
                case IDictionary dict:
                    writer.WriteStartObject();
                    foreach (DictionaryEntry entry in dict)
                    {
                        writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                        Write(writer, entry.Value);
                    }
                    writer.WriteEndObject();
                    break;
                case IEnumerable list:
                    writer.WriteStartArray();
                    foreach (var item in list)
                    {
                        Write(writer, item);
                    }
                    writer.WriteEndArray();
                    break;
                default: writer.WriteStringValue(obj.ToString()); break;
            }
        }
    }

    /// <summary>
    /// The same serialiser under the other spelling its callers use.
    /// </summary>
    public static class Json
    {
        public static string Serialize(object obj, bool prettyPrint = false, bool nested = false)
        {
            return JSON.Serialise(obj, prettyPrint, nested);
        }

        public static object Deserialize(string json)
        {
            return JSON.Deserialise(json);
        }
    }
}
