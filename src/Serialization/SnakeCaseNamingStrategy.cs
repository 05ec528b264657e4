using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Threading;

namespace BridaRio.Serialization
{
    /// <summary>
    /// Custom naming strategy that converts PascalCase or camelCase property names to snake_case format.
    /// This strategy is designed to maintain consistency with the BridaRio API standards and eliminate
    /// the need for manual [JsonProperty] attributes on every model property.
    /// 
    /// Features:
    /// - Converts PascalCase to snake_case (e.g., "RequestId" becomes "request_id")
    /// - Handles acronyms properly (e.g., "HTTPSResponse" becomes "https_response")
    /// - Supports both camelCase and PascalCase source properties
    /// - Thread-safe with caching for optimal performance
    /// - Performance monitoring integration
    /// </summary>
    public sealed class SnakeCaseNamingStrategy : NamingStrategy
    {
        /// <summary>
        /// Keys compare by ordinal, so names that differ only in case are cached separately.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _nameCache;
        private readonly IPerformanceMonitor _performanceMonitor;
        /// <summary>
        /// These counters live per instance; the counts from different instances are never added
        /// together.
        /// </summary>
        private long _totalConversions;
        private long _cacheHits;
        private long _cacheMisses;

        // Cache size limit
        private const int MaxCacheSize = 10000;

        /// <summary>
        /// Initializes a new instance of the <see cref="SnakeCaseNamingStrategy"/> class.
        /// </summary>
        public SnakeCaseNamingStrategy() : this(null) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SnakeCaseNamingStrategy"/> class with performance monitoring.
        /// </summary>
        /// <param name="performanceMonitor">Optional performance monitor for collecting metrics</param>
        public SnakeCaseNamingStrategy(IPerformanceMonitor performanceMonitor)
        {
            // The concurrency level is twice the processor count, and MaxCacheSize is only the
            // initial capacity, not a bound; the bound is enforced in ResolvePropertyName.
            _nameCache = new ConcurrentDictionary<string, string>(
                Environment.ProcessorCount * 2,
                MaxCacheSize,
                StringComparer.Ordinal);
            _performanceMonitor = performanceMonitor;

            // Ensure that the naming strategy is applied to all properties
            ProcessDictionaryKeys = true;
            // ProcessDictionaryKeys set to true means that Dictionary<string, object> keys are
            // renamed too, so "UserId" as a key is written as "user_id".
            ProcessExtensionDataNames = true;

            // Also apply to serialized property names
            OverrideSpecifiedNames = true;
        }

        /// <summary>
        /// Resolves the property name by converting it to snake_case format.
        /// This method includes caching for frequently used property names to improve performance.
        /// </summary>
        /// <param name="name">The original property name from the C# model</param>
        /// <returns>The property name converted to snake_case format</returns>
        protected override string ResolvePropertyName(string name)
        {
            // Null and empty names skip the cache and are not counted as hits or misses.
            if (string.IsNullOrEmpty(name))
                return name;

            // Check cache first
            if (_nameCache.TryGetValue(name, out var cachedName))
            {
                // A hit does not increase TotalConversions, so conversions equal the misses only
                // while no conversion fails.
                RecordCacheHit();
                return cachedName;
            }

            // Convert and cache result
            var result = ConvertNameInternal(name);

            // Cache only if input is reasonable size to avoid memory bloat
            if (name.Length <= 100) // Reasonable property name length
            {
                // Check cache size limit
                if (_nameCache.Count < MaxCacheSize)
                {
                    // The Count check and TryAdd are not atomic, so under contention the cache can
                    // end up slightly larger than MaxCacheSize; TryAdd losing to another thread
                    // only drops a duplicate result.
                    _nameCache.TryAdd(name, result);
                }
                else
                {
                    // Record cache overflow for monitoring
                    _performanceMonitor?.RecordEvent("CacheOverflow", MaxCacheSize);
                }
            }

            // Names longer than 100 characters are converted on every call and are counted as
            // misses each time.
            RecordCacheMiss();
            return result;
        }

        /// <summary>
        /// Gets naming strategy statistics for monitoring.
        /// </summary>
        /// <returns>Statistics about naming strategy performance</returns>
        public NamingStrategyStatistics GetStatistics()
        {
            // The reads are separate, so the hit rate and the counts may come from slightly
            // different moments.
            return new NamingStrategyStatistics
            {
                TotalConversions = Interlocked.Read(ref _totalConversions),
                CacheHits = Interlocked.Read(ref _cacheHits),
                CacheMisses = Interlocked.Read(ref _cacheMisses),
                CacheSize = _nameCache.Count,
                CacheHitRate = CalculateCacheHitRate()
            };
        }

