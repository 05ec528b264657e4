using System;
using System.Globalization;
using Newtonsoft.Json;

namespace BridaRio.Serialization
{
    /// <summary>
    /// Custom JSON converter that reads numbers leniently.
    /// This converter provides special handling for decimal types to avoid precision loss during
    /// deserialization. It accepts numeric tokens as well as numeric strings, including
    /// the special floating-point values NaN, Infinity and -Infinity.
    /// </summary>
    internal sealed class NumberHandlingConverter : JsonConverter
    {
        /// <inheritdoc />
        public override bool CanRead => true;

        /// <inheritdoc />
        public override bool CanWrite => false;

        /// <inheritdoc />
        public override bool CanConvert(Type objectType)
        {
            // Only floating-point types are claimed; integers and long values keep Newtonsoft's
            // own handling.
            return objectType == typeof(decimal)
                || objectType == typeof(decimal?)
                || objectType == typeof(double)
                || objectType == typeof(double?)
                || objectType == typeof(float)
                || objectType == typeof(float?);
        }

        /// <inheritdoc />
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The underlying non-nullable type; when it differs from objectType, the target is
            // nullable.
            var underlyingType = Nullable.GetUnderlyingType(objectType) ?? objectType;

            // Handle null tokens
            if (reader.TokenType == JsonToken.Null)
            {
                if (underlyingType != objectType)
                    return null;
                // Null for a non-nullable target throws rather than becoming 0.
                throw new JsonSerializationException($"Cannot read null as {underlyingType.Name} at {reader.Path}");
            }

            // Handle numeric tokens
            if (reader.TokenType == JsonToken.Integer || reader.TokenType == JsonToken.Float)
                return Convert.ChangeType(reader.Value, underlyingType, CultureInfo.InvariantCulture);

            // Booleans, objects, arrays and other tokens are rejected rather than coerced.
            if (reader.TokenType != JsonToken.String)
                throw new JsonSerializationException($"Expected a number at {reader.Path}");

            // Whitespace or empty text gives null for nullable targets and 0 for non-nullable
            // ones, because Activator.CreateInstance on a value type returns its default.
            var str = (string)reader.Value;

            // Handle empty string
            if (string.IsNullOrWhiteSpace(str))
                return underlyingType != objectType ? null : Activator.CreateInstance(objectType);

            // Handle special floating-point values (NaN, Infinity)
            if (str.Equals("NaN", StringComparison.OrdinalIgnoreCase))
                return Convert.ChangeType(double.NaN, underlyingType, CultureInfo.InvariantCulture);

            // Converting NaN or Infinity to decimal throws OverflowException, so these strings
            // succeed only for double and float targets.
            if (str.Equals("Infinity", StringComparison.OrdinalIgnoreCase))
                return Convert.ChangeType(double.PositiveInfinity, underlyingType, CultureInfo.InvariantCulture);

            // Matching ignores case, so "-infinity" is accepted as well.
            if (str.Equals("-Infinity", StringComparison.OrdinalIgnoreCase))
                return Convert.ChangeType(double.NegativeInfinity, underlyingType, CultureInfo.InvariantCulture);

            // Handle decimal parsing with precision preservation
            if (underlyingType == typeof(decimal) && decimal.TryParse(str, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out var decimalResult))
                return decimalResult;

            // Handle double parsing with high precision
            if (underlyingType == typeof(double) && double.TryParse(str, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out var doubleResult))
                return doubleResult;

            // Handle float parsing
            if (underlyingType == typeof(float) && float.TryParse(str, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out var floatResult))
                return floatResult;

            // Text that does not parse for the requested type ends here; NumberStyles.Any also
            // accepts currency symbols, thousands separators and parentheses, for example
            // "(1,234.50)" gives -1234.50.
            throw new JsonSerializationException($"Invalid {underlyingType.Name} at {reader.Path}");
        }

        /// <inheritdoc />
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Never called, because CanWrite is false; writing uses Newtonsoft's built-in number
            // output.
            writer.WriteValue(value);
        }
    }
}
