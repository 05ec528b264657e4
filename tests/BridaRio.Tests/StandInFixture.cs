using System.Text;
using BridaRio.Client;
using BridaRio.Configuration;
using Microsoft.AspNetCore.Builder;

namespace BridaRio.Tests;

/// <summary>Starts the stand-in API in-process on 127.0.0.1 with a free port.</summary>
public sealed class StandInFixture : IAsyncLifetime
{
    private WebApplication? _app;

    public string BaseUrl { get; private set; } = "";

    /// <summary>A well-formed JWT (header.payload.signature) for the token exchange.</summary>
    public static string Jwt(string subject = "tester")
    {
        static string Part(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        return Part("{\"alg\":\"HS256\",\"typ\":\"JWT\"}") + "." + Part($"{{\"sub\":\"{subject}\"}}") + ".c2lnbmF0dXJl";
    }

    public async Task InitializeAsync()
    {
        _app = CalrezoServer.StandIn.Build(new[] { "--urls", "http://127.0.0.1:0" });
        await _app.StartAsync();
        BaseUrl = _app.Urls.First();
    }

    public async Task DisposeAsync()
    {
        if (_app != null)
            await _app.DisposeAsync();
    }

    public CalrezoConfiguration Configuration(Action<CalrezoConfigurationBuilder>? configure = null)
    {
        var builder = new CalrezoConfigurationBuilder().WithBaseUrl(BaseUrl);
        configure?.Invoke(builder);
        return builder.Build();
    }

    /// <summary>An authenticated client whose configuration logs to the given logger.</summary>
    public Task<CalrezoClient> ClientAsync(BridaRio.Logging.ICalrezoLogger logger)
    {
        var configuration = Configuration();
        configuration.Logger = logger;
        return CalrezoClient.Create(configuration).WithAuthenticationAsync(Jwt());
    }

    /// <summary>A client authenticated against the stand-in, built as a user builds one.</summary>
    public Task<CalrezoClient> ClientAsync(Action<CalrezoConfigurationBuilder>? configure = null) =>
        CalrezoClient.CreateClientAsync(b => { b.WithBaseUrl(BaseUrl); configure?.Invoke(b); }, Jwt());
}

[CollectionDefinition("stand-in")]
public sealed class StandInCollection : ICollectionFixture<StandInFixture>
{
}
