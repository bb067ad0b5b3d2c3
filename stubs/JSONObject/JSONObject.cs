// Stand-in for the JSONObject plug-in (Unity JSON object parser); parsing handed to System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

public class JSONObject
{
    public delegate void FieldNotFound(string name);

    enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    Type type = Type.NULL;
    public List<string> keys;
    public List<JSONObject> list;
    public string str;
    float n;
    long i;
    bool b;
    string mRaw = "null";

    public JSONObject(string json) : this(json, -2, false, false) { }

    public JSONObject(string json, int maxDepth, bool storeExcessLevels, bool strict)
    {
        if (string.IsNullOrEmpty(json)) return;
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
                Load(doc.RootElement);
        }
        catch (JsonException)
        {
            type = Type.NULL;
        }
    }

    JSONObject(JsonElement e)
    {
        Load(e);
    }

    void Load(JsonElement e)
    {
        mRaw = e.GetRawText();
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                type = Type.OBJECT;
                keys = new List<string>();
                list = new List<JSONObject>();
                foreach (JsonProperty p in e.EnumerateObject())
                {
                    keys.Add(p.Name);
                    list.Add(new JSONObject(p.Value));
                }
                break;
            case JsonValueKind.Array:
                type = Type.ARRAY;
                list = new List<JSONObject>();
                foreach (JsonElement item in e.EnumerateArray()) list.Add(new JSONObject(item));
                break;
            case JsonValueKind.String:
                type = Type.STRING;
                str = e.GetString();
                break;
            case JsonValueKind.Number:
                type = Type.NUMBER;
                n = (float)e.GetDouble();
                i = e.TryGetInt64(out long l) ? l : (long)e.GetDouble();
                break;
            case JsonValueKind.True:
            case JsonValueKind.False:
                type = Type.BOOL;
                b = e.ValueKind == JsonValueKind.True;
                break;
        }
    }

    public bool IsNull { get { return type == Type.NULL; } }

    public static implicit operator bool(JSONObject o)
    {
        return o != null;
    }

    public JSONObject this[string name] { get { return GetField(name); } }

    public JSONObject this[int index] { get { return list != null && index >= 0 && index < list.Count ? list[index] : null; } }

    public JSONObject GetField(string name)
    {
        if (type != Type.OBJECT) return null;
        int index = keys.IndexOf(name);
        return index >= 0 ? list[index] : null;
    }

    public bool GetField(out float field, string name, float fallback)
    {
        JSONObject o = GetField(name);
        field = o != null && o.type == Type.NUMBER ? o.n : fallback;
        return o != null && o.type == Type.NUMBER;
    }

    public bool GetField(out int field, string name, int fallback)
    {
        JSONObject o = GetField(name);
        field = o != null && o.type == Type.NUMBER ? (int)o.i : fallback;
        return o != null && o.type == Type.NUMBER;
    }

    public bool GetField(ref int field, string name, FieldNotFound fail = null)
    {
        JSONObject o = GetField(name);
        if (o != null && o.type == Type.NUMBER)
        {
            field = (int)o.i;
            return true;
        }
        if (fail != null) fail(name);
        return false;
    }

    // The object's string, number and bool fields as text (other fields are left out).
    public Dictionary<string, string> ToDictionary()
    {
        if (type != Type.OBJECT) return null;
        var result = new Dictionary<string, string>();
        for (int k = 0; k < keys.Count; k++)
        {
            JSONObject v = list[k];
            if (v.type == Type.STRING) result[keys[k]] = v.str;
            else if (v.type == Type.NUMBER) result[keys[k]] = v.n.ToString(CultureInfo.InvariantCulture);
            else if (v.type == Type.BOOL) result[keys[k]] = v.b ? "true" : "false";
        }
        return result;
    }

    public override string ToString()
    {
        return mRaw;
    }
}
