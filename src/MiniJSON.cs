/*
 * Parses with System.Text.Json and copies the tree into non-generic collections by recursing on
 * each element. Every number becomes a double, so integers beyond 2^53 lose precision. Only
 * JsonException is caught.
 */
using System.Collections;
using System.Text.Json;

/// <summary>
/// Decodes JSON into Hashtable (objects), ArrayList (arrays), string, double, bool and null; text
/// that is not JSON gives null.
/// </summary>
public static class MiniJSON
{
    public static object jsonDecode(string json)
    {
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                return decode(doc.RootElement);
            }
        }
        catch (JsonException)
        {
            return null;
        }
    }

    static object decode(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                Hashtable table = new Hashtable();
                foreach (JsonProperty property in element.EnumerateObject())
                {
                    // For a duplicate key the value seen last wins, since the indexer overwrites.
                    table[property.Name] = decode(property.Value);
                }
                return table;
            case JsonValueKind.Array:
                ArrayList list = new ArrayList();
                foreach (JsonElement item in element.EnumerateArray())
                {
                    list.Add(decode(item));
                }
                return list;
            case JsonValueKind.String:
                return element.GetString();
            case JsonValueKind.Number:
                return element.GetDouble();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            default:
                // Covers JSON null and any other kind; to a Hashtable reader a null value and a
                // missing key look the same.
                return null;
        }
    }
}
