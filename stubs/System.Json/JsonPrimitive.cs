// Stand-in for the old System.Json library: own code written from the module's calls, built on System.Text.Json.
using System;
using System.Globalization;
using System.Text.Json;

namespace System.Json
{
    internal enum JsonPrimitiveKind
    {
        String,
        Number,
        Boolean
    }

    /// <summary>
    /// A JSON string, number or boolean. It keeps the text of the value: the unescaped content of
    /// a string, the literal of a number as written, or "true"/"false".
    /// </summary>
    public class JsonPrimitive : JsonValue
    {
        private readonly JsonPrimitiveKind kind;

        private readonly string text;

        internal JsonPrimitive(JsonPrimitiveKind kind, string text)
        {
            this.kind = kind;
            this.text = text;
        }

        /// <summary>
        /// Reads the value as the given type. As string: the text of the value. As a number type
        /// or bool: the text converted with the invariant culture (a JSON string holding a number
        /// converts too). Throws FormatException when the text does not convert.
        /// </summary>
        public override object ReadAs(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string))
            {
                return text;
            }

            if (target.IsInstanceOfType(this))
            {
                return this;
            }

            if (typeof(IConvertible).IsAssignableFrom(target) && !target.IsEnum)
            {
                return Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
            }

            return base.ReadAs(type);
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            switch (kind)
            {
                case JsonPrimitiveKind.String:
                    writer.WriteStringValue(text);
                    break;

                case JsonPrimitiveKind.Number:
                    writer.WriteRawValue(text);
                    break;

                default:
                    writer.WriteBooleanValue(text == "true");
                    break;
            }
        }
    }
}
