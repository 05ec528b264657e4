using System;
using System.Runtime.CompilerServices;
using BridaRio.DependencyInjection;

namespace BridaRio.Hosting;

/// <summary>
/// Each call appends a descriptor and does not check for an existing registration of the same
/// service type.
/// </summary>
public static class ServiceCollectionExtensions
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IServiceCollection AddSingleton<TService>(this IServiceCollection services)
        where TService : class
    {
        if (services is null) throw new ArgumentNullException(nameof(services));

        // The implementation type is the service type itself, so the class must be constructible
        // by the container.
        services.Add(new ServiceDescriptor(typeof(TService), typeof(TService), ServiceLifetime.Singleton));
        return services;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IServiceCollection AddSingleton<TService, TImplementation>(this IServiceCollection services)
        where TService : class
        where TImplementation : class, TService
    {
        if (services is null) throw new ArgumentNullException(nameof(services));

        services.Add(new ServiceDescriptor(typeof(TService), typeof(TImplementation), ServiceLifetime.Singleton));
        return services;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IServiceCollection AddSingleton<TService>(this IServiceCollection services, TService instance)
        where TService : class
    {
        if (services is null) throw new ArgumentNullException(nameof(services));
        // The instance is registered as given, so every resolve returns this same object.
        if (instance is null) throw new ArgumentNullException(nameof(instance));

        services.Add(new ServiceDescriptor(typeof(TService), instance));
        return services;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IServiceCollection AddTransient<TService>(this IServiceCollection services)
        where TService : class
    {
        if (services is null) throw new ArgumentNullException(nameof(services));

        services.Add(new ServiceDescriptor(typeof(TService), typeof(TService), ServiceLifetime.Transient));
        return services;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IServiceCollection AddTransient<TService, TImplementation>(this IServiceCollection services)
        where TService : class
        where TImplementation : class, TService
    {
        if (services is null) throw new ArgumentNullException(nameof(services));

        services.Add(new ServiceDescriptor(typeof(TService), typeof(TImplementation), ServiceLifetime.Transient));
        return services;
    }
}
