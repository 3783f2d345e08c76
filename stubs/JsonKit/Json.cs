// Stand-in for Topten.JsonKit's Json.Parse<T> and Json.Format, over System.Text.Json. Parsed values are plain:
// string, long or double, bool, null, Dictionary<string, object>, List<object>.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Topten.JsonKit
{
    public static class Json
    {
        static readonly JsonSerializerOptions indented = new JsonSerializerOptions { WriteIndented = true };

        public static T Parse<T>(string json)
        {
            using var doc = JsonDocument.Parse(json);
            object value = Plain(doc.RootElement);
            return value is T t ? t : JsonSerializer.Deserialize<T>(json);
        }

        public static string Format(object value) => JsonSerializer.Serialize(value, indented);

        static object Plain(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    return e.EnumerateObject().ToDictionary(p => p.Name, p => Plain(p.Value));
                case JsonValueKind.Array:
                    return e.EnumerateArray().Select(Plain).ToList();
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
