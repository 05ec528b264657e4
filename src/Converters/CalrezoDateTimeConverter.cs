using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BridaRio.Converters;

/// <summary>
/// JSON converter that serializes DateTime values in a Go-compatible text format
/// 
/// This converter provides DateTime handling where:
/// - Uses the format string ("yyyy-MM-dd HH:mm:ss.fffK") for API compatibility
/// - Zero time (DateTime.MinValue) serializes as empty string instead of default format
/// - Handles nullable DateTime types with proper null serialization
/// - Preserves millisecond precision
/// - Supports both read and write operations for complete bidirectional compatibility
/// 
/// Key Use Cases:
/// - API responses from Go backends where DateTime values must match the format
/// - Models that represent Go's time.Time fields
/// - Proper handling of zero time values that should be empty rather than "0001-01-01"
/// - Cross-language compatibility for timestamp fields in REST APIs
/// </summary>
public sealed class CalrezoDateTimeConverter : DateTimeConverterBase
{
    private static readonly CultureInfo InvariantCulture = CultureInfo.InvariantCulture;

    /// <summary>
    /// DateTime format used for reading and writing timestamps
    /// </summary>
    private const string GoDateTimeFormat = "yyyy-MM-dd HH:mm:ss.fffK";

    /// <summary>
    /// Reads JSON and converts to DateTime with Go time.Time compatibility
    /// </summary>
    /// <param name="reader">JSON reader positioned at the DateTime value</param>
    /// <param name="objectType">Expected DateTime or DateTime? type</param>
    /// <param name="existingValue">Existing value (not used)</param>
    /// <param name="serializer">JSON serializer (not used)</param>
    /// <returns>DateTime object or DateTime.MinValue for Go zero time</returns>
    public override object ReadJson(
        JsonReader reader,
        Type objectType,
        object existingValue,
        JsonSerializer serializer)
    {
        // Handle null values - only allowed for nullable DateTime
        if (reader.TokenType == JsonToken.Null)
        {
            if (objectType == typeof(DateTime?))
            {
                return null;
            }
            throw new JsonSerializationException(
                $"Cannot convert null value to {objectType}");
        }

        // Handle DateTime token types (direct .NET DateTime serialization)
        if (reader.TokenType == JsonToken.Date)
        {
            // With DateParseHandling set to None by the configuration helpers below, Date tokens
            // do not arrive, and strings take the path below.
            var dateValue = reader.Value;
            if (dateValue is DateTime directDateTime)
            {
                // Ensure UTC handling consistency with Go
                return directDateTime.Kind == DateTimeKind.Utc 
                    ? directDateTime 
                    : DateTime.SpecifyKind(directDateTime, DateTimeKind.Utc);
            }

            // Convert other date formats to DateTime; a DateTimeOffset gives its UTC time
            try
            {
                dateValue = dateValue is DateTimeOffset offset ? offset.UtcDateTime : Convert.ToDateTime(reader.Value, InvariantCulture);
            }
            catch (Exception ex)
            {
                throw new JsonSerializationException(
                    $"Unable to convert date token value '{reader.Value}' to DateTime", ex);
            }

            return dateValue;
        }
        // Handle string-based DateTime parsing
        else if (reader.TokenType == JsonToken.String)
        {
            var dateString = reader.Value as string;

            // Handle empty string (Go zero time serialization target)
            if (string.IsNullOrEmpty(dateString))
            {
                // Go zero time serializes as empty string
                return objectType == typeof(DateTime?) 
                    ? new DateTime?(DateTime.MinValue)
                    : DateTime.MinValue;
            }

            // Try parsing using the exact format first
            if (DateTime.TryParseExact(dateString, GoDateTimeFormat, InvariantCulture, 
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var parsedDate))
            {
                return parsedDate;
            }

            // Fallback to general DateTime parsing for robustness
            try
            {
                // The fallback parse has no AssumeUniversal, so a string without an offset is read
                // with unspecified kind.
                return DateTime.Parse(dateString, InvariantCulture, DateTimeStyles.AdjustToUniversal);
            }
            catch (FormatException ex)
            {
                throw new JsonSerializationException(
                    $"Unable to parse DateTime from '{dateString}'", ex);
            }
        }
        else
        {
            throw new JsonSerializationException(
                $"Unexpected token type '{reader.TokenType}' when parsing DateTime. Expected String or Date token.");
        }
    }

