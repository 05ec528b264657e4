/*
 * Wraps one HttpClient into an authenticated API client. The constructor builds the request
 * executor, the error parser, the health monitor, a concurrency limit and the service objects, and
 * each service receives this client, whose internal CreateRequest and Execute methods build and
 * send requests. InitializeAsync must succeed before requests carry a bearer token, because
 * CreateRequest copies the stored access token into each new request. Every send goes through
 * SendAsync, which waits for a semaphore slot under a deadline, lets the executor send the
 * request, turns an unsuccessful status into a typed CalrezoException, and records timing and
 * failure per endpoint. Successful bodies are then deserialized, and JObject gets special handling
 * so that empty, non-JSON or non-object bodies still yield an object. Dispose stops the monitor
 * and the disposable services, and it disposes the HttpClient only when the configuration asks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Configuration;
using BridaRio.Exceptions;
using BridaRio.Logging;
using BridaRio.Models;
using BridaRio.Serialization;
using BridaRio.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BridaRio.Client;

/// <summary>
/// Core Calrezo client: transport, authentication and the typed services.
/// </summary>
public sealed class BaseCalrezoClient : IDisposable
{
    private readonly CalrezoConfiguration _configuration;
    private readonly HttpClient _httpClient;
    private readonly RequestExecutor _executor;
    private readonly IErrorParser _errorParser;
    private readonly IHealthMonitor _healthMonitor;
    /// <summary>
    /// Caps how many requests are in flight at MaxConcurrentRequests, with a floor of 1, so a
    /// configured 0 or -5 still allows one request; SendAsync takes a slot before sending and gives
    /// it back in its finally block.
    /// </summary>
    private readonly SemaphoreSlim _concurrency;
    private readonly ICalrezoLogger? _logger;
    /// <summary>
    /// Null until InitializeAsync succeeds. CreateRequest copies the current value into each
    /// request at creation time, so a request built before a later login keeps the older token.
    /// </summary>
    private string? _accessToken;
    private bool _disposed;

    /// <summary>
    /// Creates a client for the API at configuration.BaseUrl; a null HttpClient makes one that this
    /// client owns.
    /// </summary>
    public BaseCalrezoClient(CalrezoConfiguration configuration, HttpClient? httpClient = null)
    {
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _logger = configuration.Logger;
        // An HttpClient made here has no timeout of its own; within this class, the only time
        // limit on a call is the deadline that SendAsync starts from TimeoutSeconds.
        _httpClient = httpClient ?? new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        // A BaseAddress already set on a passed-in HttpClient takes precedence over
        // configuration.BaseUrl, which is used only when none is set.
        if (_httpClient.BaseAddress == null)
            _httpClient.BaseAddress = new Uri(configuration.BaseUrl);
        _executor = new RequestExecutor(_httpClient, configuration, _logger);
        _errorParser = new EnhancedErrorParser(ClientSerialization.Settings, _logger);
        _healthMonitor = new HealthMonitor(_logger);
        // The monitor runs from construction until Dispose calls Stop; SendAsync feeds it one
        // metrics record per request.
        _healthMonitor.Start();
        _concurrency = new SemaphoreSlim(Math.Max(1, configuration.MaxConcurrentRequests));

        // Only these four services receive a typed logger, and only these four are disposed by
        // Dispose, and then only when they implement IDisposable.
        Products = new ProductService(this, LoggerFor<ProductService>());
        Customers = new CustomerService(this, LoggerFor<CustomerService>());
        Branches = new BranchService(this, LoggerFor<BranchService>());
        SkUs = new SkuService(this, LoggerFor<SkuService>());
        Offers = new OfferService(this);
        Integrations = new IntegrationService(this);
        Health = new HealthService(this);
        Queue = new QueueService(this);
        PublicApi = new PublicApiService(this);
    }

    /// <summary>Product operations.</summary>
    public IProductService Products { get; }

    /// <summary>Customer, address and customer group operations.</summary>
    public ICustomerService Customers { get; }

    /// <summary>Branch operations.</summary>
    public IBranchService Branches { get; }

    /// <summary>SKU operations.</summary>
    public ISkuService SkUs { get; }

    /// <summary>Offer operations.</summary>
    public IOfferService Offers { get; }

    /// <summary>Integration operations.</summary>
    public IIntegrationService Integrations { get; }

    /// <summary>Health, ping and telemetry.</summary>
    public IHealthService Health { get; }

    /// <summary>Background job queue.</summary>
    public IQueueService Queue { get; }

    /// <summary>Every endpoint as a raw JSON call.</summary>
    public IPublicApiService PublicApi { get; }

    /// <summary>The retry policy that every request of this client follows.</summary>
    public RetryPolicy RequestRetryPolicy => _configuration.RetryPolicy;

    /// <summary>
    /// Exchanges the JWT for an access token ("Login via token") that becomes the bearer of every
    /// later request.
    /// </summary>
    public async Task InitializeAsync(string jwtToken, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        if (string.IsNullOrWhiteSpace(jwtToken))
            throw new CalrezoInitializationException("A JWT token is required").WithFailedStep("Authentication");

        // The login POST sends an empty JSON object as its body. Unlike other requests, it carries
        // the JWT as its authorization token in place of the stored access token, which is still
        // null on a first login.
        var request = CreateRequest(HttpMethod.Post, "/api/v1/auth/login", new { });
        request.AuthorizationToken = jwtToken;
        JObject answer;
        try
        {
            answer = await ExecuteRequestAsync<JObject>(request, cancellationToken).ConfigureAwait(false);
        }
        catch (CalrezoException ex)
        {
            throw new CalrezoInitializationException("Token exchange failed: " + ex.Message, ex).WithFailedStep("Authentication");
        }

        // The token is read from the access_token property of the answer. A missing or blank value
        // throws before _accessToken is touched, so an earlier token stays in use.
        var accessToken = answer.Value<string>("access_token");
        if (string.IsNullOrWhiteSpace(accessToken))
            throw new CalrezoInitializationException("Token exchange returned no access token").WithFailedStep("Authentication");

        // A later successful call replaces any earlier token. OnInitialized runs only after the
        // new token is stored, so requests it makes already carry that token.
        _accessToken = accessToken;
        _logger?.LogInformation("Calrezo client initialized");
        _configuration.OnInitialized?.Invoke();
    }

    /// <summary>
    /// Reads the store's existing product and branch counts, initializing first when needed.
    /// </summary>
    public async Task<QuickSetupResult> QuickSetupAsync(string jwtToken, CancellationToken cancellationToken = default)
    {
        // The JWT is used only when no access token is stored yet; an already initialized client
        // ignores it.
        if (_accessToken == null)
            await InitializeAsync(jwtToken, cancellationToken).ConfigureAwait(false);

        var result = new QuickSetupResult(DateTimeOffset.UtcNow);
        // Each listing asks for a page of one item, because only the totals are read: products
        // from TotalCount, and branches from Pagination.TotalItems, which counts as 0 when the
        // answer has no pagination block.
        var products = await Products.ListAsync(new ProductListRequest { Page = 1, Limit = 1 }, cancellationToken).ConfigureAwait(false);
        var branches = await Branches.ListAsync(new BranchListRequest { Page = 1, Limit = 1 }, cancellationToken).ConfigureAwait(false);
        result.ExistingProductCount = products.TotalCount;
        result.ExistingBranchCount = branches.Pagination?.TotalItems ?? 0;
        // A count of 0 marks that setup as needed. Success is set only after both listings
        // returned; a failing listing throws instead of returning a result.
        result.NeedsProductSetup = result.ExistingProductCount == 0;
        result.NeedsBranchSetup = result.ExistingBranchCount == 0;
        result.Success = true;
        result.CompletedAt = DateTimeOffset.UtcNow;
        result.Duration = result.CompletedAt - result.StartedAt;
        return result;
    }

    /// <summary>The configured logger as the typed logger a service takes, or null without one.</summary>
    private ICalrezoLogger<T>? LoggerFor<T>() => _logger == null ? null : new ForwardingLogger<T>(_logger);

    /// <summary>
    /// Each request gets the configured default headers, set by key, so later assignments on the
    /// request, such as Prefer or Content-Type, overwrite a default of the same name.
    /// </summary>
    internal RequestData CreateRequest(HttpMethod method, string path)
    {
        ThrowIfDisposed();
        var request = new RequestData { Method = method, Path = path, AuthorizationToken = _accessToken };
        foreach (var header in _configuration.DefaultHeaders)
            request.Headers[header.Key] = header.Value;
        return request;
    }

    internal RequestData CreateRequest<T>(HttpMethod method, string path, T body)
    {
        var request = CreateRequest(method, path);
        // The body becomes UTF-8 bytes of the JSON made with the shared client settings, so the
        // empty anonymous object used by login is sent as {}.
        request.Content = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, ClientSerialization.Settings));
        return request;
    }

    /// <summary>A POST that asks the server to queue the work and answer 202 with a job.</summary>
    internal RequestData CreateAsyncPostRequest<T>(string path, T body)
    {
        var request = CreateRequest(HttpMethod.Post, path, body);
        request.Headers["Prefer"] = "respond-async";
        return request;
    }

    internal async Task<T> ExecuteRequestAsync<T>(RequestData request, CancellationToken cancellationToken = default)
    {
        // When SendAsync hands back a non-null not-modified value, it is returned as it is and no
        // body is parsed; otherwise the body is deserialized as T, using the media type and
        // status.
        var (status, body, mediaType, notModified) = await SendAsync<T>(request, cancellationToken).ConfigureAwait(false);
        if (notModified != null)
            return notModified;
        return Deserialize<T>(body, mediaType, status);
    }

    /// <summary>
    /// This form checks the status and raises the same typed exceptions as the generic form, but it
    /// never deserializes the body.
    /// </summary>
    internal Task ExecuteRequestAsync(RequestData request, CancellationToken cancellationToken = default) =>
        SendAsync<object>(request, cancellationToken);

    internal async Task<T> ExecuteMultipartRequestAsync<T>(HttpMethod method, string path,
        Action<MultipartFormDataContent> build, CancellationToken cancellationToken = default)
    {
        var request = CreateRequest(method, path);
        // The caller's delegate fills the form. The form is read into request.Content before the
        // multipart content is disposed, and its Content-Type, which carries the part boundary, is
        // copied to the request; without that header the server could not split the parts.
        using (var content = new MultipartFormDataContent())
        {
            build(content);
            request.Content = await BufferedJsonContent.ReadForRetryAsync(content).ConfigureAwait(false);
            request.Headers["Content-Type"] = content.Headers.ContentType!.ToString();
        }
        return await ExecuteRequestAsync<T>(request, cancellationToken).ConfigureAwait(false);
    }

    private async Task<(HttpStatusCode Status, string Body, string? MediaType, T? NotModified)> SendAsync<T>(
        RequestData request, CancellationToken cancellationToken)
    {
        ThrowIfDisposed();
        // The deadline is built from TimeoutSeconds and the caller's token. Its token is passed to
        // the slot wait, the send and the body read, so one timeout spans all three, time spent
        // queueing included.
        using var deadline = RequestDeadline.Start(_configuration.TimeoutSeconds, cancellationToken);
        // The endpoint label drops the query string, so GET /api/v1/branches?page=2 and ?page=3
        // both become "GET /api/v1/branches" and share one metrics entry and log label.
        var endpoint = request.Method + " " + request.Path.Split('?')[0];
        var stopwatch = Stopwatch.StartNew();
        // failed starts true and is cleared only just before the two successful returns, so any
        // exception, a cancellation included, is recorded as a failure in the finally block.
        var failed = true;
        // entered guards the Release. If the wait for a slot times out or is cancelled, no slot
        // was taken, and releasing one anyway would let one more request through than configured.
        var entered = false;
        try
        {
            await _concurrency.WaitAsync(deadline.Token).ConfigureAwait(false);
            entered = true;
            // The response is disposed when this method leaves, so the body is read here and only
            // the status, the body string, the media type and the not-modified value are passed
            // out.
            using var response = await _executor.ExecuteWithRetryAsync(request, deadline.Token).ConfigureAwait(false);
            // When OrderFeedResponse.TryNotModified supplies a value for this response and path,
            // that value is returned with an empty body, before the status is checked or the body
            // read.
            if (OrderFeedResponse.TryNotModified<T>(response, request.Path, out var notModified))
            {
                failed = false;
                return (response.StatusCode, string.Empty, null, notModified);
            }

            var body = await ResponseContent.ReadAsync(response.Content, deadline.Token).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw await CreateExceptionAsync(response, body, deadline.Token).ConfigureAwait(false);

            failed = false;
            return (response.StatusCode, body, response.Content.Headers.ContentType?.MediaType, default);
        }
        catch (OperationCanceledException ex) when (!cancellationToken.IsCancellationRequested)
        {
            var message = $"{endpoint} timed out after {_configuration.TimeoutSeconds} seconds";
            _configuration.OnError?.Invoke(message);
            throw new TimeoutException(message, ex);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogError(ex, "Request {0} failed", endpoint);
            _configuration.OnError?.Invoke(ex.Message);
            throw;
        }
        finally
        {
            if (entered)
                _concurrency.Release();
            // Elapsed time runs from before the slot wait, so time spent queueing counts toward
            // each request's metrics.
            _healthMonitor.RecordRequestMetrics(endpoint, stopwatch.Elapsed, failed);
        }
    }

    private async Task<Exception> CreateExceptionAsync(HttpResponseMessage response, string body, CancellationToken cancellationToken)
    {
        var info = await _errorParser.ParseErrorResponseAsync(body, response.StatusCode, cancellationToken).ConfigureAwait(false);
        // The status picks the exception type. For example, 400 or 422 gives a validation
        // exception with the parsed field errors, 409 a conflict exception that also carries them,
        // and 429 a rate-limit exception with the delay RequestExecutor.RetryAfterOf reads, or
        // zero when it gives none. Any status from 500 up gives a server exception, and others,
        // such as 405, a plain API exception.
        CalrezoException exception = (int)response.StatusCode switch
        {
            400 or 422 => new CalrezoValidationException(info.Message,
                info.ValidationErrors.ConvertAll(e => new ValidationError(e.Field, e.Message, e.Code))),
            401 => new CalrezoAuthenticationException(info.Message),
            403 => new CalrezoAuthorizationException(info.Message),
            404 => new CalrezoNotFoundException(info.Message),
            409 => new CalrezoConflictException(info.Message,
                info.ValidationErrors.ConvertAll(e => new ValidationError(e.Field, e.Message, e.Code))),
            429 => new CalrezoRateLimitException(info.Message,
                RequestExecutor.RetryAfterOf(response) ?? TimeSpan.Zero),
            >= 500 => new CalrezoServerException(info.Message, response.StatusCode),
            _ => new CalrezoApiException(info.Message, response.StatusCode)
        };
        // The request id is always copied. An error code and details are copied only onto API
        // exceptions and only when parsed, so a null leaves the exception's own value, and server
        // diagnostics are copied only onto server exceptions.
        exception.RequestId = info.RequestId!;
        if (exception is CalrezoApiException api)
        {
            if (info.ErrorCode != null)
                api.ErrorCode = info.ErrorCode;
            if (info.Details != null)
                api.Details = info.Details!;
        }
        if (exception is CalrezoServerException server)
            server.ServerDiagnostics = info.ServerDiagnostics!;
        return exception;
    }

    private static T Deserialize<T>(string body, string? mediaType, HttpStatusCode status)
    {
        // A JsonException in either branch becomes a CalrezoSerializationException whose message
        // names T and keeps the parser's message.
        try
        {
            // A JObject caller gets an object for any body. An empty body gives {"status": 204}
            // for a 204; a body that JsonObjectCoercion wraps is returned wrapped; and JSON that
            // is not an object, such as [1,2], becomes {"data": [1,2]}.
            if (typeof(T) == typeof(JObject))
            {
                if (string.IsNullOrWhiteSpace(body))
                    return (T)(object)new JObject { ["status"] = (int)status };
                if (JsonObjectCoercion.TryWrapNonJson(body, mediaType, out var wrapped))
                    return (T)(object)wrapped!;
                // Date strings stay as the server sent them.
                using var reader = new JsonTextReader(new StringReader(body)) { DateParseHandling = DateParseHandling.None };
                var token = JToken.ReadFrom(reader);
                return (T)(object)(token as JObject ?? new JObject { ["data"] = token });
            }

            return JsonConvert.DeserializeObject<T>(body, ClientSerialization.Settings)!;
        }
        catch (JsonException ex)
        {
            throw new CalrezoSerializationException($"Could not read the response as {typeof(T).Name}: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Called when a request is created and again when it is sent, so a request built before
    /// Dispose still fails if it is sent afterwards.
    /// </summary>
    private void ThrowIfDisposed()
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(BaseCalrezoClient));
    }

    /// <summary>
    /// Stops the metrics and disposes the HttpClient when configuration.DisposeHttpClient says so.
    /// </summary>
    public void Dispose()
    {
        // A second call returns at once, so the monitor, the services and the semaphore are
        // disposed only once.
        if (_disposed)
            return;
        _disposed = true;
        _healthMonitor.Stop();
        (Products as IDisposable)?.Dispose();
        (Customers as IDisposable)?.Dispose();
        (Branches as IDisposable)?.Dispose();
        (SkUs as IDisposable)?.Dispose();
        // An HttpClient passed in stays open unless DisposeHttpClient is set, and one made by the
        // constructor is likewise disposed only when that flag is set.
        if (_configuration.DisposeHttpClient)
            _httpClient.Dispose();
        _concurrency.Dispose();
    }
}
