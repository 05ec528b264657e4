namespace BridaRio.DependencyInjection;

using System;
using System.Collections.Generic;

/// <summary>
/// The members have explicit byte values, so keep them stable when adding lifetimes.
/// </summary>
public enum ServiceLifetime : byte
{
    Singleton = 0,
    Scoped = 1,
    Transient = 2
}

/// <summary>
/// Minimal collection of service descriptors with a provider factory.
/// </summary>
public interface IServiceCollection : IList<ServiceDescriptor>
{
    IServiceProvider BuildServiceProvider(ServiceProviderOptions? options = null);
}
