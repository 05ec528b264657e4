using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BridaRio.Converters
{
    /// <summary>
    /// JSON converter that converts null arrays to empty arrays
    /// 
    /// This converter provides:
    /// - Thread-safe converter caching using ConcurrentDictionary
    /// - Logging and performance monitoring hooks
    /// - Support for arrays and common generic collection types
    /// - Bidirectional conversion (serialization and deserialization)
    /// 
    /// Key Features:
    /// - Per-type caching of typed collection converters
    /// - Performance metrics tracking for bottleneck identification
    /// - Thread-safe counters suitable for concurrent use
    /// </summary>
    public sealed class EmptyArrayForNullConverter : JsonConverter
    {
        private readonly ConcurrentDictionary<Type, JsonConverter> _converterCache;
        private readonly IConverterLogger _logger;
        private readonly IPerformanceMonitor _performanceMonitor;
        private readonly ConverterOptions _options;

        // Performance counters
        private long _totalConversions;
        private long _nullsConverted;
        private long _errorsEncountered;

        // Generic collection type definitions this converter handles
        private static readonly HashSet<Type> _supportedGenericTypes = new HashSet<Type>
        {
            typeof(List<>),
            typeof(IList<>),
            typeof(IEnumerable<>),
            typeof(ICollection<>),
            typeof(IReadOnlyList<>),
            typeof(IReadOnlyCollection<>),
            typeof(HashSet<>),
            typeof(SortedSet<>),
            typeof(LinkedList<>),
            typeof(Queue<>),
            typeof(Stack<>)
        };

        /// <summary>
        /// Default constructor with basic configuration
        /// </summary>
        public EmptyArrayForNullConverter() : this(null, null, null)
        {
        }

        /// <summary>
        /// Constructor with dependency injection for enhanced functionality
        /// </summary>
        /// <param name="logger">Logger implementation</param>
        /// <param name="performanceMonitor">Performance monitoring implementation</param>
        /// <param name="options">Converter configuration options</param>
        public EmptyArrayForNullConverter(
            IConverterLogger logger, 
            IPerformanceMonitor performanceMonitor,
            ConverterOptions options)
        {
            _logger = logger ?? new NullConverterLogger();
            _performanceMonitor = performanceMonitor ?? new NullPerformanceMonitor();
            _options = options ?? new ConverterOptions();
            
            // Initialize thread-safe converter cache
            _converterCache = new ConcurrentDictionary<Type, JsonConverter>(
                Environment.ProcessorCount * 2, // Concurrency level
                _options.MaxCacheSize); // Initial capacity
                
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug("EmptyArrayForNullConverter initialized with cache size: {0}", _options.MaxCacheSize);
            }
        }

        /// <summary>
        /// Determines if this converter can read JSON (convert from JSON to .NET type)
        /// </summary>
        public override bool CanRead => _options.EnableDeserialization;

        /// <summary>
        /// Determines if this converter can write JSON (convert from .NET type to JSON)
        /// </summary>
        public override bool CanWrite => true;

        /// <summary>
        /// Determines if this converter can handle the specified type
        /// </summary>
        /// <param name="objectType">Type to check for conversion capability</param>
        /// <returns>True if this converter can handle the type</returns>
        public override bool CanConvert(Type objectType)
        {
            // Don't convert JToken types or IDictionary types
            if (typeof(JToken).IsAssignableFrom(objectType) || typeof(IDictionary).IsAssignableFrom(objectType))
            {
                return false;
            }

            try
            {
                // Check if type is array or enumerable (but not string)
                if (objectType.IsArray)
                {
                    return true;
                }

                // A generic type outside the supported set returns false here even if it is
                // enumerable; the IEnumerable check below only applies to non-generic types.
                if (objectType.IsGenericType)
                {
                    var genericTypeDefinition = objectType.GetGenericTypeDefinition();
                    return _supportedGenericTypes.Contains(genericTypeDefinition);
                }

                // String implements IEnumerable of char and would otherwise be written as an array
                // of characters.
                return typeof(IEnumerable).IsAssignableFrom(objectType) && objectType != typeof(string);
            }
            catch (Exception ex)
            {
                _logger.Warning("Error checking type compatibility for {0}: {1}", objectType?.Name, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads JSON and converts to specified type
        /// 
        /// This method provides:
        /// - Null to empty collection conversion for arrays
        /// - Type-specific handling through cached typed converters
        /// - Error handling with empty collection fallback
        /// - Performance metrics collection
        /// </summary>
        /// <param name="reader">JSON reader</param>
        /// <param name="objectType">Target type</param>
        /// <param name="existingValue">Existing value (if any)</param>
        /// <param name="serializer">JSON serializer</param>
        /// <returns>Converted value</returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (!_options.EnableDeserialization)
            {
                throw new NotSupportedException("Deserialization is disabled for this converter");
            }

            // Counted before any branch, so a read that fails still counts as a conversion in the
            // rate.
            Interlocked.Increment(ref _totalConversions);
            // The depth of the value's first token, so a failed read can move past the rest of it.
            var depth = reader.Depth;
            
            try
            {
                // Handle null value
                if (reader.TokenType == JsonToken.Null)
                {
                    // When DeserializeNullAsEmpty is off, a JSON null stays null and is not
                    // counted in NullsConverted.
                    if (!_options.DeserializeNullAsEmpty)
                    {
                        return null;
                    }
                    
                    Interlocked.Increment(ref _nullsConverted);
                    return CreateEmptyCollection(objectType);
                }

                // Ensure we're dealing with an array
                if (reader.TokenType != JsonToken.StartArray)
                {
                    throw new JsonSerializationException(
                        $"Expected array but got {reader.TokenType} for type {objectType.Name}");
                }

                // Let typed converters handle the actual conversion if available
                var typedConverter = GetOrCreateConverter(objectType);
                // The typed converter is consulted only after the StartArray check, so its own
                // null and non-array branches are not reached from this path.
                if (typedConverter != null && typedConverter != this)
                {
                    // Delegated reads skip the nulls counter and the fallback below only if they
                    // throw; a non-null result is returned as is.
                    return typedConverter.ReadJson(reader, objectType, existingValue, serializer);
                }

                // Fallback to default collection handling
                return ReadArrayDefault(reader, objectType, serializer);
            }
            catch (Exception ex)
            {
                // Every failure, including the non-array token error above, lands here and counts
                // toward ErrorsEncountered.
                RecordError(ex, "ReadJson", objectType);
                
                // Rethrowing with a bare throw keeps the original stack trace for callers that opt
                // into errors.
                if (_options.ThrowOnDeserializationError)
                {
                    throw;
                }

                // The rest of the value is skipped, so the reader ends on its last token and the
                // properties after it are read as they stand.
                while (reader.Depth > depth && reader.Read())
                {
                }
                reader.Skip();
                
                // Return empty collection as fallback
                return CreateEmptyCollection(objectType);
            }
        }

        /// <summary>
        /// Writes .NET object to JSON with empty array conversion for null values
        /// </summary>
        /// <param name="writer">JSON writer</param>
        /// <param name="value">Value to write</param>
        /// <param name="serializer">JSON serializer</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writes are counted in the same total as reads, so ConversionRate mixes both
            // directions.
            Interlocked.Increment(ref _totalConversions);
            
            try
            {
                // Core conversion: null becomes empty array
                if (value == null)
                {
                    Interlocked.Increment(ref _nullsConverted);
                    writer.WriteStartArray();
                    writer.WriteEndArray();
                    
                    if (_logger.IsDebugEnabled)
                    {
                        _logger.Debug("Converted null to empty array");
                    }
                    
                    RecordPerformance("NullToEmpty");
                    return;
                }

                // Handle enumerable types
                if (!(value is IEnumerable enumerable))
                {
                    throw new JsonSerializationException(
                        $"Value of type {value.GetType().Name} is not enumerable");
                }

                // The items are written to a token first, so an item that fails leaves no unfinished
                // array behind for the fallback below.
                var buffer = new JTokenWriter();
                WriteArray(buffer, enumerable, serializer);
                buffer.Token.WriteTo(writer);
            }
            catch (Exception ex)
            {
                RecordError(ex, "WriteJson", value?.GetType());
                
                if (_options.ThrowOnSerializationError)
                {
                    throw;
                }
                
                // Fallback: write empty array
                writer.WriteStartArray();
                writer.WriteEndArray();
            }
        }

        /// <summary>
        /// Gets performance statistics for monitoring and optimization
        /// </summary>
        /// <returns>Performance statistics</returns>
        public ConverterStatistics GetStatistics()
        {
            return new ConverterStatistics
            {
                TotalConversions = Interlocked.Read(ref _totalConversions),
                NullsConverted = Interlocked.Read(ref _nullsConverted),
                ErrorsEncountered = Interlocked.Read(ref _errorsEncountered),
                CacheSize = _converterCache.Count,
                ConversionRate = CalculateConversionRate()
            };
        }

        #region Private Implementation Methods

        /// <summary>
        /// Default array reading implementation for when typed converters are not available
        /// </summary>
        private object ReadArrayDefault(JsonReader reader, Type objectType, JsonSerializer serializer)
        {
            // Determine element type
            var elementType = GetElementType(objectType);
            // Elements are collected into List<T> first because the final length and target type
            // are known only after reading.
            var listType = typeof(List<>).MakeGenericType(elementType);
            var newList = Activator.CreateInstance(listType) as IList;

            // Read array elements
            while (reader.Read())
            {
                // Reading starts at StartArray; the loop stops at EndArray and leaves the reader
                // there as the serializer expects.
                if (reader.TokenType == JsonToken.EndArray)
                {
                    break;
                }
                
                var element = serializer.Deserialize(reader, elementType);
                newList?.Add(element);
            }

            // Convert to target type if needed
            if (objectType.IsArray && newList != null)
            {
                var array = Array.CreateInstance(elementType, newList.Count);
                newList.CopyTo(array, 0);
                return array;
            }

            // Covers List<T> itself and the interfaces it implements, such as IEnumerable<T> or
            // IReadOnlyList<T>.
            if (objectType == listType || objectType.IsAssignableFrom(listType))
            {
                return newList;
            }

            return ConvertToTargetType(newList, objectType, elementType);
        }

        /// <summary>
        /// Array writing implementation with null element handling and performance tracking
        /// 
        /// This implementation provides:
        /// - Arrays containing null elements properly serialize those null elements
        /// - Each element is written through serializer.Serialize
        /// - A warning for collections exceeding the configured size
        /// - Optional timing of the write operation
        /// </summary>
        private void WriteArray(JsonWriter writer, IEnumerable enumerable, JsonSerializer serializer)
        {
            writer.WriteStartArray();
            
            var count = 0;
            // Performance optimization: Only track stopwatch if performance tracking is enabled
            var stopwatch = _options.EnablePerformanceTracking ? Stopwatch.StartNew() : null;
            
            // Serialize each element, preserving null values
            foreach (var item in enumerable)
            {
                // Elements go through the serializer, so null elements are written as JSON null
                // and element converters still apply.
                serializer.Serialize(writer, item);
                count++;
                
                // Performance monitoring: Warn about very large collections that might impact performance
                if (_options.MaxItemsBeforeWarning > 0 && count > _options.MaxItemsBeforeWarning)
                {
                    _logger.Warning("Large collection detected: {0} items", count);
                }
            }
            
            writer.WriteEndArray();
            
            // Performance monitoring: Record serialization metrics if enabled
            if (stopwatch != null)
            {
                stopwatch.Stop();
                RecordPerformance("WriteArray", count, stopwatch.ElapsedMilliseconds);
            }
        }

        /// <summary>
        /// Creates empty collection of appropriate type
        /// </summary>
        private object CreateEmptyCollection(Type collectionType)
        {
            try
            {
                // Handle array types
                if (collectionType.IsArray)
                {
                    var elementType = collectionType.GetElementType();
                    if (elementType != null)
                    {
                        return Array.CreateInstance(elementType, 0);
                    }
                }

                // Handle constructible collection types
                if (!collectionType.IsInterface && !collectionType.IsAbstract)
                {
                    return Activator.CreateInstance(collectionType);
                }

                // Default to List<T> for interfaces and abstract types
                var listElementType = GetElementType(collectionType);
                return Activator.CreateInstance(typeof(List<>).MakeGenericType(listElementType));
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to create empty collection for type {0}: {1}", collectionType.Name, ex.Message);
                // The fallback is an object array whatever the requested type, so assigning it to
                // a typed property can fail later.
                return Array.Empty<object>(); // Fallback
            }
        }

        /// <summary>
        /// Converts list to target type with error handling
        /// </summary>
        private object ConvertToTargetType(IList sourceList, Type targetType, Type elementType)
        {
            try
            {
                // Handle specific collection types
                if (targetType.IsGenericType)
                {
                    var genericTypeDef = targetType.GetGenericTypeDefinition();
                    
                    // Sets are filled one item at a time through reflected Add, so duplicates in
                    // the JSON are dropped silently.
                    if (genericTypeDef == typeof(HashSet<>))
                    {
                        var hashSetType = typeof(HashSet<>).MakeGenericType(elementType);
                        var hashSet = Activator.CreateInstance(hashSetType);
                        var addMethod = hashSetType.GetMethod("Add");
                        foreach (var item in sourceList)
                        {
                            addMethod?.Invoke(hashSet, new[] { item });
                        }
                        return hashSet;
                    }
                    
                    if (genericTypeDef == typeof(SortedSet<>))
                    {
                        var sortedSetType = typeof(SortedSet<>).MakeGenericType(elementType);
                        var sortedSet = Activator.CreateInstance(sortedSetType);
                        var addMethod = sortedSetType.GetMethod("Add");
                        foreach (var item in sourceList)
                        {
                            addMethod?.Invoke(sortedSet, new[] { item });
                        }
                        return sortedSet;
                    }
                }

                // A stack is written top first and its constructor pushes in order, so the items
                // are reversed first to keep the top where the JSON put it.
                if (targetType == typeof(Stack) || targetType.IsGenericType && targetType.GetGenericTypeDefinition() == typeof(Stack<>))
                {
                    ArrayList.Adapter(sourceList).Reverse();
                }

                // Try constructor with IEnumerable<T>
                var constructorTypes = new[] { typeof(IEnumerable<>).MakeGenericType(elementType) };
                // Queue, Stack and LinkedList have constructors taking IEnumerable of T, so they
                // are built here; non-generic ones such as ArrayList take an ICollection.
                var constructor = targetType.GetConstructor(constructorTypes) ?? targetType.GetConstructor(new[] { typeof(ICollection) });
                
                if (constructor != null)
                {
                    return constructor.Invoke(new object[] { sourceList });
                }

                // Fallback to returning the list itself
                return sourceList;
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to convert to target type {0}: {1}", targetType.Name, ex.Message);
                return sourceList; // Fallback to source list
            }
        }

        /// <summary>
        /// Gets element type from collection type
        /// </summary>
        private static Type GetElementType(Type collectionType)
        {
            if (collectionType.IsArray)
            {
                return collectionType.GetElementType();
            }

            if (collectionType.IsGenericType)
            {
                var genericArgs = collectionType.GetGenericArguments();
                if (genericArgs.Length > 0)
                {
                    // Only the first type argument is used, which is the element type for every
                    // supported generic collection.
                    return genericArgs[0];
                }
            }

            // Try to find IEnumerable<T> in interfaces
            var enumerableInterface = collectionType.GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
                
            // Non-generic collections with no IEnumerable of T interface fall back to object
            // elements.
            return enumerableInterface?.GetGenericArguments()[0] ?? typeof(object);
        }

        /// <summary>
        /// Gets or creates a cached converter for specific type
        /// </summary>
        private JsonConverter GetOrCreateConverter(Type objectType)
        {
            // GetOrAdd may run the factory more than once when two threads race on the same type;
            // only one result is stored, so the factory must have no side effects beyond logging.
            return _converterCache.GetOrAdd(objectType, type =>
            {
                try
                {
                    var elementType = GetElementType(type);
                    return (JsonConverter)Activator.CreateInstance(
                        typeof(TypedCollectionConverter<>).MakeGenericType(elementType), this);
                }
                catch (Exception ex)
                {
                    _logger.Warning("Failed to create typed converter for {0}: {1}", type.Name, ex.Message);
                    // A null result is cached too, so a type whose typed converter failed once
                    // falls back to ReadArrayDefault on every later read without retrying.
                    return null;
                }
            });
        }

        /// <summary>
        /// Records performance metrics
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RecordPerformance(string operation, int itemCount = 0, long elapsedMs = 0)
        {
            _performanceMonitor?.RecordOperation(operation, itemCount, elapsedMs);
        }

        /// <summary>
        /// Records error and performance metrics
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RecordError(Exception ex, string operation, Type targetType)
        {
            Interlocked.Increment(ref _errorsEncountered);
            _logger.Error("Error in {0} for type {1}: {2}", operation, targetType?.Name ?? "unknown", ex.Message);
            _performanceMonitor?.RecordError(operation, ex);
        }

        /// <summary>
        /// Calculates conversion rate statistics
        /// </summary>
        private double CalculateConversionRate()
        {
            var total = Interlocked.Read(ref _totalConversions);
            var nulls = Interlocked.Read(ref _nullsConverted);
            // Percentage of all conversions that were nulls turned empty; for example 25 nulls out
            // of 200 conversions gives 12.5. Zero conversions gives 0 rather than dividing by
            // zero.
            return total > 0 ? (double)nulls / total * 100.0 : 0.0;
        }

        #endregion

        #region Enhanced Logging and Performance Interfaces

        /// <summary>
        /// Logger interface used by the converter
        /// </summary>
        public interface IConverterLogger
        {
            /// <summary>
            /// Gets whether debug logging is enabled
            /// </summary>
            bool IsDebugEnabled { get; }
            
            /// <summary>
            /// Logs debug information
            /// </summary>
            void Debug(string format, params object[] args);
            
            /// <summary>
            /// Logs warning information
            /// </summary>
            void Warning(string format, params object[] args);
            
            /// <summary>
            /// Logs error information
            /// </summary>
            void Error(string format, params object[] args);
        }

        /// <summary>
        /// Performance monitoring interface for bottleneck identification
        /// </summary>
        public interface IPerformanceMonitor
        {
            /// <summary>
            /// Records operation performance metrics
            /// </summary>
            void RecordOperation(string operation, int itemCount, long elapsedMs);
            
            /// <summary>
            /// Records error metrics
            /// </summary>
            void RecordError(string operation, Exception error);
        }

        #endregion

        #region Configuration and Options

        /// <summary>
        /// Configuration options for the converter
        /// </summary>
        public sealed class ConverterOptions
        {
            /// <summary>
            /// Gets or sets whether to throw exceptions on serialization errors
            /// </summary>
            public bool ThrowOnSerializationError { get; set; } = false;
            
            /// <summary>
            /// Gets or sets whether to throw exceptions on deserialization errors
            /// </summary>
            public bool ThrowOnDeserializationError { get; set; } = false;
            
            /// <summary>
            /// Gets or sets whether deserialization is enabled
            /// </summary>
            public bool EnableDeserialization { get; set; } = true;
            
            /// <summary>
            /// Gets or sets whether to deserialize null as empty collection
            /// </summary>
            public bool DeserializeNullAsEmpty { get; set; } = true;
            
            /// <summary>
            /// Gets or sets whether performance tracking is enabled
            /// </summary>
            public bool EnablePerformanceTracking { get; set; } = true;
            
            /// <summary>
            /// Gets or sets the initial converter cache capacity
            /// </summary>
            public int MaxCacheSize { get; set; } = 1000;
            
            /// <summary>
            /// Gets or sets maximum items before warning for large collections
            /// </summary>
            public int MaxItemsBeforeWarning { get; set; } = 10000;
        }

        /// <summary>
        /// Performance statistics for monitoring
        /// </summary>
        public sealed class ConverterStatistics
        {
            /// <summary>
            /// Gets or sets total number of conversions performed
            /// </summary>
            public long TotalConversions { get; set; }
            
            /// <summary>
            /// Gets or sets number of null values converted to empty arrays
            /// </summary>
            public long NullsConverted { get; set; }
            
            /// <summary>
            /// Gets or sets number of errors encountered
            /// </summary>
            public long ErrorsEncountered { get; set; }
            
            /// <summary>
            /// Gets or sets current cache size
            /// </summary>
            public int CacheSize { get; set; }
            
            /// <summary>
            /// Gets or sets conversion rate as percentage of total conversions that were nulls
            /// </summary>
            public double ConversionRate { get; set; }
            
            /// <summary>
            /// Formats statistics for logging
            /// </summary>
            public override string ToString()
            {
                return $"Conversions: {TotalConversions}, Nulls: {NullsConverted} ({ConversionRate:F2}%), " +
                       $"Errors: {ErrorsEncountered}, Cache: {CacheSize}";
            }
        }

        #endregion

        #region Nested Converter for Typed Collections

        /// <summary>
        /// Type-specific collection converter for known element types
        /// </summary>
        private sealed class TypedCollectionConverter<T> : JsonConverter
        {
            private readonly EmptyArrayForNullConverter _parent;

            public TypedCollectionConverter(EmptyArrayForNullConverter parent)
            {
                _parent = parent;
            }

            public override bool CanConvert(Type objectType)
            {
                return typeof(IEnumerable<T>).IsAssignableFrom(objectType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    if (!_parent._options.DeserializeNullAsEmpty)
                    {
                        return null;
                    }
                    // A List of T is returned for any target type, including arrays, unlike the
                    // parent's CreateEmptyCollection.
                    return new List<T>();
                }

                var list = new List<T>();
                if (reader.TokenType != JsonToken.StartArray)
                {
                    // A token that is neither null nor an array yields an empty list instead of an
                    // error.
                    return list;
                }

                while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                {
                    var item = serializer.Deserialize<T>(reader);
                    list.Add(item);
                }

                if (objectType.IsArray)
                {
                    return list.ToArray();
                }
                return objectType.IsAssignableFrom(typeof(List<T>))
                    ? list
                    : _parent.ConvertToTargetType(list, objectType, typeof(T));
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                // A value that is not an IEnumerable of T is written as an empty array rather than
                // failing.
                if (!(value is IEnumerable<T> enumerable))
                {
                    writer.WriteStartArray();
                    writer.WriteEndArray();
                    return;
                }

                writer.WriteStartArray();
                foreach (var item in enumerable)
                {
                    // Passing typeof(T) makes the serializer use the declared element type for
                    // each item.
                    serializer.Serialize(writer, item, typeof(T));
                }
                writer.WriteEndArray();
            }
        }

        #endregion

        #region Null Implementations

        private sealed class NullConverterLogger : IConverterLogger
        {
            public bool IsDebugEnabled => false;
            public void Debug(string format, params object[] args) { }
            public void Warning(string format, params object[] args) { }
            public void Error(string format, params object[] args) { }
        }

        private sealed class NullPerformanceMonitor : IPerformanceMonitor
        {
            public void RecordOperation(string operation, int itemCount, long elapsedMs) { }
            public void RecordError(string operation, Exception error) { }
        }

        #endregion
    }
}
