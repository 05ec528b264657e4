namespace BridaRio.Configuration;

using System.Collections.Generic;

/// <summary>
/// A read-only key/value configuration store. Structurally compatible with
/// Microsoft.Extensions.Configuration.IConfiguration while avoiding the dependency.
/// </summary>
public interface IConfiguration
{
    /// <summary>
    /// The result is nullable, so callers must handle a key with no value.
    /// </summary>
    string? this[string key] { get; }
    IConfigurationSection GetSection(string key);
    IEnumerable<IConfigurationSection> GetChildren();
}

/// <summary>
/// A section within an <see cref="IConfiguration"/> hierarchy.
/// </summary>
public interface IConfigurationSection : IConfiguration
{
    string Key { get; }
    string Path { get; }
    /// <summary>
    /// Value is settable on a section, while the indexer is get-only.
    /// </summary>
    string? Value { get; set; }
}
