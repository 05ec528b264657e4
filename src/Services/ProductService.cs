using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Client;
using BridaRio.Exceptions;
using BridaRio.Logging;
using BridaRio.Models;

namespace BridaRio.Services
{
    /// <summary>
    /// Provides methods for managing products through the Calrezo API.
    /// </summary>
    /// <remarks>
    /// This service handles all product-related operations including creating, searching,
    /// updating, and deleting products. It implements comprehensive error handling,
    /// logging, and resilience patterns for production use.
    /// </remarks>
    internal sealed class ProductService : IProductService, IDisposable
    {
        private readonly BaseCalrezoClient _client;
        private readonly ICalrezoLogger<ProductService> _logger;
        private readonly SemaphoreSlim _operationLimiter;

        // Metrics
        private long _totalOperations;
        private long _successfulOperations;
        private long _failedOperations;
        private volatile bool _disposed;

        // Configuration
        private const int MaxConcurrentOperations = 50;
        private const int MaxRetryAttempts = 3;
        private const int RetryDelayMilliseconds = 1000;

        // Thread safety
        private readonly object _disposeLock = new object();

        /// <summary>
        /// Initializes a new instance of the ProductService class.
        /// </summary>
        /// <param name="client">The HTTP client for API communication.</param>
        /// <param name="logger">Optional logger for diagnostic information.</param>
        /// <exception cref="ArgumentNullException">Thrown when client is null.</exception>
        public ProductService(BaseCalrezoClient client, ICalrezoLogger<ProductService>? logger = null)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
            _logger = logger;
            // The initial and maximum counts are equal, so at most 50 write operations run
            // concurrently. Release must be called exactly once per successful WaitAsync.
            _operationLimiter = new SemaphoreSlim(MaxConcurrentOperations, MaxConcurrentOperations);

            _logger?.LogInformation("ProductService initialized with max {MaxConcurrent} concurrent operations",
                MaxConcurrentOperations);
        }

        /// <inheritdoc />
        public async Task<ProductResponse> CreateAsync(
            ProductRequest request,
            CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();

            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // The tracker is disposed after the catch block, so its trace log reflects the error
            // recorded by SetError.
            using var operation = StartOperation(nameof(CreateAsync));
            operation.SetTag("product.iv_id", request.IvId);

            // The slot is taken after the argument checks, so invalid calls never occupy it. The
            // finally below releases it only on paths that actually acquired it. If cancellation
            // happens during the wait, the release is never reached.
            await _operationLimiter.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                ValidateProductRequest(request);

                var httpRequest = _client.CreateRequest(
                    HttpMethod.Post,
                    "/api/v1/products",
                    request);

                var response = await ExecuteWithResilienceAsync(
                    () => _client.ExecuteRequestAsync<ProductCreateResponse>(httpRequest, cancellationToken),
                    "CreateProduct",
                    cancellationToken).ConfigureAwait(false);

                RecordSuccess();
                _logger?.LogInformation("Product created with IV ID: {IvId}", response.Data.IvId);

                // The create response supplies only the new IV ID, so the full product is read
                // back. A failure in this read lands in the catch below and is counted as a
                // failure, even though RecordSuccess has already been called for the create.
                return await GetByIvIdAsync(response.Data.IvId, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                RecordFailure();
                operation.SetError(ex);
                LogError(nameof(CreateAsync), ex);
                // CalrezoExceptions and cancellations pass through unchanged. All others
                // are wrapped together with the operation name and the IV ID.
                throw EnhanceException(ex, nameof(CreateAsync), request.IvId);
            }
            finally
            {
                _operationLimiter.Release();
            }
        }

