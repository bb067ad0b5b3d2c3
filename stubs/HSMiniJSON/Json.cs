// Stand-in for the HSMiniJSON plug-in (MiniJSON parser); parsing handed to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace HSMiniJSON
{
    public static class Json
    {
        // Dictionary<string,object> / List<object> / long / double / string / bool / null; null when the text is not JSON.
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json))
                    return Convert(doc.RootElement);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = Convert(p.Value);
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray()) list.Add(Convert(item));
                    return list;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number:
                    long l;
                    string raw = e.GetRawText();
                    if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out l)) return l;
                    return e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        public static string Serialize(object obj)
        {
            var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream))
                Write(w, obj);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        static void Write(Utf8JsonWriter w, object o)
        {
            if (o == null) w.WriteNullValue();
            else if (o is string s) w.WriteStringValue(s);
            else if (o is bool b) w.WriteBooleanValue(b);
            else if (o is IDictionary d)
            {
                w.WriteStartObject();
                foreach (DictionaryEntry kv in d) { w.WritePropertyName(kv.Key.ToString()); Write(w, kv.Value); }
                w.WriteEndObject();
            }
            else if (o is IEnumerable list)
            {
                w.WriteStartArray();
                foreach (object item in list) Write(w, item);
                w.WriteEndArray();
            }
            else if (o is float || o is double || o is decimal) w.WriteNumberValue(System.Convert.ToDouble(o, CultureInfo.InvariantCulture));
            else if (o is IConvertible && !(o is char) && !(o is Enum)) w.WriteNumberValue(System.Convert.ToInt64(o, CultureInfo.InvariantCulture));
            else w.WriteStringValue(o.ToString());
        }
    }
}
