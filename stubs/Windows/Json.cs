// Stand-in for the Windows Runtime's Windows.Data.Json.JsonObject, over System.Text.Json. Only
// the members this product calls; GetNamedObject gives null for a missing name.
using System.Text.Json.Nodes;

namespace Windows.Data.Json
{
    public class JsonObject
    {
        private readonly System.Text.Json.Nodes.JsonObject node;

        public JsonObject() : this(new System.Text.Json.Nodes.JsonObject()) {}

        private JsonObject(System.Text.Json.Nodes.JsonObject node)
        {
            this.node = node;
        }

        /// <summary>
        /// Throws System.Text.Json.JsonException for text that is not a JSON object.
        /// </summary>
        public static JsonObject Parse(string input)
        {
            JsonNode parsed = JsonNode.Parse(input);
            if (!(parsed is System.Text.Json.Nodes.JsonObject jsonObject))
            {
                throw new System.Text.Json.JsonException("not a JSON object");
            }
            return new JsonObject(jsonObject);
        }

        public JsonObject GetNamedObject(string name)
        {
            return node[name] is System.Text.Json.Nodes.JsonObject inner ? new JsonObject(inner) : null;
        }

        public bool GetNamedBoolean(string name) => node[name].GetValue<bool>();

        public string GetNamedString(string name) => node[name].GetValue<string>();

        public override string ToString() => node.ToJsonString();
    }
}
