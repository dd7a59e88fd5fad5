// Stand-in for the old System.Json library: own code written from the module's calls, built on System.Text.Json.
using System;

namespace System.Json
{
    /// <summary>
    /// A JSON string, number or boolean. It keeps the text of the value: the unescaped content of
    /// a string, the literal of a number as written, or "true"/"false".
    /// </summary>
    public class JsonPrimitive : JsonValue
    {
        private readonly string text;

        internal JsonPrimitive(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Reads the value as the given type. As string: the text of the value.
        /// </summary>
        public override object ReadAs(Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }

            return base.ReadAs(type);
        }
    }
}
