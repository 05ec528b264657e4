/*
 * Resolves services from a table built once from the descriptors. GetService picks the last
 * registration of a type, or every registration when asked for IEnumerable<T>, and Resolve
 * dispatches on lifetime. Singletons are created once per registration under a reader/writer lock
 * and cached by service type plus position. Transients are built fresh on each request, and scoped
 * ones are refused. ActivatorUtilities constructs type-based registrations, calling back into
 * GetService for each constructor parameter. Dispose releases cached singletons that implement
 * IDisposable, and later GetService calls throw.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using BridaRio.Exceptions;

namespace BridaRio.DependencyInjection;

public sealed class ServiceProviderOptions
{
    public bool ValidateScopes { get; set; }
    /// <summary>
    /// When true, the constructor runs ValidateServiceGraph and throws before the provider is
    /// returned.
    /// </summary>
    public bool ValidateOnBuild { get; set; }
    /// <summary>
    /// One shared mutable instance with both flags false.
    /// </summary>
    public static ServiceProviderOptions Default { get; } = new();
}

internal sealed class ServiceProvider : IServiceProvider, IDisposable
{
    /// <summary>
    /// Descriptors per service type in registration order, since GroupBy keeps source order within
    /// each group; the last entry is the one GetService returns.
    /// </summary>
    private readonly Dictionary<Type, ServiceDescriptor[]> _services;
    /// <summary>
    /// Keyed by service type and that registration's index in _services; only singletons resolved
    /// at least once appear here.
    /// </summary>
    private readonly Dictionary<(Type, int), object> _singletonInstances;
    private readonly ServiceProviderOptions _options;
    private readonly ReaderWriterLockSlim _lock;
    private volatile bool _disposed;

    public ServiceProvider(IEnumerable<ServiceDescriptor> serviceDescriptors, ServiceProviderOptions options)
    {
        if (serviceDescriptors is null) throw new ArgumentNullException(nameof(serviceDescriptors));
        
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _services = serviceDescriptors
            .GroupBy(d => d.ServiceType)
            .ToDictionary(g => g.Key, g => g.ToArray());
        _singletonInstances = new Dictionary<(Type, int), object>();
        // Recursion is required. CreateInstance runs inside GetSingleton's write lock, and a
        // constructor parameter that is itself a singleton re-enters GetSingleton on the same
        // thread, taking the read lock and then the write lock again.
        _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        if (_options.ValidateOnBuild)
        {
            ValidateServiceGraph();
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public object? GetService(Type serviceType)
    {
        if (_disposed) throw new ObjectDisposedException(nameof(ServiceProvider));
        if (serviceType is null) return null;

        // Checked before the table, so a registration for IServiceProvider itself is never used.
        if (serviceType == typeof(IServiceProvider)) return this;

        if (!_services.TryGetValue(serviceType, out var descriptors) || descriptors.Length == 0)
        {
            // An IEnumerable<T> not registered itself gives every registration of T, in order.
            if (!serviceType.IsGenericType || serviceType.GetGenericTypeDefinition() != typeof(IEnumerable<>))
                return null;

            var itemType = serviceType.GetGenericArguments()[0];
            _services.TryGetValue(itemType, out var items);
            // Builds a typed T[], which is empty rather than null when T has no registrations;
            // items is dereferenced only when the length is above zero. Example: two singleton
            // IFoo registrations give the instances keyed (IFoo,0) and (IFoo,1), and the second is
            // the same object GetService(IFoo) returns. A single Scoped registration makes the
            // whole call throw.
            var all = Array.CreateInstance(itemType, items?.Length ?? 0);
            for (var i = 0; i < all.Length; i++)
                all.SetValue(Resolve(items![i], i), i);
            return all;
        }

        // The last registration wins, and passing its index keeps the singleton cache key in step
        // with the enumeration path above.
        return Resolve(descriptors[descriptors.Length - 1], descriptors.Length - 1);
    }

    /// <summary>
    /// The index is the registration's position among those of its service type.
    /// </summary>
    private object Resolve(ServiceDescriptor descriptor, int index)
    {
        return descriptor.Lifetime switch
        {
            ServiceLifetime.Singleton => GetSingleton(descriptor, index),
            ServiceLifetime.Transient => CreateInstance(descriptor),
            ServiceLifetime.Scoped => throw new NotSupportedException("Scoped services require a scope"),
            _ => throw new InvalidOperationException($"Unknown service lifetime: {descriptor.Lifetime}")
        };
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T GetRequiredService<T>() where T : class
    {
        var service = GetService<T>();
        if (service is null)
        {
            // Also reached when the resolved object is not a T, because GetService<T> casts with
            // as.
            throw new InvalidOperationException($"Unable to resolve service for type '{typeof(T)}'");
        }
        return service;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T? GetService<T>() where T : class
    {
        return GetService(typeof(T)) as T;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IEnumerable<T> GetServices<T>() where T : class
    {
        // Every registration of T, or the IEnumerable<T> registered itself.
        return GetService<IEnumerable<T>>() ?? Array.Empty<T>();
    }

    private object GetSingleton(ServiceDescriptor descriptor, int index)
    {
        _lock.EnterReadLock();
        try
        {
            // Fast path: once the instance exists, concurrent readers share the lock.
            if (_singletonInstances.TryGetValue((descriptor.ServiceType, index), out var instance))
            {
                return instance;
            }
        }
        finally
        {
            _lock.ExitReadLock();
        }

        _lock.EnterWriteLock();
        try
        {
            // Checked again because another thread may have created the instance between releasing
            // the read lock and getting the write lock.
            if (_singletonInstances.TryGetValue((descriptor.ServiceType, index), out var instance))
            {
                return instance;
            }

            // The factory or constructor runs while the write lock is held, so singleton creation
            // is serialized across all types.
            instance = CreateInstance(descriptor);
            // Cached per registration, so two singleton registrations of a type stay two instances.
            _singletonInstances[(descriptor.ServiceType, index)] = instance;
            return instance;
        }
        finally
        {
            _lock.ExitWriteLock();
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private object CreateInstance(ServiceDescriptor descriptor)
    {
        // The instance is checked first because instance descriptors also carry
        // ImplementationType; testing the type earlier would construct a new object instead of
        // returning the registered one.
        if (descriptor.ImplementationInstance != null)
        {
            return descriptor.ImplementationInstance;
        }

        if (descriptor.ImplementationFactory != null)
        {
            // The factory receives this provider, so it can resolve its own dependencies.
            return descriptor.ImplementationFactory(this);
        }

        if (descriptor.ImplementationType != null)
        {
            return ActivatorUtilities.CreateInstance(this, descriptor.ImplementationType);
        }

        throw new InvalidOperationException($"Unable to resolve service for type '{descriptor.ServiceType}'");
    }

    private void ValidateServiceGraph()
    {
        // Checks only each type's last registration, only when it is type-based, and only that it
        // has a public constructor; whether its parameters can be resolved is not examined here.
        foreach (var serviceType in _services.Keys)
        {
            try
            {
                var descriptors = _services[serviceType];
                
                if (descriptors.Length == 0)
                    continue;

                var descriptor = descriptors[descriptors.Length - 1];
                
                if (descriptor.ImplementationType == null)
                    continue;

                var constructors = descriptor.ImplementationType.GetConstructors();
                if (constructors.Length == 0)
                {
                    throw new InvalidOperationException($"No public constructors found for {descriptor.ImplementationType}");
                }
            }
            catch (Exception ex)
            {
                // Wraps the failure so the message names the service type, while the inner
                // exception names the implementation.
                throw new InvalidOperationException(
                    $"Service validation failed for type '{serviceType}'", ex);
            }
        }
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        // Snapshot taken under the read lock so the Dispose calls run without holding it.
        // Registered instances are included once resolved, since GetSingleton caches them too;
        // transients are never tracked, so they are not disposed here.
        var toDispose = new List<IDisposable>();
        _lock.EnterReadLock();
        try
        {
            toDispose.AddRange(_singletonInstances.Values.OfType<IDisposable>());
        }
        finally
        {
            _lock.ExitReadLock();
        }

        foreach (var disposable in toDispose)
        {
            try
            {
                // An exception from one disposable is swallowed so the rest are still disposed.
                disposable.Dispose();
            }
            catch (Exception) { }
        }

        _singletonInstances.Clear();
        _lock.Dispose();
    }
}

internal static class ActivatorUtilities
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static object CreateInstance(IServiceProvider provider, Type instanceType)
    {
        if (provider is null) throw new ArgumentNullException(nameof(provider));
        if (instanceType is null) throw new ArgumentNullException(nameof(instanceType));

        var constructors = instanceType.GetConstructors();
        if (constructors.Length == 0)
        {
            throw new InvalidOperationException($"No public constructors found for {instanceType}");
        }

        // The constructor with the most parameters wins; among ties, the stable sort keeps the one
        // GetConstructors lists first.
        var constructor = constructors.OrderByDescending(c => c.GetParameters().Length).First();
        var parameters = constructor.GetParameters();
        var args = new object[parameters.Length];

        for (var i = 0; i < parameters.Length; i++)
        {
            var parameterType = parameters[i].ParameterType;
            var service = provider.GetService(parameterType);
            
            // Example: for (ILog log, int retries = 3, bool verbose) with only ILog registered,
            // retries gets 3 and verbose gets false from Activator.CreateInstance. An unregistered
            // reference parameter without a default throws.
            if (service is null)
            {
                if (parameters[i].HasDefaultValue)
                {
                    args[i] = parameters[i].DefaultValue;
                }
                else if (parameterType.IsValueType)
                {
                    args[i] = Activator.CreateInstance(parameterType)!;
                }
                else
                {
                    throw new InvalidOperationException(
                        $"Unable to resolve service for type '{parameterType}' while attempting to activate '{instanceType}'");
                }
            }
            else
            {
                args[i] = service;
            }
        }

        try
        {
            // Invoke wraps a constructor's exception in TargetInvocationException, which becomes
            // the inner exception of the one thrown below.
            return constructor.Invoke(args);
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException($"Unable to instantiate type '{instanceType}'", ex);
        }
    }
}
