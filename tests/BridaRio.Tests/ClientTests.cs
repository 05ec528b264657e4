/*
 * Checks client creation and authentication against the fixture's server: one test builds an
 * authenticated client with CreateClientAsync and reads the four health routes, while the other
 * confirms that a refused token fails creation and that a client left unauthenticated throws on
 * later calls.
 */
using BridaRio.Client;
using BridaRio.Exceptions;

namespace BridaRio.Tests;

[Collection("stand-in")]
public sealed class ClientTests(StandInFixture server)
{
    [Fact]
    public async Task Authenticated_client_reads_health_computed_by_the_server()
    {
        var initialized = false;
        // OnInitialized sets a local flag, so the assert below shows the callback ran before
        // CreateClientAsync returned.
        using var client = await CalrezoClient.CreateClientAsync(
            b => b.WithBaseUrl(server.BaseUrl).OnInitialized(() => initialized = true), StandInFixture.Jwt());
        var api = client.GetUnderlyingClient();

        var health = await api.Health.GetHealthAsync();
        var system = await api.Health.GetSystemHealthAsync();
        var ping = await api.Health.GetPingAsync();
        var telemetry = await api.Health.GetTelemetryAsync();

        Assert.True(initialized);
        Assert.Equal("healthy", health.Status);
        Assert.True(system.UptimeSeconds > 0);
        Assert.Equal("pong", ping.Message);
        // The server counts requests itself, so at least the four calls above appear, plus any
        // from other tests.
        Assert.True(telemetry.Value<long>("requests_total") >= 4);
    }

    [Fact]
    public async Task Refused_token_throws_and_gives_no_client()
    {
        var error = await Assert.ThrowsAsync<CalrezoInitializationException>(() =>
            CalrezoClient.CreateClientAsync(b => b.WithBaseUrl(server.BaseUrl), "not-a-jwt"));
        Assert.IsType<CalrezoAuthenticationException>(error.InnerException);

        var handler = new FaultHandler((r, call) => null);
        var client = CalrezoClient.Create(server.Configuration(), new HttpClient(handler));
        // A blank token fails authentication and is wrapped as CalrezoInitializationException.
        await Assert.ThrowsAsync<CalrezoInitializationException>(() => client.WithAuthenticationAsync(" "));
        await Assert.ThrowsAsync<CalrezoAuthenticationException>(() => client.GetUnderlyingClient().Health.GetTelemetryAsync());
        // Across the failed authentication and the telemetry call, only one request is expected to
        // reach the handler.
        Assert.Equal(1, handler.Calls);
    }
}
