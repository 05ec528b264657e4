using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Linq;

namespace BridaRio.Configuration
{
    /// <summary>
    /// In-memory configuration implementation for .NET Framework 4.8
    /// 
    /// Key Features:
    /// - Dictionary-based backing store for fast key/value access
    /// - Support for hierarchical configuration keys (colons for nesting)
    /// - Section-based configuration navigation
    /// - Enumeration of child sections
    /// </summary>
    public sealed class InMemoryConfiguration : IConfiguration
    {
        private readonly Dictionary<string, string> _data;
        private readonly string? _path;

        /// <summary>
        /// Default constructor with empty configuration data
        /// </summary>
        public InMemoryConfiguration() : this(new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase), "")
        {
        }

        /// <summary>
        /// Internal constructor for configuration section creation
        /// </summary>
        /// <param name="data">Configuration key-value pairs</param>
        /// <param name="path">Configuration section path</param>
        private InMemoryConfiguration(Dictionary<string, string> data, string? path)
        {
            _data = data ?? throw new ArgumentNullException(nameof(data));
            // A null path becomes empty, which marks the root and means keys are used without a
            // prefix.
            _path = path ?? "";
        }

        /// <summary>
        /// Gets a configuration value by key with support for hierarchical access
        /// </summary>
        /// <param name="key">Configuration key (can contain colons for nested access)</param>
        /// <returns>Configuration value or null if not found</returns>
        public string? this[string key]
        {
            get
            {
                if (key == null) return null;

                // Build full key with section path
                var fullKey = string.IsNullOrEmpty(_path) ? key : $"{_path}:{key}";
                
                // Keys are matched without case, as GetChildren matches prefixes.
                return _data.TryGetValue(fullKey, out var value) ? value : null;
            }
        }

        /// <summary>
        /// Gets a configuration section for hierarchical access
        /// </summary>
        /// <param name="key">Section key</param>
        /// <returns>Configuration section containing section-specific values</returns>
        public IConfigurationSection GetSection(string key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));

            // Build section path with current path prefix
            var sectionPath = string.IsNullOrEmpty(_path) ? key : $"{_path}:{key}";
            
            // The section shares the same dictionary, so values set through a section are visible
            // from the root and the reverse.
            return new InMemoryConfigurationSection(_data, key, sectionPath);
        }

        /// <summary>
        /// Gets the immediate child configuration sections
        /// </summary>
        /// <returns>Collection of child configuration sections</returns>
        public IEnumerable<IConfigurationSection> GetChildren()
        {
            var prefix = string.IsNullOrEmpty(_path) ? "" : _path + ":";
            var prefixLength = prefix.Length;

            var keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            
            // At the root the prefix is empty, so every key matches and its first segment becomes
            // a child.
            foreach (var kvp in _data.Where(kvp => kvp.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            {
                var remainingKey = kvp.Key.Substring(prefixLength);
                var delimiterIndex = remainingKey.IndexOf(':');
                
                // Only the first segment after the prefix names a child; "a:b:c" under the root
                // yields "a".
                var sectionKey = delimiterIndex < 0 ? remainingKey : remainingKey.Substring(0, delimiterIndex);
                
                // The case-insensitive set yields each child name once, even when many keys, or
                // keys differing only in case, share it.
                if (!string.IsNullOrEmpty(sectionKey) && keys.Add(sectionKey))
                {
                    yield return GetSection(sectionKey);
                }
            }
        }

        /// <summary>
        /// Adds a configuration value to the in-memory collection
        /// </summary>
        /// <param name="key">Configuration key</param>
        /// <param name="value">Configuration value</param>
        public void AddInMemory(string key, string? value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            
            // Keys are stored as given, without this instance's path, so a key added here is
            // always a root-level key.
            _data[key] = value;
        }
    }

    /// <summary>
    /// Internal configuration section implementation
    /// </summary>
    internal sealed class InMemoryConfigurationSection : IConfigurationSection, IConfiguration
    {
        private readonly Dictionary<string, string> _data;

        public InMemoryConfigurationSection(Dictionary<string, string> data, string key, string path)
        {
            _data = data ?? throw new ArgumentNullException(nameof(data));
            Key = key ?? throw new ArgumentNullException(nameof(key));
            Path = path ?? throw new ArgumentNullException(nameof(path));
        }

        /// <summary>
        /// Gets the section key
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Gets the section path
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Gets or sets the section value
        /// </summary>
        public string? Value
        {
            get => _data.TryGetValue(Path, out var value) ? value : null;
            set
            {
                // Setting null removes the entry, so a null value is never stored through this
                // setter.
                if (value == null)
                {
                    _data.Remove(Path);
                }
                else
                {
                    _data[Path] = value;
                }
            }
        }

        /// <summary>
        /// Gets a nested value
        /// </summary>
        /// <param name="key">Key relative to the section</param>
        /// <returns>Configuration value or null</returns>
        public string? this[string key]
        {
            get => GetSection(key).Value;
        }

        /// <summary>
        /// Gets a nested section
        /// </summary>
        /// <param name="key">Key relative to the section</param>
        /// <returns>Configuration section containing nested values</returns>
        public IConfigurationSection GetSection(string key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));

            // Build nested section path
            var nestedPath = $"{Path}:{key}";
            
            return new InMemoryConfigurationSection(_data, key, nestedPath);
        }

        /// <summary>
        /// Gets all child sections
        /// </summary>
        /// <returns>Collection of child sections</returns>
        public IEnumerable<IConfigurationSection> GetChildren()
        {
            var prefix = Path + ":";
            var prefixLength = prefix.Length;

            var keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var kvp in _data.Where(kvp => kvp.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            {
                var remainingKey = kvp.Key.Substring(prefixLength);
                var delimiterIndex = remainingKey.IndexOf(':');
                
                var sectionKey = delimiterIndex < 0 ? remainingKey : remainingKey.Substring(0, delimiterIndex);
                
                if (!string.IsNullOrEmpty(sectionKey) && keys.Add(sectionKey))
                {
                    yield return GetSection(sectionKey);
                }
            }
        }
    }
}
