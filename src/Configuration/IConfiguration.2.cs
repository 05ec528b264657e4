using System.Collections.Generic;

namespace BridaRio.Configuration
{
    /// <summary>
    /// Represents application configuration
    /// </summary>
    public interface IConfiguration
    {
        /// <summary>
        /// Get a configuration value by key
        /// </summary>
        string this[string key] { get; }
        
        /// <summary>
        /// Get a configuration section
        /// </summary>
        IConfigurationSection GetSection(string key);
        
        /// <summary>
        /// Get all child sections
        /// </summary>
        IEnumerable<IConfigurationSection> GetChildren();
    }
    
    /// <summary>
    /// Represents a section of configuration
    /// </summary>
    public interface IConfigurationSection : IConfiguration
    {
        /// <summary>
        /// Get the key for this section
        /// </summary>
        string Key { get; }
        
        /// <summary>
        /// Get the path to this section
        /// </summary>
        string Path { get; }
        
        /// <summary>
        /// Get or set the value of this section
        /// </summary>
        string Value { get; set; }
    }
}
