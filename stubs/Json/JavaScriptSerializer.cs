/*
 * Stands in for the app maker's JSON library, which cannot be had here: a small replacement for its
 * JavaScriptSerializer, written from the app's callers. Parsing and writing are handed on to
 * System.Text.Json. Objects come back as Dictionary<string, object>, arrays as object[], whole
 * numbers as int (long when larger), other numbers as decimal, then strings, bools and null.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Conduit.Mobile.JSON
{
    public class JavaScriptSerializer
    {
        public object DeserializeObject(string input)
        {
            using (JsonDocument document = JsonDocument.Parse(input))
            {
                return ToObject(document.RootElement);
            }
        }

        public string Serialize(object obj)
        {
            return JsonSerializer.Serialize(obj);
        }

        private static object ToObject(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        dictionary[property.Name] = ToObject(property.Value);
                    }
                    return dictionary;
                case JsonValueKind.Array:
                    List<object> items = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        items.Add(ToObject(item));
                    }
                    return items.ToArray();
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    int whole;
                    long large;
                    if (element.TryGetInt32(out whole))
                    {
                        return whole;
                    }
                    if (element.TryGetInt64(out large))
                    {
                        return large;
                    }
                    return element.GetDecimal();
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
