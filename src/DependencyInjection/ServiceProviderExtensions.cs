/*
 * Generic helpers for any IServiceProvider. Each rejects a null provider and casts the
 * GetService(Type) result with as, so an object of the wrong type counts as absent.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BridaRio.Exceptions;

namespace BridaRio.DependencyInjection;

public static class ServiceProviderExtensions
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T GetRequiredService<T>(this IServiceProvider serviceProvider) where T : class
    {
        if (serviceProvider is null) throw new ArgumentNullException(nameof(serviceProvider));
        
        var service = serviceProvider.GetService(typeof(T)) as T;
        if (service is null)
        {
            throw new InvalidOperationException($"Unable to resolve service for type '{typeof(T)}'");
        }
        return service;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T? GetService<T>(this IServiceProvider serviceProvider) where T : class
    {
        if (serviceProvider is null) throw new ArgumentNullException(nameof(serviceProvider));
        return serviceProvider.GetService(typeof(T)) as T;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IEnumerable<T> GetServices<T>(this IServiceProvider serviceProvider) where T : class
    {
        if (serviceProvider is null) throw new ArgumentNullException(nameof(serviceProvider));
        
        // Relies on the provider answering IEnumerable<T>. ServiceProvider builds that sequence
        // even when it is unregistered; a provider that returns null instead yields the empty
        // array.
        var services = serviceProvider.GetService(typeof(IEnumerable<T>)) as IEnumerable<T>;
        return services ?? Array.Empty<T>();
    }
}
