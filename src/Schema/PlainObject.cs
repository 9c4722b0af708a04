// Mosaik.Schema: the base of the data types the calls send and receive.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mosaik.Schema
{
    public abstract class PlainObject
    {
        // As on the page's plain objects, every field of a reply stays here and goes back as it came.
        [JsonExtensionData] public IDictionary<string, JToken> Fields { get; set; } = new Dictionary<string, JToken>();
    }
}
