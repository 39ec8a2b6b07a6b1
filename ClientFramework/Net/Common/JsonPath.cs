using BelsaNex.ClientFramework.Utils;
using LitJson;

namespace BelsaNex.ClientFramework.Net.Common
{
    /// <summary>
    /// A fixed chain of object keys, e.g. new JsonPath("data", "request_id").
    /// </summary>
    public class JsonPath
    {
        private readonly string[] keys;

        public JsonPath(params string[] keys)
        {
            this.keys = keys;
        }

        /// <summary>
        /// Null where a key along the path is missing.
        /// </summary>
        public JsonData Get(JsonData data)
        {
            for (var i = 0; i < keys.Length && data != null; i++)
                data = data.Get(keys[i]);
            return data;
        }
    }
}
