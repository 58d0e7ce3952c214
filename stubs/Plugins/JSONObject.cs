// Stands in for the JSONObject class the Yijie channel SDK's Unity package ships: parses a JSON object text;
// get(key) answers a nested object as a JSONObject, any other value as its text (null when missing or null).
using System.Text.Json;

public sealed class JSONObject
{
    private readonly JsonElement __root;

    public JSONObject(string text)
    {
        using (JsonDocument document = JsonDocument.Parse(text))
        {
            __root = document.RootElement.Clone();
        }
    }

    private JSONObject(JsonElement root)
    {
        __root = root;
    }

    public object get(string key)
    {
        JsonElement value;
        if (__root.ValueKind != JsonValueKind.Object || !__root.TryGetProperty(key, out value))
        {
            return null;
        }
        switch (value.ValueKind)
        {
            case JsonValueKind.Object:
                return new JSONObject(value);
            case JsonValueKind.String:
                return value.GetString();
            case JsonValueKind.Null:
                return null;
            default:
                return value.GetRawText();
        }
    }
}
