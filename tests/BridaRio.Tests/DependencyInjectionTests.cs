using BridaRio.DependencyInjection;

namespace BridaRio.Tests;

public sealed class DependencyInjectionTests
{
    public interface IClock { DateTime Now { get; } }
    public sealed class FixedClock : IClock { public DateTime Now { get; } = new(2024, 5, 1); }
    public sealed class Greeter(IClock clock) { public IClock Clock { get; } = clock; }
    public sealed class Reporter(Greeter greeter, int retries = 3) { public Greeter Greeter { get; } = greeter; public int Retries { get; } = retries; }

    [Fact]
    public void Provider_injects_constructors_sharing_singletons_and_renewing_transients()
    {
        var services = new ServiceCollection();
        services.AddSingleton<IClock, FixedClock>();
        services.AddTransient<Greeter>();
        var provider = services.BuildServiceProvider();

        var first = provider.GetRequiredService<Greeter>();
        var second = provider.GetRequiredService<Greeter>();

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
        services.AddSingleton<IClock>(replacement);
        services.AddTransient<Greeter>();
        services.AddTransient<Reporter>();
        services.AddScoped<FixedClock>();
        var provider = services.BuildServiceProvider();

        var reporter = provider.GetRequiredService<Reporter>();

        Assert.Same(replacement, reporter.Greeter.Clock);
        Assert.Equal(3, reporter.Retries);
        Assert.Throws<NotSupportedException>(() => provider.GetService(typeof(FixedClock)));
        var missing = Assert.Throws<InvalidOperationException>(() => new ServiceCollection().AddTransient<Greeter>().BuildServiceProvider().GetRequiredService<Greeter>());
        Assert.Contains(nameof(IClock), missing.Message);
    }
}
