// Stand-in for the old System.Json library: own code written from the module's calls, built on System.Text.Json.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace System.Json
{
    /// <summary>
    /// A JSON object: named values, kept in the order they appear in the text. A repeated name
    /// keeps its first position and its last value.
    /// </summary>
    public class JsonObject : JsonValue
    {
        private readonly Dictionary<string, JsonValue> values = new Dictionary<string, JsonValue>(StringComparer.Ordinal);

        private readonly List<string> order = new List<string>();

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
            if (!values.ContainsKey(key))
            {
                order.Add(key);
            }

            values[key] = value;
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartObject();
            foreach (string key in order)
            {
                writer.WritePropertyName(key);
                Write(writer, values[key]);
            }
            writer.WriteEndObject();
        }
    }
}
