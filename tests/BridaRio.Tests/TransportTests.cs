/*
 * Checks the client's HTTP behaviour, meaning retries, timeouts, default headers and hooks, the
 * concurrency limit and the job queue, by placing FaultHandler between the client and the shared
 * server. FaultHandler numbers every attempt, can hold each one for a delay, and lets a per-test
 * rule answer chosen attempts with a fixed status while the rest reach the server. Each client is
 * authenticated before use, and that login is always the handler's first call, which is why rules
 * fault only calls after the first. Tests then compare the call count, elapsed time or error type
 * with what the client's policy should produce.
 */
using System.Diagnostics;
using System.Net;
using BridaRio.Client;
using BridaRio.Configuration;
using BridaRio.Exceptions;

namespace BridaRio.Tests;

/// <summary>Answers some requests itself (statuses the stand-in has no reason to send), passing the rest on.</summary>
internal sealed class FaultHandler(Func<HttpRequestMessage, int, HttpResponseMessage?> rule, TimeSpan delay = default)
    : DelegatingHandler(new HttpClientHandler())
{
    /// <summary>
    /// Both counters use Interlocked because attempts can run concurrently; _calls numbers attempts
    /// from 1, and the rule receives that number as its second argument.
    /// </summary>
    private int _calls, _inFlight;
    public int Calls => _calls;
    public int MaxInFlight { get; private set; }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var call = Interlocked.Increment(ref _calls);
        var inFlight = Interlocked.Increment(ref _inFlight);
        // The lock makes reading and raising the peak one step, so two concurrent attempts cannot
        // both read an old value and let the smaller one win.
        lock (this) MaxInFlight = Math.Max(MaxInFlight, inFlight);
        try
        {
            // The delay falls inside the in-flight window, so held attempts count as concurrent;
            // it observes the token, so a client timeout ends the wait, and the default zero delay
            // returns at once.
            await Task.Delay(delay, cancellationToken);
            // A null from the rule sends the request on to the inner HttpClientHandler and so to
            // the server.
            return rule(request, call) ?? await base.SendAsync(request, cancellationToken);
        }
        finally { Interlocked.Decrement(ref _inFlight); }
    }

    /// <summary>
    /// A Retry-After header is added only when seconds are given, as a delta of that many seconds.
    /// </summary>
    public static HttpResponseMessage Status(int status, int? retryAfterSeconds = null)
    {
        var response = new HttpResponseMessage((HttpStatusCode)status) { Content = new StringContent("{\"error\":\"busy\"}") };
        if (retryAfterSeconds is { } seconds)
            response.Headers.RetryAfter = new System.Net.Http.Headers.RetryConditionHeaderValue(TimeSpan.FromSeconds(seconds));
        return response;
    }
}

[Collection("stand-in")]
public sealed class TransportTests(StandInFixture server)
{
    /// <summary>
    /// Authentication here sends one request through the handler, which becomes call 1 for every
    /// rule.
    /// </summary>
    private async Task<BaseCalrezoClient> ClientAsync(FaultHandler handler, Action<CalrezoConfigurationBuilder>? configure = null)
    {
        var client = CalrezoClient.Create(server.Configuration(configure), new HttpClient(handler));
        await client.WithAuthenticationAsync(StandInFixture.Jwt());
        return client.GetUnderlyingClient();
    }

    [Fact]
    public async Task Presets_create_working_clients()
    {
        foreach (var preset in new[] { CalrezoConfiguration.Default, CalrezoConfiguration.HighThroughput, CalrezoConfiguration.Development })
        {
            preset.BaseUrl = server.BaseUrl;
            using var client = await CalrezoClient.Create(preset).WithAuthenticationAsync(StandInFixture.Jwt());
            Assert.Equal("pong", (await client.GetUnderlyingClient().Health.GetPingAsync()).Message);
        }
        // Only HighThroughput's retry count is checked, at 5.
        Assert.Equal(5, CalrezoConfiguration.HighThroughput.RetryPolicy.MaxRetries);
    }

