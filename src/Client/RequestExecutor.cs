/*
 * Sends a RequestData through the shared HttpClient and retries it. ExecuteWithRetryAsync loops
 * over ExecuteAsync, which builds a new message on each attempt, runs the configured hooks and
 * sends it. Replayable methods are retried on 5xx, 429 and 408 responses, on HttpRequestException
 * and on timeouts. Between attempts it waits for the server's Retry-After or for a growing backoff
 * delay.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Configuration;
using BridaRio.Logging;

namespace BridaRio.Client;

/// <summary>
/// Sends transport requests, retrying replayable methods on transient failures
/// with exponential backoff or the server's Retry-After.
/// </summary>
internal sealed class RequestExecutor
{
    private readonly HttpClient _httpClient;
    private readonly CalrezoConfiguration _configuration;
    private readonly ICalrezoLogger? _logger;

    internal RequestExecutor(HttpClient httpClient, CalrezoConfiguration configuration,
        ICalrezoLogger? logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _logger = logger;
    }

    internal async Task<HttpResponseMessage> ExecuteWithRetryAsync(RequestData data,
        CancellationToken cancellationToken)
    {
        var policy = _configuration.RetryPolicy;
        // POST, PATCH and other methods get no retries, so their first response or exception goes
        // straight back.
        var maxRetries = CanReplay(data.Method) ? policy.MaxRetries : 0;
        var delay = policy.InitialDelay;

        for (var attempt = 0; ; attempt++)
        {
            TimeSpan? retryAfter = null;
            try
            {
                var response = await ExecuteAsync(data, cancellationToken).ConfigureAwait(false);
                // The last allowed attempt returns even a retryable status, so the caller gets the
                // final response instead of an exception.
                if (attempt >= maxRetries || !ShouldRetry(response))
                    return response;

                // Retry-After has to be read before the response is disposed.
                retryAfter = RetryAfterOf(response);
                response.Dispose();
            }
            catch (HttpRequestException) when (attempt < maxRetries)
            {
            }
            catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested &&
                                                attempt < maxRetries)
            {
                // A timeout rather than a caller cancellation; retry.
            }
            _logger?.LogWarning("Retrying HTTP request after attempt {0}", attempt + 1);
            // A positive Retry-After wins. A past date or zero falls back to the backoff delay,
            // and cancellation during the wait throws.
            await Task.Delay(retryAfter.HasValue && retryAfter.Value > TimeSpan.Zero ? retryAfter.Value : delay,
                cancellationToken).ConfigureAwait(false);
            // The delay grows even when Retry-After was used. Example: with an initial 1 s, a
            // multiplier of 2 and a 10 s cap, the waits are 1, 2, 4, 8, 10, 10 s.
            delay = TimeSpan.FromMilliseconds(Math.Min(
                delay.TotalMilliseconds * policy.BackoffMultiplier,
                policy.MaxDelay.TotalMilliseconds));
        }
    }

    internal async Task<HttpResponseMessage> ExecuteAsync(RequestData data,
        CancellationToken cancellationToken)
    {
        // The message is disposed in finally in every case. A returned response is not disposed
        // here and belongs to the caller.
        var request = data.CreateRequest();
        try
        {
            _configuration.OnBeforeRequest?.Invoke(request);
            // ResponseHeadersRead returns once the headers arrive, so the body is still unread and
            // the caller must read and dispose it.
            var response = await _httpClient.SendAsync(request,
                HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            try
            {
                _configuration.OnAfterResponse?.Invoke(response);
                return response;
            }
            catch
            {
                // If the after-response hook throws, the response is disposed before the exception
                // goes on.
                response.Dispose();
                throw;
            }
        }
        finally { request?.Dispose(); }
    }

    /// <summary>The wait a Retry-After header asks for, in seconds or until its date; null without one.</summary>
    internal static TimeSpan? RetryAfterOf(HttpResponseMessage response) =>
        response.Headers.RetryAfter?.Date is { } absolute ? absolute - DateTimeOffset.UtcNow : response.Headers.RetryAfter?.Delta;

    private static bool CanReplay(HttpMethod method) =>
        method == HttpMethod.Get || method == HttpMethod.Head || method == HttpMethod.Options ||
        method == HttpMethod.Put || method == HttpMethod.Delete;

    private static bool ShouldRetry(HttpResponseMessage response) =>
        (int)response.StatusCode is >= 500 and <= 599 ||
        response.StatusCode == (HttpStatusCode)429 ||
        response.StatusCode == HttpStatusCode.RequestTimeout;
}
