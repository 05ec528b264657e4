/*
 * Checks how error answers become typed CalrezoException subclasses. Real errors from the
 * fixture's server cover not found, conflict, validation and authentication. Answers forced
 * through a FaultHandler cover Retry-After parsing and server diagnostics; in those tests only the
 * first request through the handler is left alone, and every later one is faulted.
 */
using BridaRio.Client;
using BridaRio.Exceptions;
using BridaRio.Models;

namespace BridaRio.Tests;

[Collection("stand-in")]
public sealed class ErrorMappingTests(StandInFixture server)
{
    [Fact]
    public async Task Error_answers_become_typed_exceptions_with_message_and_request_id_from_the_body()
    {
        using var client = await server.ClientAsync();
        var api = client.GetUnderlyingClient();
        var ivId = "err-" + Guid.NewGuid().ToString("N");
        // Creates the product first so that a second create with the same IV ID conflicts.
        await api.Products.CreateAsync(new ProductRequest(ivId) { NameEn = "Tea", NameAr = "شاي" });

        var notFound = await Assert.ThrowsAsync<CalrezoNotFoundException>(() => api.Products.GetByIvIdAsync(ivId + "-missing"));
        var conflict = await Assert.ThrowsAsync<CalrezoConflictException>(() =>
            api.Products.CreateAsync(new ProductRequest(ivId) { NameEn = "Tea", NameAr = "شاي" }));
        // Posts a raw body with no iv_id through the public API, so the server's validation
        // rejects it.
        var invalid = await Assert.ThrowsAsync<CalrezoValidationException>(() => api.PublicApi.PostV1ProductsAsync(new { name_en = "Tea" }));
        // This client never authenticates, so its request is refused as unauthenticated.
        using var anonymous = CalrezoClient.Create(server.Configuration());
        var unauthenticated = await Assert.ThrowsAsync<CalrezoAuthenticationException>(() =>
            anonymous.GetUnderlyingClient().Products.GetByIvIdAsync(ivId));

        Assert.Equal("is required", Assert.Single(invalid.GetFieldErrors("iv_id")).Message);
        // Each expected text is the server's message followed by a newline. A validation error
        // adds a header line and one indented line per field.
        var expected = new (CalrezoException Error, string Text)[]
        {
            (notFound, $"Product '{ivId}-missing' not found{Environment.NewLine}"),
            (conflict, $"Product '{ivId}' already exists{Environment.NewLine}"),
            (invalid, $"Product validation failed{Environment.NewLine}Validation errors:{Environment.NewLine}  - iv_id: is required{Environment.NewLine}"),
            (unauthenticated, $"Missing or invalid access token{Environment.NewLine}")
        };
        Assert.All(expected, e =>
        {
            Assert.Matches("^[0-9a-f]{32}$", e.Error.RequestId);
            // Every message ends with a Request ID line carrying the same 32-hex-digit ID that the
            // exception exposes, followed by a final newline.
            Assert.Equal($"{e.Text}Request ID: {e.Error.RequestId}{Environment.NewLine}", e.Error.Message);
        });
    }

    [Fact]
    public async Task Rate_limit_with_an_http_date_retry_after_waits_until_that_date()
    {
        var handler = new FaultHandler((r, call) =>
        {
            if (call == 1)
                return null;
            var response = FaultHandler.Status(429);
            // The Retry-After header is an HTTP date two minutes ahead rather than a number of
            // seconds.
            response.Headers.RetryAfter = new System.Net.Http.Headers.RetryConditionHeaderValue(DateTimeOffset.UtcNow.AddMinutes(2));
            return response;
        });
        using var client = await CalrezoClient.Create(server.Configuration(), new HttpClient(handler)).WithAuthenticationAsync(StandInFixture.Jwt());
        client.WithErrorHandling(h => h.WithRetryPolicy(0, TimeSpan.Zero));

        var error = await Assert.ThrowsAsync<CalrezoRateLimitException>(() => client.GetUnderlyingClient().Health.GetPingAsync());

        // The date has whole-second precision and some time passes before it is read, so the range
        // allows up to ten seconds less than 120.
        Assert.InRange(error.RetryAfter, TimeSpan.FromSeconds(110), TimeSpan.FromSeconds(120));
        await Task.Delay(20);
        // ResetsAt is fixed from the exception's Timestamp rather than the current clock, so the
        // 20 ms wait must not change it.
        Assert.Equal(error.Timestamp.UtcDateTime + error.RetryAfter, error.ResetsAt);
    }

    [Fact]
    public async Task Server_diagnostics_and_meta_reach_the_exception()
    {
        // Answers with a 500 whose JSON body carries server_diagnostics and a meta object; the
        // asserts expect these as ServerDiagnostics and Details.
        var handler = new FaultHandler((r, call) => call == 1 ? null : new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError)
        {
            Content = new StringContent("{\"error\":\"bad\",\"server_diagnostics\":\"db down\",\"meta\":{\"node\":\"a\"}}")
        });
        using var client = await CalrezoClient.Create(server.Configuration(), new HttpClient(handler)).WithAuthenticationAsync(StandInFixture.Jwt());
        client.WithErrorHandling(h => h.WithRetryPolicy(0, TimeSpan.Zero));

        var error = await Assert.ThrowsAsync<CalrezoServerException>(() => client.GetUnderlyingClient().Health.GetPingAsync());

        Assert.Equal("db down", error.ServerDiagnostics);
        Assert.Equal("a", error.Details["node"]);
    }
}