        /// <inheritdoc />
        public async Task<ProductResponse> GetByIvIdAsync(
            string ivId,
            CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();
            ValidateIvId(ivId);

            // Reads and lists do not take a limiter slot, so only create, update and delete count
            // against the 50 concurrent operations.
            using var operation = StartOperation(nameof(GetByIvIdAsync));
            operation.SetTag("product.iv_id", ivId);

            try
            {
                var httpRequest = _client.CreateRequest(
                    HttpMethod.Get,
                    $"/api/v1/products/iv/{Uri.EscapeDataString(ivId)}");

                var response = await ExecuteWithResilienceAsync(
                    () => _client.ExecuteRequestAsync<ProductResponse>(httpRequest, cancellationToken),
                    "GetProductByIvId",
                    cancellationToken).ConfigureAwait(false);

                RecordSuccess();
                return response;
            }
            catch (Exception ex)
            {
                RecordFailure();
                operation.SetError(ex);
                LogError(nameof(GetByIvIdAsync), ex);
                throw EnhanceException(ex, nameof(GetByIvIdAsync), ivId);
            }
        }

        /// <inheritdoc />
        public async Task<ProductResponse> UpdateAsync(
            string ivId,
            ProductRequest request,
            CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();
            ValidateIvId(ivId);

            if (request == null)
                throw new ArgumentNullException(nameof(request));

            using var operation = StartOperation(nameof(UpdateAsync));
            operation.SetTag("product.iv_id", ivId);

            await _operationLimiter.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Ensure the IV ID in request matches the URL parameter
                request.IvId = ivId;

                ValidateProductRequest(request, isUpdate: true);

                var httpRequest = _client.CreateRequest(
                    HttpMethod.Put,
                    $"/api/v1/products/iv/{Uri.EscapeDataString(ivId)}",
                    request);

                await ExecuteWithResilienceAsync(
                    () => _client.ExecuteRequestAsync<ProductUpdateResponse>(httpRequest, cancellationToken),
                    "UpdateProduct",
                    cancellationToken).ConfigureAwait(false);

                RecordSuccess();
                _logger?.LogInformation("Product updated with IV ID: {IvId}", ivId);

                // Return the updated product
                return await GetByIvIdAsync(ivId, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                RecordFailure();
                operation.SetError(ex);
                LogError(nameof(UpdateAsync), ex);
                throw EnhanceException(ex, nameof(UpdateAsync), ivId);
            }
            finally
            {
                _operationLimiter.Release();
            }
        }

