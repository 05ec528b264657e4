using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using BridaRio.Models;
using BridaRio.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace BridaRio.Serialization
{
    /// <summary>
    /// Provides a centralized JSON serialization context for BridaRio.
    /// Implements singleton pattern to reduce per-call allocations of JsonSerializerSettings.
    /// 
    /// Key characteristics:
    /// - Uses snake_case naming strategy for all properties
    /// - Handles null values consistently (omits them by default)
    /// - Configurable serialization modes for different performance needs
    /// 
    /// Performance characteristics:
    /// - Thread-safe singleton with lazy initialization
    /// - All settings are immutable after construction (cloned when modified)
    /// 
    /// Usage examples:
    /// - Simple serialization: JsonConvert.SerializeObject(request, CalrezoJsonContext.Instance.DefaultSettings)
    /// - With centralized method: CalrezoJsonContext.Instance.Serialize(request)
    /// - Strict mode: CalrezoJsonContext.Instance.Serialize(request, SerializationMode.Strict)
    /// - Performance mode: CalrezoJsonContext.Instance.Serialize(request, SerializationMode.Performance)
    /// </summary>
    public sealed class CalrezoJsonContext
    {
        // Thread-safe singleton instance using Lazy<T> with thread-safe initialization
        private static readonly Lazy<CalrezoJsonContext> _instance =
            new Lazy<CalrezoJsonContext>(() => new CalrezoJsonContext(), LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Gets the singleton instance of <see cref="CalrezoJsonContext"/>.
        /// </summary>
        public static CalrezoJsonContext Instance => _instance.Value;

        // Immutable settings instances (cloned when needed for modification)
        private JsonSerializerSettings _defaultSettings;
        /// <summary>
        /// Strict settings add MissingMemberHandling.Error, CheckAdditionalContent and an Error
        /// handler on top of a fresh copy of the default settings, so later changes to
        /// CreateDefaultSettings carry over to strict mode as well.
        /// </summary>
        private JsonSerializerSettings _strictSettings;
        /// <summary>
        /// Performance settings are built separately and carry only StringEnumConverter, so
        /// NumberHandlingConverter and IsoDateTimeConverter never apply in this mode, and
        /// DateParseHandling, Culture and FloatFormatHandling keep the library defaults.
        /// </summary>
        private JsonSerializerSettings _performanceSettings;

        // Converter cache, guarded by _converterCacheLock
        private readonly Dictionary<Type, JsonConverter> _converterCache;
        /// <summary>
        /// Only writers take this lock; readers get the current settings through Volatile.Read, so
        /// every change must publish a whole new settings object rather than mutate the one already
        /// published.
        /// </summary>
        private readonly object _converterCacheLock = new object();

        // Cache statistics for monitoring
        private long _serializationCount;
        /// <summary>
        /// Counters only ever go up and are never reset; they are read one at a time, so a snapshot
        /// can mix values taken at slightly different moments.
        /// </summary>
        private long _deserializationCount;
        private long _errorCount;

        /// <summary>
        /// Private so that Instance is the only way in. With PublicationOnly, racing threads may
        /// each run this constructor, and every instance but the one published is thrown away.
        /// </summary>
        private CalrezoJsonContext()
        {
            // The cache must exist before any converter is registered, and the default settings
            // must exist before RegisterKnownTypes, which reads their ContractResolver.
            _converterCache = new Dictionary<Type, JsonConverter>();
            _defaultSettings = CreateDefaultSettings();
            _strictSettings = CreateStrictSettings();
            _performanceSettings = CreatePerformanceSettings();

            // Register known types for optimization
            RegisterKnownTypes();
        }

        /// <summary>
        /// Gets the default JSON serializer settings configured for BridaRio.
        /// Returns a new instance each time to ensure thread safety.
        /// Uses snake_case property naming, ignores null values, and is lenient with unknown properties.
        /// </summary>
        public JsonSerializerSettings DefaultSettings => CloneSettings(Volatile.Read(ref _defaultSettings));

        /// <summary>
        /// Gets the strict JSON serializer settings for scenarios requiring validation.
        /// Returns a new instance each time to ensure thread safety.
        /// Throws on unknown properties and on additional content after the JSON.
        /// </summary>
        public JsonSerializerSettings StrictSettings => CloneSettings(Volatile.Read(ref _strictSettings));

        /// <summary>
        /// Gets the performance-optimized settings for high-throughput scenarios.
        /// Returns a new instance each time to ensure thread safety.
        /// Minimal validation, omits default values, core type converters only.
        /// </summary>
        public JsonSerializerSettings PerformanceSettings => CloneSettings(Volatile.Read(ref _performanceSettings));

        /// <summary>
        /// Serializes an object to JSON using the default settings.
        /// </summary>
        /// <typeparam name="T">The type of object to serialize.</typeparam>
        /// <param name="value">The value to serialize.</param>
        /// <returns>JSON string representation.</returns>
        /// <exception cref="CalrezoSerializationException">Thrown when serialization fails.</exception>
        public string Serialize<T>(T value)
        {
            // A null value returns null instead of the JSON text "null", and it is counted neither
            // as an operation nor as an error.
            if (value == null)
                return null;

            // The shared settings instance is passed directly without cloning, so it must not be
            // changed after it is published; RegisterConverter swaps in a new instance instead.
            try
            {
                // Increment counter for performance monitoring
                Interlocked.Increment(ref _serializationCount);

                // Default serialization with configured settings
                return JsonConvert.SerializeObject(value, Volatile.Read(ref _defaultSettings));
            }
            catch (Exception ex)
            {
                Interlocked.Increment(ref _errorCount);
                throw new CalrezoSerializationException($"Failed to serialize type {typeof(T).Name}", ex);
            }
        }

        /// <summary>
        /// Serializes an object to JSON using the specified settings.
        /// </summary>
        /// <typeparam name="T">The type of object to serialize.</typeparam>
        /// <param name="value">The value to serialize.</param>
        /// <param name="mode">The serialization mode (Default, Strict, or Performance).</param>
        /// <returns>JSON string representation.</returns>
        /// <exception cref="CalrezoSerializationException">Thrown when serialization fails.</exception>
        public string Serialize<T>(T value, SerializationMode mode)
        {
            // Null is handled the same way as in the single-argument overload, before any
            // counting.
            if (value == null)
                return null;

            try
            {
                Interlocked.Increment(ref _serializationCount);

                // Any mode value that is not Strict or Performance, including an undefined enum
                // value, falls back to the default settings.
                var settings = GetSettingsForMode(mode);
                return JsonConvert.SerializeObject(value, settings);
            }
            catch (Exception ex)
            {
                Interlocked.Increment(ref _errorCount);
                throw new CalrezoSerializationException($"Failed to serialize type {typeof(T).Name} with mode {mode}", ex);
            }
        }

        /// <summary>
        /// Deserializes JSON to an object using the default settings.
        /// </summary>
        /// <typeparam name="T">The type to deserialize to.</typeparam>
        /// <param name="json">The JSON string to deserialize.</param>
        /// <returns>The deserialized object.</returns>
        /// <exception cref="CalrezoSerializationException">Thrown when deserialization fails.</exception>
        public T Deserialize<T>(string json)
        {
            // Null, empty or whitespace-only input returns default(T), which is null for reference
            // types and zero or false for value types; it is not counted and does not throw.
            if (string.IsNullOrWhiteSpace(json))
                return default(T);

            try
            {
                Interlocked.Increment(ref _deserializationCount);

                return JsonConvert.DeserializeObject<T>(json, Volatile.Read(ref _defaultSettings));
            }
            catch (Exception ex)
            {
                Interlocked.Increment(ref _errorCount);
                throw new CalrezoSerializationException($"Failed to deserialize JSON to type {typeof(T).Name}", ex);
            }
        }

        /// <summary>
        /// Deserializes JSON to an object using the specified settings.
        /// </summary>
        /// <typeparam name="T">The type to deserialize to.</typeparam>
        /// <param name="json">The JSON string to deserialize.</param>
        /// <param name="mode">The serialization mode to use.</param>
        /// <returns>The deserialized object.</returns>
        /// <exception cref="CalrezoSerializationException">Thrown when deserialization fails.</exception>
        public T Deserialize<T>(string json, SerializationMode mode)
        {
            if (string.IsNullOrWhiteSpace(json))
                return default(T);

            // When a deserialization fails, both the deserialization count and the error count go
            // up, so ErrorRate counts the failure in both its numerator and its denominator.
            try
            {
                Interlocked.Increment(ref _deserializationCount);

                var settings = GetSettingsForMode(mode);
                return JsonConvert.DeserializeObject<T>(json, settings);
            }
            catch (Exception ex)
            {
                Interlocked.Increment(ref _errorCount);
                throw new CalrezoSerializationException($"Failed to deserialize JSON to type {typeof(T).Name} with mode {mode}", ex);
            }
        }

        /// <summary>
        /// Gets a <see cref="JsonSerializer"/> configured with the specified settings.
        /// </summary>
        /// <param name="mode">The serialization mode to use.</param>
        /// <returns>Configured JsonSerializer instance.</returns>
        public JsonSerializer GetSerializer(SerializationMode mode = SerializationMode.Default)
        {
            // The serializer is created from the settings as they are now, so converters
            // registered later do not reach a serializer that was already returned.
            var settings = GetSettingsForMode(mode);
            return JsonSerializer.Create(settings);
        }

        /// <summary>
        /// Registers a custom JSON converter for a specific type.
        /// This method is thread-safe and can be called multiple times.
        /// </summary>
        /// <typeparam name="T">The type to register the converter for.</typeparam>
        /// <param name="converter">The custom converter to register.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when converter is null.</exception>
        public void RegisterConverter<T>(JsonConverter<T> converter) where T : class
        {
            // Registering a second converter for the same T replaces the first one in every mode,
            // so each type keeps at most one registered converter in each settings list.
            if (converter == null)
                throw new ArgumentNullException(nameof(converter));

            lock (_converterCacheLock)
            {
                // The previous converter is looked up before it is overwritten so that it can be
                // removed from each settings list; if it were not removed, the old converter would
                // stay behind further down the list.
                _converterCache.TryGetValue(typeof(T), out var previous);
                _converterCache[typeof(T)] = converter;

                // Update all settings instances with the new converter
                ReplaceConverter(ref _defaultSettings, previous, converter);
                // Performance settings get user converters as well, even though they leave out the
                // built-in number and date converters.
                ReplaceConverter(ref _strictSettings, previous, converter);
                ReplaceConverter(ref _performanceSettings, previous, converter);
            }
        }

        /// <summary>
        /// Gets statistics about serialization operations.
        /// </summary>
        /// <returns>Statistics containing total serializations, deserializations, and errors.</returns>
        public SerializationStatistics GetStatistics()
        {
            // Each counter is read atomically on its own, so the three values are not a consistent
            // snapshot of one moment.
            return new SerializationStatistics
            {
                TotalSerializations = Interlocked.Read(ref _serializationCount),
                TotalDeserializations = Interlocked.Read(ref _deserializationCount),
                TotalErrors = Interlocked.Read(ref _errorCount)
            };
        }

        /// <summary>
        /// Static and shared as the starting point for strict mode; the order of the Converters
        /// matters, because Newtonsoft picks the first converter whose CanConvert returns true.
        /// </summary>
        private static JsonSerializerSettings CreateDefaultSettings()
        {
            return new JsonSerializerSettings
            {
                // Use snake_case naming for all properties by default
                ContractResolver = new SnakeCaseContractResolver(),

                // Handle null values: omit them by default for cleaner JSON
                NullValueHandling = NullValueHandling.Ignore,

                // Default value handling: include properties with default values
                DefaultValueHandling = DefaultValueHandling.Include,

                // Date format: ISO 8601
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                DateParseHandling = DateParseHandling.DateTimeOffset,

                // Formatting
                Formatting = Formatting.None, // Compact JSON for performance

                // Use invariant culture for number formatting (important for currency)
                Culture = CultureInfo.InvariantCulture,

                // Handle floating point: parse as double
                FloatParseHandling = FloatParseHandling.Double,

                // Write special floating-point values as strings
                FloatFormatHandling = FloatFormatHandling.String,

                // String handling: default escaping
                StringEscapeHandling = StringEscapeHandling.Default,

                // Reference loop handling: throw on cycles
                ReferenceLoopHandling = ReferenceLoopHandling.Error,

                // Maximum depth for nested object serialization
                MaxDepth = 32,

                // Converters
                Converters =
                {
                    new StringEnumConverter
                    {
                        // Enums as strings, not numbers
                        NamingStrategy = new SnakeCaseNamingStrategy()
                    },
                    // ISO 8601 date converter
                    new UtcIsoDateTimeConverter
                    {
                        DateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss.fffK"
                    },
                    // Custom converter for decimal types to avoid precision loss
                    new NumberHandlingConverter()
                }
            };
        }

        /// <summary>
        /// Instance method, unlike the others, because the Error handler it attaches belongs to this
        /// instance.
        /// </summary>
        private JsonSerializerSettings CreateStrictSettings()
        {
            var settings = CreateDefaultSettings();

            // Throw on unknown properties for strict validation
            settings.MissingMemberHandling = MissingMemberHandling.Error;

            // Throw on additional content after the JSON
            settings.CheckAdditionalContent = true;

            // Let serialization errors propagate
            settings.Error = HandleSerializationError;

            return settings;
        }

        /// <summary>
        /// DefaultValueHandling.Ignore leaves out zeros, false and empty enums when writing, so
        /// readers of this output must treat a missing field as the default value.
        /// </summary>
        private static JsonSerializerSettings CreatePerformanceSettings()
        {
            return new JsonSerializerSettings
            {
                // Performance mode: minimal validation for maximum speed
                ContractResolver = new SnakeCaseContractResolver
                {
                    IgnoreSerializableInterface = true
                },

                // Handle null values: omit them by default for cleaner JSON
                NullValueHandling = NullValueHandling.Ignore,

                // Default value handling: omit properties with default values for smaller payloads
                DefaultValueHandling = DefaultValueHandling.Ignore,

                // Date format: ISO 8601
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,

                // Compact JSON for performance
                Formatting = Formatting.None,

                // Skip additional content validation for performance
                CheckAdditionalContent = false,

                // Reduced depth for faster processing
                MaxDepth = 16,

                // Minimal converters for performance
                Converters =
                {
                    new StringEnumConverter
                    {
                        // Enum values go out in snake_case here too, so enum text matches between
                        // the modes.
                        NamingStrategy = new SnakeCaseNamingStrategy()
                    }
                }
            };
        }

        /// <summary>
        /// Returns the shared instance rather than a clone; callers must not change it.
        /// </summary>
        private JsonSerializerSettings GetSettingsForMode(SerializationMode mode)
        {
            switch (mode)
            {
                case SerializationMode.Strict:
                    return Volatile.Read(ref _strictSettings);
                case SerializationMode.Performance:
                    return Volatile.Read(ref _performanceSettings);
                default:
                    return Volatile.Read(ref _defaultSettings);
            }
        }

        /// <summary>
        /// Copy, change, then publish: threads that are reading keep seeing the old, complete
        /// settings until Volatile.Write swaps the reference.
        /// </summary>
        private static void ReplaceConverter(ref JsonSerializerSettings settings, JsonConverter previous, JsonConverter converter)
        {
            var updated = CloneSettings(settings);

            // Remove old converter if exists
            if (previous != null)
                updated.Converters.Remove(previous);

            // Add new converter at position 0 for priority
            updated.Converters.Insert(0, converter);

            // The ref points to one of the three fields, so this write replaces that mode's
            // published settings.
            Volatile.Write(ref settings, updated);
        }

        /// <summary>
        /// A shallow copy: the contract resolver, the converters and the Error delegate are shared
        /// with the original, and settings not listed here, such as TypeNameHandling,
        /// ObjectCreationHandling and ConstructorHandling, go back to the library defaults in the
        /// copy.
        /// </summary>
        private static JsonSerializerSettings CloneSettings(JsonSerializerSettings original)
        {
            var clone = new JsonSerializerSettings
            {
                ContractResolver = original.ContractResolver,
                NullValueHandling = original.NullValueHandling,
                DefaultValueHandling = original.DefaultValueHandling,
                DateFormatHandling = original.DateFormatHandling,
                DateTimeZoneHandling = original.DateTimeZoneHandling,
                DateParseHandling = original.DateParseHandling,
                Formatting = original.Formatting,
                Culture = original.Culture,
                FloatParseHandling = original.FloatParseHandling,
                FloatFormatHandling = original.FloatFormatHandling,
                StringEscapeHandling = original.StringEscapeHandling,
                ReferenceLoopHandling = original.ReferenceLoopHandling,
                MaxDepth = original.MaxDepth,
                MissingMemberHandling = original.MissingMemberHandling,
                CheckAdditionalContent = original.CheckAdditionalContent,
                Error = original.Error
            };

            // Copy converters
            foreach (var converter in original.Converters)
                clone.Converters.Add(converter);

            return clone;
        }

        /// <summary>
        /// Warms the contract cache of the default resolver only. Strict mode shares that resolver
        /// through CreateDefaultSettings, but performance mode has its own resolver and stays cold.
        /// </summary>
        private void RegisterKnownTypes()
        {
            // Register all BridaRio business types for optimized serialization
            var knownTypes = new[]
            {
                // Order models
                typeof(Models.OrderRequest),
                typeof(Models.OrderResponse),
                typeof(Models.OrderListRequest),
                typeof(Models.OrderListResponse),
                typeof(Models.OrderCreateResponse),
                typeof(Models.OrderUpdateResponse),
                typeof(Models.OrderProduct),
                typeof(Models.OrderStatusUpdate),
                // Brand models
                typeof(Models.BrandRequest),
                typeof(Models.BrandResponse),
                // Generic (category alias) models
                typeof(Models.GenericRequest),
                typeof(Models.GenericResponse),
                typeof(Models.GenericListResponse),
                // Integration models
                typeof(Models.IntegrationListResponse),
                typeof(Models.IntegrationSummary),
                typeof(Models.IntegrationConfigResponse),
                typeof(Models.IntegrationExecuteResponse),
                typeof(Models.IntegrationExecuteRequest),
                // Batch execute models
                typeof(Models.BatchExecuteRequest),
                typeof(Models.BatchExecuteResult),
                typeof(Models.BatchExecuteResponse),
                // Queue admin models
                typeof(Models.QueueJobStatusResponse),
                typeof(Models.QueueMetricsResponse),
                // Ping model
                typeof(Models.PingResponse),
                // Product models
                typeof(Models.ProductRequest),
                typeof(Models.ProductResponse),
                typeof(Models.ProductListRequest),
                typeof(Models.ProductListResponse),
                typeof(Models.ProductCreateResponse),
                typeof(Models.ProductUpdateResponse),
                // Branch models
                typeof(Models.BranchRequest),
                typeof(Models.BranchResponse),
                typeof(Models.BranchListRequest),
                typeof(Models.BranchListResponse),
                typeof(Models.BranchCreateResponse),
                typeof(Models.BranchUpdateResponse),
                // SKU models
                typeof(Models.SkuRequest),
                typeof(Models.SkuResponse),
                typeof(Models.SkuListRequest),
                typeof(Models.SkuListResponse),
                typeof(Models.SkuStockUpdateRequest),
                typeof(Models.SkuCreateResponse),
                typeof(Models.SkuUpdateResponse),
                // System models
                typeof(Models.HealthResponse),
                typeof(Models.SystemHealthResponse),
                typeof(Models.SystemHealthDetails),
                // Generic models
                typeof(Models.Location),
                typeof(Models.PaginationMeta),
                typeof(Models.DaySchedule),
                typeof(Models.WorkingHours),
                typeof(Models.BranchStatus),
                // Common generic types (List<string>, Dictionary<string,object>)
                typeof(List<string>),
                typeof(Dictionary<string, object>)
            };

            // A failure on any one type is swallowed so that building the singleton never fails
            // because of a single model.
            foreach (var type in knownTypes)
            {
                try
                {
                    // Pre-compile the contract to avoid runtime overhead
                    _defaultSettings.ContractResolver?.ResolveContract(type);
                }
                catch
                {
                    // Ignore errors for types that don't need pre-optimization
                }
            }
        }

        /// <summary>
        /// Counts nothing, since the handler runs once per nesting level of one error and the outer
        /// catch counts the failed call; leaving Handled false means the exception still propagates.
        /// </summary>
        private void HandleSerializationError(object sender, ErrorEventArgs args)
        {
            // If Handled were set to true, strict errors would be swallowed silently and the
            // validation would not take effect.
            args.ErrorContext.Handled = false; // Always let the framework handle errors
        }

        /// <summary>
        /// Reads a date with an offset into a DateTime at the UTC instant it names; the base
        /// converter keeps only the offset's clock time. DateTimeOffset targets keep their offset.
        /// </summary>
        private sealed class UtcIsoDateTimeConverter : IsoDateTimeConverter
        {
            public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
            {
                var value = base.ReadJson(reader, objectType, existingValue, serializer);
                return reader.Value is DateTimeOffset offset && value is DateTime ? offset.UtcDateTime : value;
            }
        }

        /// <summary>
        /// Custom contract resolver that implements snake_case naming strategy exclusively.
        /// This resolver ensures all properties are automatically converted to snake_case
        /// without requiring individual [JsonProperty] attributes.
        /// </summary>
        private class SnakeCaseContractResolver : DefaultContractResolver
        {
            /// <summary>
            /// Resolves property names exclusively to snake_case naming strategy.
            /// This method ensures all properties are automatically converted to snake_case
            /// without requiring individual [JsonProperty] attributes.
            /// </summary>
            /// <param name="propertyName">The original property name from C# code</param>
            /// <returns>The property name converted to snake_case format</returns>
            protected override string ResolvePropertyName(string propertyName)
            {
                // Property names become snake_case even though no NamingStrategy is set; names
                // given in an explicit JsonProperty attribute are not passed through this method.
                return ConvertToSnakeCase(propertyName);
            }

            /// <summary>
            /// Converts a PascalCase or camelCase property name to snake_case format.
            /// Consecutive uppercase letters are not separated (e.g., "HTTPSResponse" becomes "httpsresponse").
            /// </summary>
            /// <param name="input">The input property name in PascalCase or camelCase</param>
            /// <returns>The converted string in snake_case format</returns>
            private static string ConvertToSnakeCase(string input)
            {
                // Null or empty names are returned unchanged.
                if (string.IsNullOrEmpty(input))
                    return input;

                // Sized for the worst case, where an underscore comes before every character.
                var sb = new StringBuilder(input.Length * 2);

                for (int i = 0; i < input.Length; i++)
                {
                    char currentChar = input[i];

                    // Only a change from non-upper to upper inserts '_': "RequestId" gives
                    // "request_id" and "HTTPSResponse" gives "httpsresponse". This differs from
                    // SnakeCaseNamingStrategy, which gives "https_response".
                    if (char.IsUpper(currentChar))
                    {
                        // Add underscore before uppercase letter, unless it's the first character
                        // or the previous character was an uppercase letter (acronym handling)
                        if (i > 0 && !char.IsUpper(input[i - 1]))
                        {
                            sb.Append('_');
                        }
                        sb.Append(char.ToLowerInvariant(currentChar));
                    }
                    else
                    {
                        sb.Append(currentChar);
                    }
                }

                // Digits and non-letters are copied as they are: "Line2Total" gives "line2_total".
                return sb.ToString();
            }
        }
    }

    /// <summary>
    /// Represents statistics about serialization operations for performance monitoring.
    /// This class provides metrics about serialization and deserialization
    /// operations, including the error rate.
    /// </summary>
    public sealed class SerializationStatistics
    {
        /// <summary>
        /// Gets or sets the total number of serialization operations performed.
        /// </summary>
        public long TotalSerializations { get; set; }

        /// <summary>
        /// Gets or sets the total number of deserialization operations performed.
        /// </summary>
        public long TotalDeserializations { get; set; }

        /// <summary>
        /// Gets or sets the total number of serialization errors that occurred.
        /// </summary>
        public long TotalErrors { get; set; }

        /// <summary>
        /// Gets the error rate as a percentage of total operations.
        /// </summary>
        public double ErrorRate => (TotalSerializations + TotalDeserializations) > 0
            ? (double)TotalErrors / (TotalSerializations + TotalDeserializations) * 100
            : 0;
    }
}