    /// <summary>
    /// Writes DateTime object to JSON with Go time.Time compatibility
    /// </summary>
    /// <param name="writer">JSON writer</param>
    /// <param name="value">DateTime value to serialize</param>
    /// <param name="serializer">JSON serializer (not used)</param>
    public override void WriteJson(
        JsonWriter writer,
        object value,
        JsonSerializer serializer)
    {
        if (value == null)
        {
            writer.WriteNull();
            return;
        }

        // A non-DateTime value throws an InvalidCastException here; CanConvert limits this
        // converter to DateTime and DateTime?.
        var dateTime = (DateTime)value;

        // Handle Go zero time - serialize as empty string instead of "0001-01-01 00:00:00.000Z"
        if (dateTime == DateTime.MinValue)
        {
            writer.WriteValue(string.Empty);
            return;
        }

        // Ensure UTC conversion
        var utcDateTime = dateTime.Kind == DateTimeKind.Utc 
            ? dateTime 
            : dateTime.ToUniversalTime();

        // Format using the fixed format string
        var formattedDateTime = utcDateTime.ToString(GoDateTimeFormat, InvariantCulture);
        
        // Write as string value to ensure consistent format
        writer.WriteValue(formattedDateTime);
    }

    /// <summary>
    /// Determines if this converter can handle the specified type
    /// </summary>
    /// <param name="objectType">Type to check for conversion capability</param>
    /// <returns>True if type is DateTime or DateTime?, false otherwise</returns>
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(DateTime) || 
               objectType == typeof(DateTime?);
    }
}

/// <summary>
/// Converter for nullable DateTime values with Go compatibility
/// 
/// Null values are written and read as JSON null; all other values are
/// delegated to the core DateTime converter.
/// </summary>
public sealed class CalrezoDateTimeNullableConverter : JsonConverter<DateTime?>
{
    private static readonly CalrezoDateTimeConverter InnerConverter = new CalrezoDateTimeConverter();

    /// <summary>
    /// Reads DateTime? value with null handling
    /// </summary>
    public override DateTime? ReadJson(
        JsonReader reader,
        Type objectType,
        DateTime? existingValue,
        bool hasExistingValue,
        JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        // Delegate to core converter for consistent behavior
        return (DateTime?)InnerConverter.ReadJson(reader, typeof(DateTime), existingValue, serializer);
    }

    /// <summary>
    /// Writes DateTime? value with Go-compatible serialization
    /// </summary>
    public override void WriteJson(
        JsonWriter writer,
        DateTime? value,
        JsonSerializer serializer)
    {
        if (value == null)
        {
            writer.WriteNull();
            return;
        }

        // Delegate to core converter for consistent behavior  
        InnerConverter.WriteJson(writer, value.Value, serializer);
    }
}

/// <summary>
/// Factory class for creating DateTime-aware JSON serializer settings with Go compatibility
/// </summary>
public static class CalrezoDateTimeConfiguration
{
    /// <summary>
    /// Configures JsonSerializerSettings with Go-compatible DateTime handling
    /// </summary>
    /// <param name="settings">JsonSerializerSettings to configure</param>
    public static void ConfigureDateTimeHandling(JsonSerializerSettings settings)
    {
        if (settings == null)
        {
            throw new ArgumentNullException(nameof(settings));
        }

        // Disable default DateParseHandling to use our custom converter exclusively
        settings.DateParseHandling = DateParseHandling.None;
        
        // Insert our custom converter at the beginning to take precedence
        settings.Converters.Insert(0, new CalrezoDateTimeConverter());
        
        // Normalize DateTime values to UTC
        settings.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
    }

    /// <summary>
    /// Creates pre-configured JsonSerializerSettings for Go API compatibility
    /// </summary>
    /// <returns>JsonSerializerSettings configured for Go time.Time compatibility</returns>
    public static JsonSerializerSettings CreateConfiguredSettings()
    {
        return new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            NullValueHandling = NullValueHandling.Ignore, // Match Go omitempty behavior
            Formatting = Formatting.None, // Compact JSON
            Converters = { new CalrezoDateTimeConverter() }
        };
    }
}
