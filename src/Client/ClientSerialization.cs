/*
 * Holds the one Newtonsoft.Json settings object the client shares for bodies: snake_case property
 * and enum names, nulls left out, ISO dates read and written in UTC, and the project's own date
 * and null-array converters. Changing it affects every request and response.
 */
using BridaRio.Converters;
using BridaRio.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BridaRio.Client;

/// <summary>JSON conventions shared by the concrete client and its internals.</summary>
internal static class ClientSerialization
{
    internal static readonly JsonSerializerSettings Settings = new()
    {
        ContractResolver = new SnakeCaseContractResolver(),
        NullValueHandling = NullValueHandling.Ignore,
        Formatting = Formatting.None,
        DateFormatHandling = DateFormatHandling.IsoDateFormat,
        DateTimeZoneHandling = DateTimeZoneHandling.Utc,
        Converters =
        {
            new StringEnumConverter { NamingStrategy = new SnakeCaseNamingStrategy() },
            new CalrezoDateTimeConverter(),
            new CalrezoDateTimeNullableConverter(),
            new EmptyArrayForNullConverter()
        }
    };
}
