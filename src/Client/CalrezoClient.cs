using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Configuration;
using BridaRio.Exceptions;
using BridaRio.Logging;

namespace BridaRio.Client;

#region Main Client

/// <summary>
/// Main Calrezo client with fluent configuration capabilities
/// </summary>
public sealed class CalrezoClient : IDisposable
{
    private readonly BaseCalrezoClient _client;
    private readonly ErrorHandler _errorHandler;
    private readonly ICalrezoLogger? _logger;
    private readonly ConcurrentDictionary<string, object> _contextData;
    private bool _disposed;

    /// <summary>
    /// Create a new Calrezo client instance
    /// </summary>
    public CalrezoClient(BaseCalrezoClient client, ICalrezoLogger? logger = null)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));
        // The error handler is owned by this client and shared by every builder it creates, so
        // WithErrorHandling affects all of them.
        _errorHandler = new ErrorHandler(logger);
        _logger = logger;
        _contextData = new ConcurrentDictionary<string, object>();
    }

    /// <summary>
    /// Create a new Calrezo client from a configuration and an optional HttpClient
    /// </summary>
    public static CalrezoClient Create(CalrezoConfiguration configuration, HttpClient? httpClient = null, ICalrezoLogger? logger = null)
    {
        return new CalrezoClient(new BaseCalrezoClient(configuration, httpClient), logger);
    }

    /// <summary>
    /// Create a fully configured Calrezo client from builder configuration.
    /// </summary>
    public static async Task<CalrezoClient> CreateClientAsync(
        Action<CalrezoConfigurationBuilder> configureClient,
        string jwtToken,
        Action<ErrorHandler>? configureErrorHandling = null,
        ICalrezoLogger? logger = null,
        CancellationToken cancellationToken = default)
    {
        logger?.LogDebug("Creating CalrezoClient Configuration");
        var configBuilder = new CalrezoConfigurationBuilder();
        configureClient(configBuilder);

        var config = configBuilder.Build();
        logger?.LogDebug("CalrezoClient Configuration created");

        // Create BaseCalrezoClient with minimal config, then initialize with JWT token
        var client = new BaseCalrezoClient(config, null);

        logger?.LogInformation("Initializing CalrezoClient with JWT token");
        // Initialization must finish before the wrapper is created, so a failed token exchange
        // throws here, after the base client is disposed, and no client is returned.
        try
        {
            await client.InitializeAsync(jwtToken, cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            client.Dispose();
            throw;
        }
        logger?.LogInformation("CalrezoClient Initialized");

        var calrezoClient = new CalrezoClient(client, logger);

        if (configureErrorHandling is not null)
            calrezoClient.WithErrorHandling(configureErrorHandling);

        return calrezoClient;
    }

    /// <summary>
    /// Create a Calrezo client from an existing BaseCalrezoClient
    /// </summary>
    public static CalrezoClient From(BaseCalrezoClient baseClient, ICalrezoLogger? logger = null)
    {
        return new CalrezoClient(baseClient, logger);
    }

    /// <summary>
    /// Configure authentication with JWT token
    /// </summary>
    public async Task<CalrezoClient> WithAuthenticationAsync(string jwtToken, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        await _client.InitializeAsync(jwtToken, cancellationToken).ConfigureAwait(false);
        return this;
    }

    /// <summary>
    /// Configure error handling policies
    /// </summary>
    public CalrezoClient WithErrorHandling(Action<ErrorHandler> configure)
    {
        ThrowIfDisposed();
        if (configure == null) throw new ArgumentNullException(nameof(configure));

        configure(_errorHandler);
        // The handler is set up first and then copied into the request retry policy, so its
        // settings reach requests made through the underlying client.
        _errorHandler.ApplyRetryPolicy(_client.RequestRetryPolicy);
        return this;
    }

    /// <summary>
    /// Add context data for operations
    /// </summary>
    public CalrezoClient WithContext(string key, object value)
    {
        ThrowIfDisposed();
        _contextData[key] = value;
        return this;
    }

    /// <summary>
    /// Access fluent product operations
    /// </summary>
    public ProductBuilder Products()
    {
        ThrowIfDisposed();
        return new ProductBuilder(_client.Products, _errorHandler, _logger);
    }

    /// <summary>
    /// Access fluent customer operations
    /// </summary>
    public CustomerBuilder Customers()
    {
        ThrowIfDisposed();
        return new CustomerBuilder(_client.Customers, _errorHandler, _logger);
    }

    /// <summary>
    /// Access fluent branch operations
    /// </summary>
    public BranchBuilder Branches()
    {
        ThrowIfDisposed();
        // Null is passed as the fourth argument to BranchBuilder.
        return new BranchBuilder(_client.Branches, _errorHandler, _logger, null);
    }

    /// <summary>
    /// Access fluent SKU operations
    /// </summary>
    public SkuBuilder Skus()
    {
        ThrowIfDisposed();
        return new SkuBuilder(_client.SkUs, _errorHandler, _logger);
    }

    /// <summary>
    /// Create a batch operation builder
    /// </summary>
    public BatchOperationBuilder Batch()
    {
        ThrowIfDisposed();
        return new BatchOperationBuilder(_client, _errorHandler, _logger);
    }

    /// <summary>
    /// Create a quick setup builder for streamlined store configuration
    /// </summary>
    public QuickSetupBuilder QuickSetup()
    {
        ThrowIfDisposed();
        return new QuickSetupBuilder(_client, _errorHandler, _logger);
    }

    /// <summary>
    /// Access underlying simple client
    /// </summary>
    public BaseCalrezoClient GetUnderlyingClient()
    {
        ThrowIfDisposed();
        return _client;
    }

    /// <summary>
    /// Get client context data
    /// </summary>
    public IReadOnlyDictionary<string, object> GetContext()
    {
        // GetContext does not check for disposal. After Dispose it returns the live dictionary,
        // which is empty by then.
        return _contextData;
    }

    public void Dispose()
    {
        // Calling Dispose more than once is harmless, and this method is not synchronized.
        if (_disposed)
            return;

        _client.Dispose();
        _contextData.Clear();
        _disposed = true;
    }

    private void ThrowIfDisposed()
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(CalrezoClient));
    }
}

#endregion
