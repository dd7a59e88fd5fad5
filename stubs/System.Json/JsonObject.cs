// Stand-in for the old System.Json library: own code written from the module's calls, built on System.Text.Json.
using System;
using System.Collections.Generic;

namespace System.Json
{
    /// <summary>
    /// A JSON object: named values. A repeated name keeps its last value.
    /// </summary>
    public class JsonObject : JsonValue
    {
        private readonly Dictionary<string, JsonValue> values = new Dictionary<string, JsonValue>(StringComparer.Ordinal);

        internal JsonObject()
        {
        }

        /// <summary>
        /// The value with the given name; null for a JSON null. Throws KeyNotFoundException when
        /// the name is absent.
        /// </summary>
        public JsonValue this[string key]
        {
            get
            {
                return values[key];
            }
        }

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }

        internal void Set(string key, JsonValue value)
        {
            values[key] = value;
        }
    }
}
