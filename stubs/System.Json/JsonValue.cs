// Stand-in for the old System.Json library: own code written from the module's calls, built on System.Text.Json.
using System;
using System.IO;
using System.Text;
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
        /// Converts the value to the given type. Objects and arrays can only be read as a type
        /// they already are; primitives convert (see <see cref="JsonPrimitive"/>).
        /// </summary>
        public virtual object ReadAs(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (type.IsInstanceOfType(this))
            {
                return this;
            }

            throw new NotSupportedException("Cannot read a " + GetType().Name + " as " + type.FullName + ".");
        }

        /// <summary>
        /// Returns the value as JSON text.
        /// </summary>
        public override string ToString()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
                {
                    Write(writer);
                }

                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        internal abstract void Write(Utf8JsonWriter writer);

        internal static void Write(Utf8JsonWriter writer, JsonValue value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else
            {
                value.Write(writer);
            }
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
                    return new JsonPrimitive(JsonPrimitiveKind.String, element.GetString());

                case JsonValueKind.Number:
                    return new JsonPrimitive(JsonPrimitiveKind.Number, element.GetRawText());

                case JsonValueKind.True:
                    return new JsonPrimitive(JsonPrimitiveKind.Boolean, "true");

                case JsonValueKind.False:
                    return new JsonPrimitive(JsonPrimitiveKind.Boolean, "false");

                default:
                    return null;
            }
        }
    }
}
