// Stand-in for the Facebook C# SDK's Facebook.JsonObject and Facebook.JsonArray (the SDK is not
// served by any registry): the shapes a Graph API answer is read into.
using System.Collections.Generic;

namespace Facebook
{
    /// <summary>
    /// A JSON object: property names to values (string, long, double, bool, null, JsonObject or
    /// JsonArray).
    /// </summary>
    public class JsonObject : Dictionary<string, object>
    {
    }

    /// <summary>
    /// A JSON array of values (string, long, double, bool, null, JsonObject or JsonArray).
    /// </summary>
    public class JsonArray : List<object>
    {
    }
}
