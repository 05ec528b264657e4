/*
 * Checks the library's own service container: registrations on a ServiceCollection are built into
 * a provider that injects constructor parameters, shares singletons and renews transients. For a
 * single service the provider uses the last registration, and for a sequence it uses all of them.
 * The nested types form small dependency chains: Greeter needs IClock, Reporter needs Greeter plus
 * an optional int, and Clocks takes every IClock.
 */
using BridaRio.DependencyInjection;
using BridaRio.Hosting;

namespace BridaRio.Tests;

public sealed class DependencyInjectionTests
{
    public interface IClock { DateTime Now { get; } }
    public sealed class FixedClock : IClock { public DateTime Now { get; } = new(2024, 5, 1); }
    public sealed class Greeter(IClock clock) { public IClock Clock { get; } = clock; }
    /// <summary>
    /// The int retries is never registered, so the provider has to fall back to the parameter
    /// default of 3.
    /// </summary>
    public sealed class Reporter(Greeter greeter, int retries = 3) { public Greeter Greeter { get; } = greeter; public int Retries { get; } = retries; }
    /// <summary>
    /// Copies the injected sequence to an array so that its order and instances can be compared
    /// with GetServices.
    /// </summary>
    public sealed class Clocks(IEnumerable<IClock> all) { public IClock[] All { get; } = all.ToArray(); }

    [Fact]
    public void Provider_injects_constructors_sharing_singletons_and_renewing_transients()
    {
        var services = new ServiceCollection();
        services.AddSingleton<IClock, FixedClock>();
        services.AddTransient<Greeter>();
        var provider = services.BuildServiceProvider();

        var first = provider.GetRequiredService<Greeter>();
        var second = provider.GetRequiredService<Greeter>();

        // Greeter is transient, so each call builds a new one, while both Greeters get the single
        // FixedClock instance.
        Assert.NotSame(first, second);
        Assert.Same(first.Clock, second.Clock);
        Assert.IsType<FixedClock>(first.Clock);
    }

    [Fact]
    public void Resolution_uses_the_last_registration_and_parameter_defaults_and_fails_on_missing_services()
    {
        var services = new ServiceCollection();
        services.AddSingleton<IClock, FixedClock>();
        var replacement = new FixedClock();
        // This instance is registered after the type mapping above, so resolving a single IClock
        // must return this very instance.
        services.AddSingleton<IClock>(replacement);
        services.AddTransient<Greeter>();
        services.AddTransient<Reporter>();
        // This is a scoped lifetime with no scope in play, so resolving FixedClock from the root
        // provider is expected to throw NotSupportedException below.
        services.AddScoped<FixedClock>();
        var provider = services.BuildServiceProvider();

        var reporter = provider.GetRequiredService<Reporter>();

        Assert.Same(replacement, reporter.Greeter.Clock);
        Assert.Equal(3, reporter.Retries);
        Assert.Throws<NotSupportedException>(() => provider.GetService(typeof(FixedClock)));
        // IClock is never registered in this collection, so building Greeter fails, and the
        // message has to name the missing dependency.
        var missing = Assert.Throws<InvalidOperationException>(() => new ServiceCollection().AddTransient<Greeter>().BuildServiceProvider().GetRequiredService<Greeter>());
        Assert.Contains(nameof(IClock), missing.Message);
    }

    [Fact]
    public void Every_registration_resolves_as_a_sequence_in_its_own_lifetime_and_the_last_alone()
    {
        var services = new ServiceCollection();
        services.AddHostedService<HostingTests.Worker>();
        services.AddHostedService<HostingTests.Failing>();
        services.AddSingleton<IClock, FixedClock>();
        // The same mapping added twice still counts as two registrations, and each gets its own
        // singleton instance.
        services.AddSingleton<IClock, FixedClock>();
        services.AddTransient<Clocks>();
        var provider = services.BuildServiceProvider();

        var clocks = provider.GetRequiredService<Clocks>().All;

        // Hosted services come back in registration order, and resolving them does not start them.
        Assert.Equal(new[] { typeof(HostingTests.Worker), typeof(HostingTests.Failing) }, provider.GetServices<IHostedService>().Select(s => s.GetType()));
        Assert.Equal(2, clocks.Length);
        Assert.NotSame(clocks[0], clocks[1]);
        // Both registrations are singletons, so the injected sequence and GetServices hold the
        // same two instances in the same order, and single resolution picks the last.
        Assert.Equal(clocks, provider.GetServices<IClock>());
        Assert.Same(clocks[1], provider.GetService<IClock>());
    }
}