        /// <inheritdoc />
        public async Task DeleteAsync(
            string ivId,
            CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();
            ValidateIvId(ivId);

            using var operation = StartOperation(nameof(DeleteAsync));
            operation.SetTag("product.iv_id", ivId);

            await _operationLimiter.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var httpRequest = _client.CreateRequest(
                    HttpMethod.Delete,
                    $"/api/v1/products/iv/{Uri.EscapeDataString(ivId)}");

                await ExecuteWithResilienceAsync(
                    async () =>
                    {
                        await _client.ExecuteRequestAsync(httpRequest, cancellationToken).ConfigureAwait(false);
                        return (object?)null;
                    },
                    "DeleteProduct",
                    cancellationToken).ConfigureAwait(false);

                RecordSuccess();
                _logger?.LogInformation("Product deleted with IV ID: {IvId}", ivId);
            }
            catch (Exception ex)
            {
                RecordFailure();
                operation.SetError(ex);
                LogError(nameof(DeleteAsync), ex);
                throw EnhanceException(ex, nameof(DeleteAsync), ivId);
            }
            finally
            {
                _operationLimiter.Release();
            }
        }

        /// <inheritdoc />
        public async Task<ProductListResponse> ListAsync(
            ProductListRequest request,
            CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();

            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // Validation happens before StartOperation, so rejected list requests do not increase
            // the total operation count.
            ValidateListRequest(request);

            using var operation = StartOperation(nameof(ListAsync));
            operation.SetTag("products.page", request.Page);
            operation.SetTag("products.limit", request.Limit);

            try
            {
                var queryString = BuildQueryString(request);
                var httpRequest = _client.CreateRequest(
                    HttpMethod.Get,
                    $"/api/v1/products{queryString}");

                var response = await ExecuteWithResilienceAsync(
                    () => _client.ExecuteRequestAsync<ProductListResponse>(httpRequest, cancellationToken),
                    "ListProducts",
                    cancellationToken).ConfigureAwait(false);

                RecordSuccess();
                _logger?.LogDebug("Retrieved {Count} products from page {Page}",
                    response.Data.Count, request.Page);

                return response;
            }
            catch (Exception ex)
            {
                RecordFailure();
                operation.SetError(ex);
                LogError(nameof(ListAsync), ex);
                throw EnhanceException(ex, nameof(ListAsync), null);
            }
        }

        /// <inheritdoc />
        public async Task<IEnumerable<ProductResponse>> ListAllAsync(
            ProductListRequest? request = null,
            CancellationToken cancellationToken = default)
        {
            var results = new List<ProductResponse>();
            // The caller's request is cloned so that advancing Page never changes the object the
            // caller passed in. Any Page value supplied by the caller is ignored, and paging
            // always starts at 1.
            var currentRequest = request != null ? CloneProductListRequest(request) : new ProductListRequest();
            currentRequest.Page = 1;

            while (true)
            {
                ProductListResponse response;

                try
                {
                    response = await ListAsync(currentRequest, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "Error fetching page {Page} during ListAllAsync", currentRequest.Page);
                    // The exception is rethrown as-is, so pages already collected are dropped and
                    // the caller sees the error from ListAsync.
                    throw;
                }

                results.AddRange(response.Data);

                // Paging continues until the server reports no next page. The loop has no page
                // cap, so the number of calls depends entirely on the server's HasNext.
                if (!response.HasNext)
                    break;

                currentRequest.Page++;
            }

            _logger?.LogInformation("Retrieved total of {Count} products", results.Count);
            return results;
        }

        /// <summary>
        /// Builds a URL query string from the provided parameters.
        /// </summary>
        /// <param name="request">The product list request containing filter parameters.</param>
        /// <returns>A formatted query string including the leading '?' character.</returns>
        private static string BuildQueryString(ProductListRequest request)
        {
            var parameters = new Dictionary<string, string>
            {
                ["page"] = request.Page.ToString(),
                ["limit"] = request.Limit.ToString()
            };

            if (request.Enabled.HasValue)
                parameters["enabled"] = request.Enabled.Value.ToString().ToLowerInvariant();

            // Whitespace-only filters are omitted rather than sent as empty constraints.
            if (!string.IsNullOrWhiteSpace(request.CategoryId))
                parameters["category_id"] = request.CategoryId;

            if (!string.IsNullOrWhiteSpace(request.BrandId))
                parameters["brand_id"] = request.BrandId;

            if (!string.IsNullOrWhiteSpace(request.Search))
                parameters["search"] = request.Search;

            if (request.IsFastMoving.HasValue)
                parameters["is_fast_moving"] = request.IsFastMoving.Value.ToString().ToLowerInvariant();

            if (request.IsRefrigerated.HasValue)
                parameters["is_refrigerated"] = request.IsRefrigerated.Value.ToString().ToLowerInvariant();

            if (request.IsQuickCommerce.HasValue)
                parameters["is_quick_commerce"] = request.IsQuickCommerce.Value.ToString().ToLowerInvariant();

            return BuildQueryStringFromDictionary(parameters);
        }

        /// <summary>
        /// Builds a URL query string from a dictionary of parameters.
        /// </summary>
        /// <param name="parameters">The parameters to include in the query string.</param>
        /// <returns>A formatted query string.</returns>
        private static string BuildQueryStringFromDictionary(Dictionary<string, string> parameters)
        {
            if (parameters == null || parameters.Count == 0)
                return string.Empty;

            // The leading "?" is added before the loop. If every value were filtered out, the
            // result would be a bare "?".
            var queryBuilder = new StringBuilder("?");
            bool first = true;

            // Empty values are skipped. An empty page or limit string cannot occur, because these
            // values come from integer ToString.
            foreach (var p in parameters.Where(p => !string.IsNullOrEmpty(p.Value)))
            {
                if (!first) queryBuilder.Append("&");
                // Keys and values are percent-encoded, so search text containing "&" or "=" cannot
                // split into extra parameters. For example, a search of "a&b" becomes
                // "search=a%26b".
                queryBuilder.Append(Uri.EscapeDataString(p.Key));
                queryBuilder.Append("=");
                queryBuilder.Append(Uri.EscapeDataString(p.Value));
                first = false;
            }

            return queryBuilder.ToString();
        }


        /// <summary>
        /// Creates a shallow copy of a ProductListRequest to avoid modifying the original.
        /// </summary>
        /// <param name="source">The source request to clone.</param>
        /// <returns>A new instance with the same values as the source.</returns>
        private static ProductListRequest CloneProductListRequest(ProductListRequest source)
        {
            // The shallow copy is sufficient because every copied member is a value type, a
            // nullable or a string.
            return new ProductListRequest
            {
                Page = source.Page,
                Limit = source.Limit,
                Enabled = source.Enabled,
                CategoryId = source.CategoryId,
                BrandId = source.BrandId,
                Search = source.Search,
                IsFastMoving = source.IsFastMoving,
                IsRefrigerated = source.IsRefrigerated,
                IsQuickCommerce = source.IsQuickCommerce
            };
        }

        /// <summary>
        /// Executes an operation with retry logic for transient failures.
        /// </summary>
        /// <typeparam name="TResult">The type of the operation result.</typeparam>
        /// <param name="operation">The operation to execute.</param>
        /// <param name="operationName">The name of the operation for logging.</param>
        /// <param name="cancellationToken">Cancellation token for the operation.</param>
        /// <returns>The operation result.</returns>
        /// <exception cref="InvalidOperationException">Thrown when all retry attempts fail.</exception>
        private async Task<TResult> ExecuteWithResilienceAsync<TResult>(
            Func<Task<TResult>> operation,
            string operationName,
            CancellationToken cancellationToken) where TResult : class
        {
            var attempt = 0;
            Exception? lastException = null;

            while (attempt < MaxRetryAttempts)
            {
                attempt++;

                try
                {
                    return await operation().ConfigureAwait(false);
                }
                 catch (Exception ex) when (IsTransientError(ex) && attempt < MaxRetryAttempts)
                {
                    lastException = ex;
                    _logger?.LogWarning(
                        "Transient error in {Operation}. Attempt {Attempt}/{MaxAttempts}. Retrying in {Delay}ms: {Error}",
                        operationName, attempt, MaxRetryAttempts, RetryDelayMilliseconds * attempt, ex.Message);

                    // The wait grows linearly with the attempt number: 1000 ms after the first
                    // failure and 2000 ms after the second. Cancelling the token ends the wait at
                    // once instead of waiting out the delay.
                    await Task.Delay(RetryDelayMilliseconds * attempt, cancellationToken).ConfigureAwait(false);
                }
            }

            // This is reached only if the loop ends without returning or throwing. When a
            // transient error was recorded, that exception is rethrown as the reported cause.
            throw lastException ?? new InvalidOperationException(
                $"Operation {operationName} failed after {MaxRetryAttempts} attempts");
        }

        /// <summary>
        /// Determines if an exception represents a transient failure worth retrying.
        /// </summary>
        /// <param name="ex">The exception to evaluate.</param>
        /// <returns>True if the exception is transient and should trigger a retry.</returns>
        private static bool IsTransientError(Exception ex)
        {
            // TaskCanceledException counts as transient, so an HTTP timeout gets retried. A
            // cancelled token still stops the whole sequence because the following Task.Delay
            // observes it. API errors are retried only for status 500 and above; 4xx responses
            // fail on the first attempt.
            return ex is HttpRequestException ||
                   ex is TaskCanceledException ||
                   ex is TimeoutException ||
                   (ex is CalrezoApiException apiEx && (int)apiEx.StatusCode >= 500);
        }

        /// <summary>
        /// Validates an IV ID parameter.
        /// </summary>
        /// <param name="ivId">The IV ID to validate.</param>
        /// <exception cref="ArgumentException">Thrown when IV ID is invalid.</exception>
        private static void ValidateIvId(string ivId)
        {
            if (string.IsNullOrWhiteSpace(ivId))
                throw new ArgumentException("IV ID cannot be null or empty", nameof(ivId));

            // The limit is 100 characters, counted before escaping. Checks run before any tracker
            // or slot is created, so invalid IDs are not counted in the metrics.
            if (ivId.Length > 100)
                throw new ArgumentException("IV ID cannot exceed 100 characters", nameof(ivId));
        }

        /// <summary>
        /// Validates a product create or update request parameters.
        /// </summary>
        /// <param name="request">The request to validate.</param>
        /// <param name="isUpdate">On update the names are checked only when they are sent.</param>
        /// <exception cref="CalrezoValidationException">Thrown when request is invalid.</exception>
        private static void ValidateProductRequest(ProductRequest request, bool isUpdate = false)
        {
            // All rule failures are gathered so that one exception reports every problem, joined
            // by "; ".
            var validationErrors = new List<string>();

            if (string.IsNullOrWhiteSpace(request.IvId))
                validationErrors.Add("Product IV ID is required");

            if ((!isUpdate || request.NameEn != null) && string.IsNullOrWhiteSpace(request.NameEn))
                validationErrors.Add("English name is required");

            if ((!isUpdate || request.NameAr != null) && string.IsNullOrWhiteSpace(request.NameAr))
                validationErrors.Add("Arabic name is required");

            // Zero is accepted; only negative prices are rejected.
            if (request.AveragePriceAfterVat < 0)
                validationErrors.Add("AveragePriceAfterVat cannot be negative");

            if (validationErrors.Count > 0)
                throw new CalrezoValidationException($"Product validation failed: {string.Join("; ", validationErrors)}");
        }

        /// <summary>
        /// Validates a ProductListRequest parameters.
        /// </summary>
        /// <param name="request">The request to validate.</param>
        /// <exception cref="CalrezoValidationException">Thrown when request is invalid.</exception>
        private static void ValidateListRequest(ProductListRequest request)
        {
            var validationErrors = new List<string>();

            if (request.Page < 1)
                validationErrors.Add("Page must be at least 1");

            // The accepted range is 1 to 100 inclusive. For example, a Limit of 100 passes and a
            // Limit of 101 fails.
            if (request.Limit < 1 || request.Limit > 100)
                validationErrors.Add("Limit must be between 1 and 100");

            if (validationErrors.Count > 0)
                throw new CalrezoValidationException(
                    $"List request validation failed: {string.Join("; ", validationErrors)}");
        }

        /// <summary>
        /// Starts tracking an operation for diagnostics purposes.
        /// </summary>
        /// <param name="operationName">The name of the operation being tracked.</param>
        /// <returns>An operation tracker that should be disposed when the operation completes.</returns>
        private OperationTracker StartOperation(string operationName)
        {
            // The total is incremented when tracking starts. It therefore includes calls that
            // later succeed or fail, and their sum can differ from the total.
            Interlocked.Increment(ref _totalOperations);
            return new OperationTracker(operationName, _logger);
        }

        /// <summary>
        /// Enhances an exception with product-specific context information.
        /// </summary>
        /// <param name="ex">The exception to enhance.</param>
        /// <param name="operation">The name of the operation that failed.</param>
        /// <param name="productId">The product ID involved in the operation.</param>
        /// <returns>An enhanced exception with additional context.</returns>
        private static Exception EnhanceException(Exception ex, string operation, string? productId)
        {
            if (ex is CalrezoException or OperationCanceledException)
                return ex;

            return new CalrezoOperationException(
                $"Product service operation '{operation}' failed" + (productId != null ? $" for product {productId}" : ""),
                ex)
            {
                OperationName = operation
            };
        }

        /// <summary>
        /// Records a successful operation for metrics.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RecordSuccess() => Interlocked.Increment(ref _successfulOperations);

        /// <summary>
        /// Records a failed operation for metrics.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RecordFailure() => Interlocked.Increment(ref _failedOperations);

        /// <summary>
        /// Logs an error with operation context.
        /// </summary>
        /// <param name="operation">The name of the operation that failed.</param>
        /// <param name="ex">The exception that occurred.</param>
        private void LogError(string operation, Exception ex)
        {
            // The counters are read without Interlocked, so the logged values are a point-in-time
            // snapshot that concurrent calls may be changing.
            _logger?.LogError(ex,
                "ProductService operation '{Operation}' failed. Total: {Total}, Success: {Success}, Failed: {Failed}",
                operation, _totalOperations, _successfulOperations, _failedOperations);
        }

        /// <summary>
        /// Throws an exception if the service has been disposed.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Thrown when the service is disposed.</exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ThrowIfDisposed()
        {
            // Only entry points check this flag. Operations already in progress continue after
            // Dispose.
            if (_disposed)
                throw new ObjectDisposedException(nameof(ProductService));
        }

        /// <summary>
        /// Releases all resources used by the ProductService.
        /// </summary>
        public void Dispose()
        {
            // This unlocked check is a fast path. The check repeated under the lock makes disposal
            // run only once when threads race.
            if (_disposed)
                return;

            lock (_disposeLock)
            {
                if (_disposed)
                    return;

                _operationLimiter?.Dispose();
                _logger?.LogInformation(
                    "ProductService disposed. Operations - Total: {Total}, Success: {Success}, Failed: {Failed}",
                    _totalOperations, _successfulOperations, _failedOperations);

                // The flag is set last, so calls that check it during disposal can still reach a
                // limiter that is being disposed.
                _disposed = true;
            }
        }

        /// <summary>
        /// Tracks an operation for metrics and logging purposes.
        /// </summary>
        private sealed class OperationTracker : IDisposable
        {
            private readonly string _operationName;
            private readonly ICalrezoLogger? _logger;
            private readonly Stopwatch _stopwatch;
            private readonly Dictionary<string, object?> _tags;
            private Exception? _error;
            private bool _disposed;

            public OperationTracker(string operationName, ICalrezoLogger? logger)
            {
                _operationName = operationName ?? throw new ArgumentNullException(nameof(operationName));
                _logger = logger;
                _stopwatch = Stopwatch.StartNew();
                _tags = new Dictionary<string, object?>
                {
                    ["service"] = nameof(ProductService),
                    ["operation.start_time"] = DateTime.UtcNow
                };
            }

            /// <summary>
            /// Sets a tag for the operation.
            /// </summary>
            /// <param name="key">The tag key.</param>
            /// <param name="value">The tag value.</param>
            public void SetTag(string key, object? value)
            {
                if (_disposed)
                    throw new ObjectDisposedException(nameof(OperationTracker));

                // Null values and empty keys are dropped silently rather than stored.
                if (!string.IsNullOrEmpty(key) && value != null)
                    _tags[key] = value;
            }

            /// <summary>
            /// Records an error that occurred during the operation.
            /// </summary>
            /// <param name="error">The error that occurred.</param>
            public void SetError(Exception error)
            {
                if (_disposed)
                    throw new ObjectDisposedException(nameof(OperationTracker));

                _error = error;
            }

            /// <summary>
            /// Completes the operation tracking and logs results.
            /// </summary>
            public void Dispose()
            {
                if (_disposed)
                    return;

                _stopwatch.Stop();

                // Tag formatting is done only when trace logging is enabled, which avoids the
                // string work otherwise.
                if (_logger != null && _logger.IsEnabled(LogLevel.Trace))
                {
                    var tagsString = string.Join(", ", _tags.Select(kvp => $"{kvp.Key}={kvp.Value}"));

                    if (_error != null)
                    {
                        _logger.LogTrace(
                            "Operation {OperationName} failed after {ElapsedMs}ms. Tags: {Tags}. Error: {Error}",
                            _operationName, _stopwatch.ElapsedMilliseconds, tagsString, _error.Message);
                    }
                    else
                    {
                        _logger.LogTrace(
                            "Operation {OperationName} completed successfully in {ElapsedMs}ms. Tags: {Tags}",
                            _operationName, _stopwatch.ElapsedMilliseconds, tagsString);
                    }
                }

                // The flag makes a second Dispose a no-op. After this point, SetTag and SetError
                // throw.
                _disposed = true;
            }
        }
    }
}
