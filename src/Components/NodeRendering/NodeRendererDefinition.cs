// A node type's renderer definition, kept as its JSON object (Graph.cs).
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mosaik.Components.NodeRendering
{
    public class NodeRendererDefinition
    {
        public JObject Fields { get; set; }

        public static NodeRendererDefinition FromJson(string json)
        {
            return new NodeRendererDefinition { Fields = JObject.Parse(json) };
        }

        public string ToJson()
        {
            return Fields.ToString(Formatting.None);
        }
    }
}
