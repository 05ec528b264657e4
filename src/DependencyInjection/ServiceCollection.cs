/*
 * Collects service registrations as ServiceDescriptor entries and turns them into a
 * ServiceProvider. Each Add* helper builds one descriptor with a lifetime and passes it to Add,
 * which appends it under a write lock. Registrations therefore accumulate in call order, and a
 * later registration of a service type follows an earlier one. BuildServiceProvider hands the list
 * to the provider, which copies it into per-type arrays when it is built, so descriptors added
 * afterwards are not seen by that provider. After Dispose, Add and BuildServiceProvider throw
 * ObjectDisposedException.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using BridaRio.Exceptions;
using BridaRio.Hosting;

namespace BridaRio.DependencyInjection;

public sealed class ServiceCollection : List<ServiceDescriptor>, IServiceCollection
{
    private readonly ReaderWriterLockSlim _lock = new();
    /// <summary>
    /// Volatile so a Dispose on one thread is seen by EnsureNotDisposed on another without taking
    /// the lock.
    /// </summary>
    private volatile bool _disposed;

    public IServiceProvider BuildServiceProvider(ServiceProviderOptions? options = null)
    {
        EnsureNotDisposed();
        // A null options argument falls back to the shared static Default instance, so changes
        // made to Default reach every provider built without options.
        return new ServiceProvider(this, options ?? ServiceProviderOptions.Default);
    }

    /// <summary>
    /// Hides List.Add rather than overriding it; every Add* helper below ends up here and so takes
    /// the write lock.
    /// </summary>
    public new void Add(ServiceDescriptor item)
    {
        EnsureNotDisposed();
        _lock.EnterWriteLock();
        try
        {
            base.Add(item);
        }
        finally
        {
            _lock.ExitWriteLock();
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IServiceCollection AddSingleton<TService>() where TService : class
    {
        // The implementation type equals the service type, so the provider constructs TService
        // itself through its public constructor with the most parameters.
        Add(new ServiceDescriptor(typeof(TService), typeof(TService), ServiceLifetime.Singleton));
        return this;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IServiceCollection AddSingleton<TService, TImplementation>() 
        where TService : class 
        where TImplementation : class, TService
    {
        Add(new ServiceDescriptor(typeof(TService), typeof(TImplementation), ServiceLifetime.Singleton));
        return this;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IServiceCollection AddSingleton<TService>(TService instance) where TService : class
    {
        // Checked here so the exception names this method's instance parameter; the descriptor
        // constructor also rejects null and fixes the lifetime to Singleton.
        if (instance is null) throw new ArgumentNullException(nameof(instance));
        Add(new ServiceDescriptor(typeof(TService), instance));
        return this;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IServiceCollection AddSingleton<TService>(Func<IServiceProvider, TService> implementationFactory) where TService : class
    {
        // The class constraint on TService lets this Func<IServiceProvider, TService> convert to
        // the descriptor's Func<IServiceProvider, object> through delegate covariance.
        if (implementationFactory is null) throw new ArgumentNullException(nameof(implementationFactory));
        Add(new ServiceDescriptor(typeof(TService), implementationFactory, ServiceLifetime.Singleton));
        return this;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IServiceCollection AddTransient<TService>() where TService : class
    {
        Add(new ServiceDescriptor(typeof(TService), typeof(TService), ServiceLifetime.Transient));
        return this;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IServiceCollection AddTransient<TService, TImplementation>() 
        where TService : class 
        where TImplementation : class, TService
    {
        Add(new ServiceDescriptor(typeof(TService), typeof(TImplementation), ServiceLifetime.Transient));
        return this;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IServiceCollection AddTransient<TService>(Func<IServiceProvider, TService> implementationFactory) where TService : class
    {
        if (implementationFactory is null) throw new ArgumentNullException(nameof(implementationFactory));
        Add(new ServiceDescriptor(typeof(TService), implementationFactory, ServiceLifetime.Transient));
        return this;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IServiceCollection AddScoped<TService>() where TService : class
    {
        // ServiceProvider.Resolve throws NotSupportedException for Scoped registrations, so
        // resolving this one from that provider fails.
        Add(new ServiceDescriptor(typeof(TService), typeof(TService), ServiceLifetime.Scoped));
        return this;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IServiceCollection AddScoped<TService, TImplementation>() 
        where TService : class 
        where TImplementation : class, TService
    {
        Add(new ServiceDescriptor(typeof(TService), typeof(TImplementation), ServiceLifetime.Scoped));
        return this;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IServiceCollection AddScoped<TService>(Func<IServiceProvider, TService> implementationFactory) where TService : class
    {
        if (implementationFactory is null) throw new ArgumentNullException(nameof(implementationFactory));
        Add(new ServiceDescriptor(typeof(TService), implementationFactory, ServiceLifetime.Scoped));
        return this;
    }

    /// <summary>
    /// Registered as a singleton IHostedService; GetService returns just the last hosted service
    /// added, GetServices all of them.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IServiceCollection AddHostedService<THostedService>() where THostedService : class, IHostedService
    {
        // Each call appends another IHostedService descriptor, even for the same THostedService,
        // and each becomes its own cached singleton.
        AddSingleton<IHostedService, THostedService>();
        return this;
    }

    private void EnsureNotDisposed()
    {
        if (_disposed) throw new ObjectDisposedException(nameof(ServiceCollection));
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _lock?.Dispose();
    }
}
