// Stand-in for the old System.Json library: own code written from the module's calls, built on System.Text.Json.
using System.Collections;
using System.Collections.Generic;

namespace System.Json
{
    /// <summary>
    /// A JSON array. Enumerating it yields the items in order (null for a JSON null).
    /// </summary>
    public class JsonArray : JsonValue, IEnumerable<JsonValue>
    {
        private readonly List<JsonValue> items = new List<JsonValue>();

        internal JsonArray()
        {
        }

        public IEnumerator<JsonValue> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal void Append(JsonValue value)
        {
            items.Add(value);
        }
    }
}
