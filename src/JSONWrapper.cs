/*
 * Wraps a System.Text.Json JsonObject. Put turns any value into a node through ToNode. The typed
 * getters go through Has and GetValue, then try the node as a number, text or flag in turn before
 * falling back to the default. GetJson and GetJsonList wrap nested objects in new wrappers over
 * the same nodes, so a change made through one shows in the parent. ConvertToJSON writes the whole
 * object back as text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>
/// A JSON object read and written by key. Values missing or of the wrong kind give the default.
/// </summary>
public class JSONWrapper : IJSONEncodable
{
    JsonObject data;

    public JSONWrapper()
    {
        data = new JsonObject();
    }

    public JSONWrapper(string json)
    {
        // JSON whose root is not an object, such as an array or a literal null, gives an empty
        // object; invalid JSON text throws from Parse.
        data = JsonNode.Parse(json) as JsonObject ?? new JsonObject();
    }

    JSONWrapper(JsonObject data)
    {
        this.data = data;
    }

    public bool Has(string key)
    {
        // A key holding JSON null counts as missing, so the getters return their default for it.
        return data.ContainsKey(key) && data[key] != null;
    }

    public void Put(string key, object value)
    {
        // Putting null stores a JSON null, which Has then treats as absent.
        data[key] = ToNode(value);
    }

    static JsonNode ToNode(object value)
    {
        if (value == null)
            return null;
        // Encodables are turned into text and parsed again, so the new node belongs to no other
        // parent and can be stored here.
        if (value is JSONWrapper wrapper)
            return JsonNode.Parse(wrapper.ConvertToJSON());
        if (value is IJSONEncodable encodable)
            return JsonNode.Parse(encodable.ConvertToJSON());
        // Strings and enums are stored as text, enums by name. This check must stay ahead of the
        // IEnumerable one, because a string is a sequence of chars and would otherwise become an
        // array.
        if (value is string || value is Enum)
            return JsonValue.Create(value.ToString());
        // Any other sequence becomes an array item by item, so lists of encodables nest as
        // objects.
        if (value is IEnumerable list)
        {
            JsonArray array = new JsonArray();
            foreach (object item in list)
                array.Add(ToNode(item));
            return array;
        }
        // Numbers, bools and anything else go to the standard serializer.
        return JsonSerializer.SerializeToNode(value);
    }

    JsonValue GetValue(string key)
    {
        // A key holding an object or array gives null here, so the scalar getters return their
        // default for it.
        return Has(key) ? data[key] as JsonValue : null;
    }

    public int GetInt(string key, int defaultValue = 0)
    {
        // Read through GetLong and cast, so a value outside int range wraps instead of failing.
        return (int)GetLong(key, defaultValue);
    }

    public long GetLong(string key, long defaultValue = 0)
    {
        JsonValue value = GetValue(key);
        if (value == null)
            return defaultValue;
        // Tried in order: a whole number, then a real number truncated toward zero, then numeric
        // text. For example, 3.9 gives 3, -3.9 gives -3 and the text "42" gives 42.
        if (value.TryGetValue(out long number))
            return number;
        if (value.TryGetValue(out double real))
            return (long)real;
        if (value.TryGetValue(out string text) && long.TryParse(text, out number))
            return number;
        return defaultValue;
    }

    public float GetFloat(string key, float defaultValue = 0)
    {
        JsonValue value = GetValue(key);
        if (value == null)
            return defaultValue;
        // Numeric text is parsed with the invariant culture, so "1.5" reads the same under any
        // system locale.
        if (value.TryGetValue(out double real))
            return (float)real;
        if (value.TryGetValue(out string text) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float number))
            return number;
        return defaultValue;
    }

    public bool GetBool(string key, bool defaultValue = false)
    {
        JsonValue value = GetValue(key);
        if (value == null)
            return defaultValue;
        if (value.TryGetValue(out bool flag))
            return flag;
        // Any number other than 0 counts as true, and "true" or "false" text is accepted in any
        // letter case.
        if (value.TryGetValue(out long number))
            return number != 0;
        if (value.TryGetValue(out string text) && bool.TryParse(text, out flag))
            return flag;
        return defaultValue;
    }

    public string GetString(string key, string defaultValue = null)
    {
        JsonValue value = GetValue(key);
        if (value == null)
            return defaultValue;
        // Values that are not text come back as their JSON text, so the number 5 gives "5" and
        // true gives "true".
        return value.TryGetValue(out string text) ? text : value.ToJsonString();
    }

    /// <summary>
    /// Enums are saved by name, so a name the enum no longer has gives the default.
    /// </summary>
    public T GetEnum<T>(string key, T defaultValue) where T : struct
    {
        T result;
        // Names are matched case-sensitively, so a stored name in the wrong case also gives
        // defaultValue.
        return Enum.TryParse(GetString(key, string.Empty), out result) ? result : defaultValue;
    }

    public void Get(string key, ref float value)
    {
        // The current value serves as the default, so a missing key leaves the variable unchanged.
        value = GetFloat(key, value);
    }

    public void Get(string key, ref int value)
    {
        value = GetInt(key, value);
    }

    public void Get<T>(string key, ref List<T> list) where T : IJSONEntity, new()
    {
        // Items are appended to what the list already holds, so the list must exist beforehand;
        // array entries that are not objects are skipped.
        foreach (JSONWrapper json in GetJsonList(key))
        {
            T item = new T();
            item.PopulateFromJSON(json);
            list.Add(item);
        }
    }

    public JSONWrapper GetJson(string key)
    {
        JsonObject obj = Has(key) ? data[key] as JsonObject : null;
        // A missing key, a null or a value that is not an object gives null.
        return obj == null ? null : new JSONWrapper(obj);
    }

    public List<JSONWrapper> GetJsonList(string key)
    {
        List<JSONWrapper> list = new List<JSONWrapper>();
        JsonArray array = Has(key) ? data[key] as JsonArray : null;
        if (array != null)
        {
            foreach (JsonNode node in array)
            {
                if (node is JsonObject obj)
                    list.Add(new JSONWrapper(obj));
            }
        }
        return list;
    }

    /// <summary>
    /// An array of enum names; names the enum does not have are skipped.
    /// </summary>
    public List<T> GetEnumList<T>(string key) where T : struct
    {
        List<T> list = new List<T>();
        JsonArray array = Has(key) ? data[key] as JsonArray : null;
        if (array != null)
        {
            foreach (JsonNode node in array)
            {
                T value;
                // JSON nulls are skipped, and names are matched case-sensitively.
                if (node != null && Enum.TryParse(node.ToString(), out value))
                    list.Add(value);
            }
        }
        return list;
    }

    public string ConvertToJSON()
    {
        // Compact JSON with no indentation.
        return data.ToJsonString();
    }

    public override string ToString()
    {
        return ConvertToJSON();
    }
}