        /// <summary>
        /// Clears the property name cache.
        /// Primarily used for testing or memory management scenarios.
        /// </summary>
        public void ClearCache()
        {
            // Only the cache is emptied; the hit, miss and conversion counters keep their totals.
            _nameCache.Clear();
            // Count is read after Clear, so this usually reports 0 rather than the number of
            // entries removed.
            _performanceMonitor?.RecordEvent("CacheCleared", _nameCache.Count);
        }

        /// <summary>
        /// Internal method to convert property name to snake_case format.
        /// This method handles complex scenarios including acronyms and mixed naming patterns.
        /// </summary>
        /// <param name="name">The property name to convert</param>
        /// <returns>The property name in snake_case format</returns>
        private string ConvertNameInternal(string name)
        {
            // Counted before the conversion, so a conversion that falls back to lowercase is still
            // counted.
            Interlocked.Increment(ref _totalConversions);

            // Pre-size the builder to leave room for underscores
            var estimatedLength = name.Length * 2; // Estimate for underscores
            // Sized for the worst case, where an underscore comes before every character.
            var sb = new StringBuilder(estimatedLength);

            try
            {
                for (int i = 0; i < name.Length; i++)
                {
                    var currentChar = name[i];

                    if (char.IsUpper(currentChar))
                    {
                        // Determine if we need to add an underscore before this uppercase letter
                        if (ShouldInsertUnderscore(name, i))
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

                return sb.ToString();
            }
            catch (Exception ex)
            {
                // A failure produces the lowercase name with no underscores, for example "UserId"
                // gives "userid", and that result is still cached by the caller.
                _performanceMonitor?.RecordError("ConversionError", ex);
                // Fallback to simple ToLower for critical failure scenarios
                return name.ToLowerInvariant();
            }
        }

        /// <summary>
        /// Determines whether an underscore should be inserted before the current uppercase letter.
        /// This method handles complex scenarios including acronyms and consecutive uppercase letters.
        /// </summary>
        /// <param name="name">The original property name</param>
        /// <param name="currentIndex">Index of the current uppercase letter being processed</param>
        /// <returns>True if an underscore should be inserted before the current character</returns>
        private static bool ShouldInsertUnderscore(string name, int currentIndex)
        {
            // Don't insert underscore at the beginning of the string
            if (currentIndex == 0)
                return false;

            // Only called for uppercase characters, so currentChar is always upper here.
            var currentChar = name[currentIndex];
            var prevChar = name[currentIndex - 1];

            // Don't insert underscore if previous character is already an underscore
            if (prevChar == '_')
                return false;

            // Don't insert underscore if previous character is a digit
            if (char.IsDigit(prevChar))
                return false;

            // Insert underscore if previous character is lowercase
            // This handles cases like "userId" -> "user_id"
            if (char.IsLower(prevChar))
                return true;

            // Handle acronyms: don't insert underscore if previous is uppercase
            // and current is the last uppercase in a sequence followed by a lowercase
            // This handles cases like "HTTPSResponse" -> "https_response"
            if (char.IsUpper(prevChar))
            {
                // Look ahead to see if this is the start of a new word after an acronym
                if (currentIndex < name.Length - 1)
                {
                    // In a run of capitals, the last one starts a new word only if a lowercase
                    // letter follows: "HTTPSResponse" breaks before 'R', giving "https_response",
                    // and "HTTPS" stays "https".
                    var nextChar = name[currentIndex + 1];
                    return char.IsLower(nextChar);
                }

                // If current is the last character and previous was uppercase, don't insert underscore
                // This handles cases like "HTTPS" -> "https"
                return false;
            }

            // Reached when the previous character is neither a letter with case nor '_' nor a
            // digit, for example '-' or '.'; no underscore is added.
            return false;
        }

        /// <summary>
        /// Calculates cache hit rate as a percentage.
        /// </summary>
        /// <returns>Cache hit rate as percentage (0-100)</returns>
        private double CalculateCacheHitRate()
        {
            // Returns 0 when nothing has been looked up yet, which avoids dividing by zero.
            var hits = Interlocked.Read(ref _cacheHits);
            var misses = Interlocked.Read(ref _cacheMisses);
            var total = hits + misses;

            // Example: 3 hits and 1 miss give 3 / 4 * 100 = 75.
            return total > 0 ? (double)hits / total * 100 : 0;
        }

        /// <summary>
        /// Records a cache hit for monitoring.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RecordCacheHit()
        {
            Interlocked.Increment(ref _cacheHits);
            _performanceMonitor?.IncrementCounter("CacheHit");
        }

        /// <summary>
        /// Records a cache miss for monitoring.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RecordCacheMiss()
        {
            Interlocked.Increment(ref _cacheMisses);
            _performanceMonitor?.IncrementCounter("CacheMiss");
        }

        /// <summary>
        /// Statistics for naming strategy performance monitoring.
        /// </summary>
        public sealed class NamingStrategyStatistics
        {
            /// <summary>
            /// Total number of property name conversions performed.
            /// </summary>
            public long TotalConversions { get; set; }

            /// <summary>
            /// Number of cache hits for property name lookups.
            /// </summary>
            public long CacheHits { get; set; }

            /// <summary>
            /// Number of cache misses for property name lookups.
            /// </summary>
            public long CacheMisses { get; set; }

            /// <summary>
            /// Current number of entries in the cache.
            /// </summary>
            public int CacheSize { get; set; }

            /// <summary>
            /// Hit rate percentage for cache lookups.
            /// </summary>
            public double CacheHitRate { get; set; }

            /// <summary>
            /// Returns a human-readable representation of the statistics.
            /// </summary>
            public override string ToString()
            {
                // The invariant culture keeps the decimal point as '.' whatever the thread culture
                // is.
                return string.Format(CultureInfo.InvariantCulture,
                    "Conversions: {0}, Cache Hits: {1}, Cache Misses: {2}, Hit Rate: {3:F2}%, Cache Size: {4}",
                    TotalConversions, CacheHits, CacheMisses, CacheHitRate, CacheSize);
            }
        }

        /// <summary>
        /// Performance monitoring interface for naming strategy operations.
        /// </summary>
        public interface IPerformanceMonitor
        {
            /// <summary>
            /// Every member of the interface is called while property names are being resolved, so
            /// implementations must be thread-safe and must not throw; an exception would bubble
            /// out of serialization.
            /// </summary>
            void RecordEvent(string eventName, object data);
            void RecordError(string errorType, Exception exception);
            void IncrementCounter(string counterName);
        }
    }

    /// <summary>
    /// Factory for creating SnakeCaseNamingStrategy instances with different configurations.
    /// </summary>
    public static class SnakeCaseNamingStrategyFactory
    {
        /// <summary>
        /// Lazy-initialized singleton instance of the naming strategy.
        /// Thread-safe initialization using .NET Lazy&lt;T&gt; pattern.
        /// </summary>
        private static readonly Lazy<SnakeCaseNamingStrategy> _defaultInstance =
            new Lazy<SnakeCaseNamingStrategy>(() => new SnakeCaseNamingStrategy(), LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Gets the singleton instance of the naming strategy.
        /// </summary>
        public static SnakeCaseNamingStrategy Default => _defaultInstance.Value;

        /// <summary>
        /// Creates a new SnakeCaseNamingStrategy with custom performance monitoring.
        /// </summary>
        /// <param name="monitor">Performance monitor to use</param>
        /// <returns>New performance-aware naming strategy instance</returns>
        public static SnakeCaseNamingStrategy CreateWithMonitoring(SnakeCaseNamingStrategy.IPerformanceMonitor monitor)
        {
            // Null is rejected here, although the constructor itself accepts null and then turns
            // monitoring off.
            if (monitor == null)
                throw new ArgumentNullException(nameof(monitor));

            // Each call returns a new instance with its own cache and counters, separate from
            // Default.
            return new SnakeCaseNamingStrategy(monitor);
        }

        /// <summary>
        /// Creates a Newtonsoft.Json contract resolver with snake_case naming strategy.
        /// </summary>
        /// <returns>A DefaultContractResolver configured with SnakeCaseNamingStrategy</returns>
        public static IContractResolver CreateContractResolver()
        {
            // Every resolver created here shares the single Default strategy, and so shares its
            // cache and statistics.
            return new DefaultContractResolver
            {
                NamingStrategy = Default
            };
        }
    }
}
