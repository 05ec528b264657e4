/*
 * Exercises the client's error handling in two parts: static extension helpers that classify
 * exceptions, and an ErrorHandler pipeline of retries, typed callbacks, a default callback and a
 * circuit breaker. Requests go through a FaultHandler whose callback either answers with a forced
 * status or returns null to let the request reach the fixture's server. Its Calls count shows how
 * many requests were actually sent. ClientAsync authenticates first and installs the
 * error-handling pipeline last.
 */
using System.Net;
using BridaRio.Client;
using BridaRio.Exceptions;

namespace BridaRio.Tests;

[Collection("stand-in")]
public sealed class ErrorHandlingTests(StandInFixture server)
{
    private async Task<CalrezoClient> ClientAsync(FaultHandler handler, Action<ErrorHandler> configure)
    {
        var client = CalrezoClient.Create(server.Configuration(), new HttpClient(handler));
        await client.WithAuthenticationAsync(StandInFixture.Jwt());
        return client.WithErrorHandling(configure);
    }

    [Fact]
    public void Exception_helpers_classify_transient_errors_suggest_delays_and_give_friendly_messages()
    {
        var unavailable = new CalrezoServerException("down", HttpStatusCode.BadGateway);
        var limited = new CalrezoRateLimitException("slow down", TimeSpan.FromSeconds(7));
        var notFound = new CalrezoNotFoundException("Product", "p-1");
        var network = new HttpRequestException("refused");
        var invalid = new CalrezoValidationException("Product validation failed", new List<ValidationError> { new("iv_id", "is required") });
        // A TaskCanceledException with no cancelled token counts as a timeout and so is transient;
        // the same type with a cancelled token, below, is a real cancellation and is not.
        var transient = new Exception[] { unavailable, limited, network, new CalrezoApiException("slow", HttpStatusCode.GatewayTimeout), new TaskCanceledException() };

        Assert.All(transient, e => Assert.True(e.IsTransient()));
        Assert.All(new Exception[] { notFound, invalid, new TaskCanceledException(null, null, new CancellationToken(true)) }, e => Assert.False(e.IsTransient()));
        // The rate limit's own seven seconds wins over the attempt number. For the other errors,
        // attempt 3 gives 4 s and attempt 10 is held at 30 s.
        Assert.Equal(TimeSpan.FromSeconds(7), limited.GetRetryDelay(5));
        Assert.Equal(TimeSpan.FromSeconds(4), unavailable.GetRetryDelay(3));
        Assert.Equal(TimeSpan.FromSeconds(30), network.GetRetryDelay(10));
        // A not-found error is not transient, so there is no delay to suggest and the call uses
        // the default attempt argument.
        Assert.Null(notFound.GetRetryDelay());
        Assert.Equal("The requested resource was not found.", notFound.ToUserFriendlyMessage());
        Assert.Equal("Please check your input and try again.", invalid.ToUserFriendlyMessage());
        // Only with includeDetails does the message list each field error as an indented line.
        Assert.Contains("  - iv_id: is required", invalid.ToUserFriendlyMessage(includeDetails: true));
        Assert.Equal("Rate limit exceeded. Please wait 7 seconds before retrying.", limited.ToUserFriendlyMessage());
        Assert.Equal("Unable to connect to the service. Please try again later.", new CalrezoInitializationException("no").ToUserFriendlyMessage());
        // A plain HttpRequestException gets the generic text, not the connection text that
        // initialization failures get.
        Assert.Equal("An unexpected error occurred. Please try again later.", network.ToUserFriendlyMessage());
    }

    [Fact]
    public async Task Error_handler_runs_matching_callbacks_then_the_default_and_opens_the_circuit_at_its_threshold()
    {
        var seen = new List<string>();
        // Only the product list path is faulted with 429. The delete below uses a longer path, so
        // it reaches the server, which answers not found.
        var handler = new FaultHandler((r, call) => r.RequestUri!.AbsolutePath == "/api/v1/products" ? FaultHandler.Status(429) : null);
        using var client = await ClientAsync(handler, h => h
            .WithRetryPolicy(1, TimeSpan.FromMilliseconds(1))
            .OnException<CalrezoNotFoundException>(e => { seen.Add("not found"); return Task.FromResult(true); })
            .OnException<CalrezoRateLimitException>(e => { seen.Add("rate limited " + (int)e.StatusCode); return Task.FromResult(false); })
            .WithDefaultHandler(e => { seen.Add("default " + e.GetType().Name); return Task.CompletedTask; })
            .WithCircuitBreaker(failureThreshold: 2, resetTimeout: TimeSpan.FromMinutes(1)));

        // The not-found callback returns true, so the default handler is skipped for it, yet the
        // exception still reaches the caller.
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => client.Products().Delete("missing-" + Guid.NewGuid().ToString("N")).ExecuteAsync());
        var callsBeforeList = handler.Calls;
        // The rate-limit callback returns false, so the default handler also runs. With one retry
        // the list request is sent twice, as the Calls difference shows.
        await Assert.ThrowsAsync<CalrezoRateLimitException>(() => client.Products().Query().ExecuteAsync());
        var callsAfterList = handler.Calls;
        // By now the failure threshold of 2 has been reached, so this call is refused with
        // InvalidOperationException before any request is sent, which leaves Calls unchanged.
        var open = await Assert.ThrowsAsync<InvalidOperationException>(() => client.Products().Query().ExecuteAsync());

        Assert.Equal(new[] { "not found", "rate limited 429", "default CalrezoRateLimitException" }, seen);
        Assert.Equal(2, callsAfterList - callsBeforeList);
        Assert.Equal(callsAfterList, handler.Calls);
        Assert.Contains("Circuit breaker is open", open.Message);
    }

    [Fact]
    public async Task Throwing_callback_leaves_the_error_to_the_default_and_the_circuit_lets_a_call_through_after_its_timeout()
    {
        var failing = true;
        var defaulted = 0;
        // The lambda reads failing on each request, so setting it to false later stops the faults.
        var handler = new FaultHandler((r, call) => failing && r.RequestUri!.AbsolutePath == "/api/v1/products" ? FaultHandler.Status(429) : null);
        using var client = await ClientAsync(handler, h => h
            .WithRetryPolicy(0, TimeSpan.Zero)
            .OnException<CalrezoApiException>(e => throw new InvalidOperationException("callback bug"))
            .WithDefaultHandler(e => { defaulted++; return Task.CompletedTask; })
            .WithCircuitBreaker(failureThreshold: 1, resetTimeout: TimeSpan.FromMilliseconds(500)));

        await Assert.ThrowsAsync<CalrezoRateLimitException>(() => client.Products().Query().ExecuteAsync());
        // With a threshold of 1 the first failure opens the circuit. This call is therefore
        // refused and never reaches the default handler, which keeps defaulted at 1.
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.Products().Query().ExecuteAsync());
        // Waiting 700 ms outlasts the 500 ms reset timeout, so the next call is let through, and
        // with faults switched off it succeeds.
        await Task.Delay(700);
        failing = false;
        var page = await client.Products().Query().Take(1).ExecuteAsync();

        Assert.NotNull(page);
        Assert.Equal(1, defaulted);
    }
}