    [Fact]
    public async Task Get_answered_503_is_retried_after_retry_after()
    {
        // Call 2 is the ping's first attempt and gets 503 with a 1-second Retry-After; call 3
        // reaches the server, so 3 calls and roughly a second elapse, with 0.9 allowing for timer
        // slack.
        var handler = new FaultHandler((r, call) => call == 2 ? FaultHandler.Status(503, retryAfterSeconds: 1) : null);
        var api = await ClientAsync(handler);
        var watch = Stopwatch.StartNew();

        var ping = await api.Health.GetPingAsync();

        Assert.Equal("pong", ping.Message);
        Assert.Equal(3, handler.Calls);
        Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(0.9), watch.Elapsed.ToString());
    }

    [Fact]
    public async Task Post_answered_503_is_not_retried()
    {
        // The logout POST is call 2 and fails with 503; a call count of 2 shows it was not
        // attempted again.
        var handler = new FaultHandler((r, call) => call > 1 && r.Method == HttpMethod.Post ? FaultHandler.Status(503) : null);
        var api = await ClientAsync(handler);

        await Assert.ThrowsAsync<CalrezoServerException>(() => api.PublicApi.PostAuthLogoutAsync());
        Assert.Equal(2, handler.Calls);
    }

    [Fact]
    public async Task Retry_policy_from_error_handling_reaches_requests_and_429_becomes_rate_limit()
    {
        var handler = new FaultHandler((r, call) => call > 1 ? FaultHandler.Status(429, retryAfterSeconds: 7) : null);
        var client = CalrezoClient.Create(server.Configuration(), new HttpClient(handler));
        await client.WithAuthenticationAsync(StandInFixture.Jwt());
        // A zero-retry policy set after authentication still governs later requests, so the first
        // 429 surfaces at once carrying the header's 7 seconds, with no 7-second wait.
        client.WithErrorHandling(h => h.WithRetryPolicy(0, TimeSpan.Zero));

        var error = await Assert.ThrowsAsync<CalrezoRateLimitException>(() => client.GetUnderlyingClient().Health.GetPingAsync());

        Assert.Equal(TimeSpan.FromSeconds(7), error.RetryAfter);
        Assert.Equal(2, handler.Calls);
    }

    [Fact]
    public async Task One_timeout_covers_every_attempt_of_an_operation()
    {
        // Every attempt after login gets 503 with a 1-second Retry-After, so retries would go on
        // without end unless the 2-second timeout stops the whole operation.
        var handler = new FaultHandler((r, call) => call > 1 ? FaultHandler.Status(503, retryAfterSeconds: 1) : null);
        var api = await ClientAsync(handler, b => b.WithTimeout(TimeSpan.FromSeconds(2)));
        var watch = Stopwatch.StartNew();

        var error = await Assert.ThrowsAsync<TimeoutException>(() => api.Health.GetPingAsync());

        // Ending near 2 seconds allows only one to three ping attempts about a second apart, hence
        // 2 to 4 calls with login included.
        Assert.InRange(watch.Elapsed.TotalSeconds, 1.5, 3.5);
        Assert.InRange(handler.Calls, 2, 4);
        Assert.True(error.IsTransient());
        Assert.NotNull(error.GetRetryDelay());
    }

    [Fact]
    public async Task A_timeout_is_rounded_up_to_whole_seconds()
    {
        // Every call, login included, is held 1.1 seconds against a 1.2-second timeout, leaving
        // only 0.1 seconds for the server unless the limit is rounded up to 2.
        var handler = new FaultHandler((r, call) => null, TimeSpan.FromMilliseconds(1100));
        var api = await ClientAsync(handler, b => b.WithTimeout(TimeSpan.FromMilliseconds(1200)));

        Assert.Equal("pong", (await api.Health.GetPingAsync()).Message);
    }

    [Fact]
    public async Task Default_headers_and_hooks_see_every_request()
    {
        var sent = new List<string>();
        var statuses = new List<HttpStatusCode>();
        var handler = new FaultHandler((r, call) => null);
        var api = await ClientAsync(handler, b => b
            .WithDefaultHeader("X-Tenant", "north")
            .WithRequestLogging(r => sent.Add(string.Join(",", r.Headers.GetValues("X-Tenant"))), r => statuses.Add(r.StatusCode)));

        // Two entries are expected because the login made in ClientAsync and the health request
        // both pass through the hooks and carry the default header.
        await api.Health.GetHealthAsync();

        Assert.Equal(new[] { "north", "north" }, sent);
        Assert.Equal(new[] { HttpStatusCode.OK, HttpStatusCode.OK }, statuses);
    }

    [Fact]
    public async Task Concurrent_requests_stay_within_the_limit()
    {
        // Each attempt is held 150 ms, so six simultaneous pings would overlap; a peak of exactly
        // 2 shows the limit is reached and never exceeded.
        var handler = new FaultHandler((r, call) => null, TimeSpan.FromMilliseconds(150));
        var api = await ClientAsync(handler, b => b.WithMaxConcurrentRequests(2));

        await Task.WhenAll(Enumerable.Range(0, 6).Select(_ => api.Health.GetPingAsync()));

        Assert.Equal(2, handler.MaxInFlight);
    }

    [Fact]
    public async Task Queue_runs_an_async_post_as_a_job()
    {
        var api = (await server.ClientAsync()).GetUnderlyingClient();
        var before = await api.Queue.GetMetricsAsync();

        // The login POST is queued rather than sent, and the reply reports a pending job with a
        // status URL built from its id.
        var accepted = await api.Queue.EnqueueAsync("/api/v1/auth/login", new { token = StandInFixture.Jwt("queued") });
        // The job's result holds the login answer's access_token, so the queued POST really ran.
        var job = await api.Queue.PollJobAsync(accepted.JobId);
        var after = await api.Queue.GetMetricsAsync();

        Assert.Equal("pending", accepted.Status);
        Assert.Equal($"/api/v1/jobs/{accepted.JobId}", accepted.StatusUrl);
        Assert.Equal("completed", job.Status);
        Assert.True(job.Result.ContainsKey("access_token"));
        // The enqueued count rises by exactly one, relying on no other test enqueueing at the same
        // time within this collection.
        Assert.Equal(before.Enqueued + 1, after.Enqueued);
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => api.Queue.GetJobAsync("no-such-job"));
    }
}
