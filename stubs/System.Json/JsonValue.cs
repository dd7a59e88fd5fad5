// Stand-in for the old System.Json library: own code written from the module's calls, built on System.Text.Json.
using System;
using System.Text.Json;

namespace System.Json
{
    /// <summary>
    /// A parsed JSON value: a <see cref="JsonObject"/>, a <see cref="JsonArray"/> or a
    /// <see cref="JsonPrimitive"/>. A JSON null is represented by a null reference.
    /// </summary>
    public abstract class JsonValue
    {
        internal JsonValue()
        {
        }

        /// <summary>
        /// Parses JSON text. Returns null when the text is the JSON literal null.
        /// </summary>
        public static JsonValue Parse(string jsonString)
        {
            if (jsonString == null)
            {
                throw new ArgumentNullException("jsonString");
            }

            using (JsonDocument document = JsonDocument.Parse(jsonString))
            {
                return FromElement(document.RootElement);
            }
        }

        /// <summary>
        /// Reads the value as the given type. Objects and arrays can't be read; primitives read as
        /// string (see <see cref="JsonPrimitive"/>).
        /// </summary>
        public virtual object ReadAs(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            throw new NotSupportedException("Cannot read a " + GetType().Name + " as " + type.FullName + ".");
        }

        internal static JsonValue FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    JsonObject obj = new JsonObject();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        obj.Set(property.Name, FromElement(property.Value));
                    }
                    return obj;

                case JsonValueKind.Array:
                    JsonArray array = new JsonArray();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        array.Append(FromElement(item));
                    }
                    return array;

                case JsonValueKind.String:
                    return new JsonPrimitive(element.GetString());

                case JsonValueKind.Number:
                    return new JsonPrimitive(element.GetRawText());

                case JsonValueKind.True:
                    return new JsonPrimitive("true");

                case JsonValueKind.False:
                    return new JsonPrimitive("false");

                default:
                    return null;
            }
        }
    }
}
