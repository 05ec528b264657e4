/*
 * Calls the untyped public API of a client from the shared fixture and reads the answers as JSON
 * objects. It covers the token lifecycle, resilient codes issued as queued jobs, and the health
 * and telemetry routes.
 */
using BridaRio.Exceptions;
using Newtonsoft.Json.Linq;

namespace BridaRio.Tests;

[Collection("stand-in")]
public sealed class RawAuthTests(StandInFixture server)
{
    [Fact]
    public async Task Login_refresh_status_and_logout_through_the_raw_api()
    {
        var raw = (await server.ClientAsync()).GetUnderlyingClient().PublicApi;

        var credentials = await raw.GetAuthCredentialsAsync();
        var login = await raw.PostAuthLoginAsync(new { token = StandInFixture.Jwt("raw") });
        // The refresh sends the login's refresh token under a camelCase key and must return a new
        // access token.
        var refreshed = await raw.PostAuthRefreshAsync(new { refreshToken = login.Value<string>("refresh_token") });
        var status = await raw.GetAuthStatusAsync();

        Assert.Contains("jwt", credentials["methods"]!.Values<string>());
        Assert.NotEqual(login.Value<string>("access_token"), refreshed.Value<string>("access_token"));
        Assert.True(status.Value<bool>("authenticated"));
        // Sending the same login refresh token again, after it has already been refreshed once and
        // now under a snake_case key, is expected to fail as an authentication error.
        await Assert.ThrowsAsync<CalrezoAuthenticationException>(() => raw.PostAuthRefreshAsync(new { refresh_token = login.Value<string>("refresh_token") }));

        await raw.PostAuthLogoutAsync();
        // Once logged out, even the status route is refused.
        await Assert.ThrowsAsync<CalrezoAuthenticationException>(() => raw.GetAuthStatusAsync());
    }

    [Fact]
    public async Task Resilient_code_is_generated_as_a_job_then_revoked()
    {
        var api = (await server.ClientAsync()).GetUnderlyingClient();
        var raw = api.PublicApi;

        var accepted = await raw.PostResilientGenerateAsync(new { clientId = "till-7" });
        // Generation answers with a job id rather than the code; PollJobAsync waits on that job,
        // and the job's Result holds the code and the client id.
        var job = await api.Queue.PollJobAsync(accepted.Value<string>("job_id")!);
        var code = (string)job.Result["code"];
        var revoked = await raw.PostResilientRevokeAsync(new { code });

        Assert.Equal("till-7", job.Result["client_id"]);
        Assert.True(revoked.Value<bool>("revoked"));
        // A code can be revoked only once; the second attempt finds nothing to revoke.
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => raw.PostResilientRevokeAsync(new { code }));
    }

    [Fact]
    public async Task Health_routes_through_the_raw_api()
    {
        var raw = (await server.ClientAsync()).GetUnderlyingClient().PublicApi;

        var health = await raw.GetV1HealthAsync();
        var system = await raw.GetHealthSystemAsync();
        var ping = await raw.GetV1PingAsync();
        var telemetry = await raw.GetV1TelemetryAsync();

        Assert.Equal("healthy", health.Value<string>("status"));
        Assert.Equal("healthy", system["system_health"]!.Value<string>("status"));
        Assert.Equal("pong", ping.Value<string>("message"));
        // The ping just above guarantees at least one count on its route, and the shared server
        // may have counted others.
        Assert.True(telemetry["requests_by_route"]!.Value<long>("GET /api/v1/ping") >= 1);
    }
}
