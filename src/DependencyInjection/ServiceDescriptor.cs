/*
 * Describes one registration: a service type, a lifetime and one way to produce the object, either
 * an implementation type, a factory or a ready instance. Equality compares only the service type,
 * the implementation type and the lifetime.
 */
using System;
using System.Runtime.CompilerServices;

namespace BridaRio.DependencyInjection;

public readonly struct ServiceDescriptor : IEquatable<ServiceDescriptor>
{
    public Type ServiceType { get; }
    public Type? ImplementationType { get; }
    public Func<IServiceProvider, object>? ImplementationFactory { get; }
    public object? ImplementationInstance { get; }
    public ServiceLifetime Lifetime { get; }

    public ServiceDescriptor(Type serviceType, Type implementationType, ServiceLifetime lifetime)
    {
        ServiceType = serviceType ?? throw new ArgumentNullException(nameof(serviceType));
        ImplementationType = implementationType ?? throw new ArgumentNullException(nameof(implementationType));
        ImplementationFactory = null;
        ImplementationInstance = null;
        Lifetime = lifetime;
    }

    public ServiceDescriptor(Type serviceType, Func<IServiceProvider, object> implementationFactory, ServiceLifetime lifetime)
    {
        ServiceType = serviceType ?? throw new ArgumentNullException(nameof(serviceType));
        ImplementationType = null;
        ImplementationFactory = implementationFactory ?? throw new ArgumentNullException(nameof(implementationFactory));
        ImplementationInstance = null;
        Lifetime = lifetime;
    }

    /// <summary>
    /// The lifetime is always Singleton, and ImplementationType records the instance's runtime
    /// type. A null instance still throws at the ImplementationInstance assignment, after GetType
    /// was skipped.
    /// </summary>
    public ServiceDescriptor(Type serviceType, object implementationInstance)
    {
        ServiceType = serviceType ?? throw new ArgumentNullException(nameof(serviceType));
        ImplementationType = implementationInstance?.GetType();
        ImplementationFactory = null;
        ImplementationInstance = implementationInstance ?? throw new ArgumentNullException(nameof(implementationInstance));
        Lifetime = ServiceLifetime.Singleton;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals(ServiceDescriptor other)
    {
        // Factory and instance are left out. Two factory registrations for the same service and
        // lifetime are therefore equal, since both have a null ImplementationType, and so are two
        // instances of one runtime type.
        return ServiceType == other.ServiceType &&
               ImplementationType == other.ImplementationType &&
               Lifetime == other.Lifetime;
    }

    public override bool Equals(object? obj)
    {
        return obj is ServiceDescriptor other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Uses the same three fields as Equals, so equal descriptors hash alike. For hash codes 1
        // and 2 and a lifetime value of 0, it gives (1*397 ^ 2)*397 ^ 0 = 399*397 = 158403.
        return ((ServiceType?.GetHashCode() ?? 0) * 397 ^ (ImplementationType?.GetHashCode() ?? 0)) * 397 ^ (int)Lifetime;
    }

    public static bool operator ==(ServiceDescriptor left, ServiceDescriptor right) => left.Equals(right);
    public static bool operator !=(ServiceDescriptor left, ServiceDescriptor right) => !(left == right);
}
