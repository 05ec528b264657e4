/*
 * Exposes the inventory API's SKU endpoints (create, fetch by IV ID, paged list, full update,
 * stock update, delete) as async methods that share one flow. Each method checks disposal and its
 * arguments, opens an OperationTracker, builds the request through BaseCalrezoClient and runs it
 * through ExecuteWithResilienceAsync; on success it records counters, and on failure it logs and
 * rethrows through EnhanceException. Create, update and stock update discard the write response
 * and return a fresh GetByIvIdAsync fetch, so their result is the server's state after the write.
 * The four writing methods hold a slot of a 25-slot semaphore for their whole run, including that
 * nested fetch, while reads take no slot. The counters are shared by all calls, updated with
 * Interlocked, and reported in error logs and on Dispose.
 */
using BridaRio.Client;
using BridaRio.Exceptions;
using BridaRio.Logging;
using BridaRio.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BridaRio.Services
{
    /// <summary>
    /// Implementation of SKU service for Calrezo Inventory API operations.
    /// </summary>
    internal sealed class SkuService : ISkuService, IDisposable
    {
        /// <summary>
        /// Builds and sends every HTTP request; each method passes its own relative path, and the
        /// base address and headers come from this client.
        /// </summary>
        private readonly BaseCalrezoClient _client;
        private readonly ICalrezoLogger<SkuService> _logger;
        /// <summary>
        /// Only CreateAsync, UpdateAsync, UpdateStockAsync and DeleteAsync wait on this, so at most
        /// 25 of those run at once; reads and lists are not limited.
        /// </summary>
        private readonly SemaphoreSlim _operationLimiter;
        private readonly IResiliencePolicy _resiliencePolicy;

        // Performance tracking
        private long _totalOperations;
        /// <summary>
        /// These counters are changed only through Interlocked calls, so concurrent operations can
        /// update them without a lock.
        /// </summary>
        private long _successfulOperations;
        private long _failedOperations;
        /// <summary>
        /// Sum of elapsed milliseconds over successful operations only; LogError and Dispose divide
        /// it by _successfulOperations to get an average.
        /// </summary>
        private long _totalResponseTimeMs;

        // Disposal tracking
        private volatile bool _disposed;
        /// <summary>
        /// Lets Dispose run its cleanup once even if two threads call it together, alongside the
        /// volatile flag checked first.
        /// </summary>
        private readonly object _disposeLock = new object();

        // Constants
        private const int MaxConcurrentOperations = 25;
        /// <summary>
        /// Retry count and base delay are read only by the fallback loop in
        /// ExecuteWithResilienceAsync, which runs when _resiliencePolicy is null.
        /// </summary>
        private const int MaxRetryAttempts = 3;
        private const int RetryDelayMilliseconds = 500;

        /// <summary>
        /// Initializes a new instance of the SkuService class.
        /// </summary>
        /// <param name="client">The base Calrezo client.</param>
        /// <param name="logger">Optional logger instance.</param>
        /// <param name="resiliencePolicy">Optional resilience policy.</param>
        public SkuService(
            BaseCalrezoClient client,
            ICalrezoLogger<SkuService>? logger = null,
            IResiliencePolicy? resiliencePolicy = null)
        {
            // A null client is rejected at once; the logger may stay null, which is why every log
            // call in this class goes through ?. or a null check.
            _client = client ?? throw new ArgumentNullException(nameof(client));
            _logger = logger;
            // A missing policy is replaced by DefaultResiliencePolicy, which invokes the operation
            // exactly once with no retry.
            _resiliencePolicy = resiliencePolicy ?? new DefaultResiliencePolicy();

            // Initialize operation limiter to prevent overwhelming the API
            _operationLimiter = new SemaphoreSlim(MaxConcurrentOperations, MaxConcurrentOperations);

            // Logged after the semaphore exists, so the reported limit matches the constructed
            // limiter.
            _logger?.LogInformation(
                "SkuService initialized with max {MaxConcurrent} concurrent operations",
                MaxConcurrentOperations);
        }

        /// <summary>
        /// Creates a new SKU for a specific product in a branch.
        /// </summary>
        /// <param name="request">The SKU creation request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task representing the asynchronous operation with the created SKU.</returns>
        /// <exception cref="ArgumentNullException">Thrown when request is null.</exception>
        /// <exception cref="CalrezoApiException">Thrown when the API request fails.</exception>
        /// <exception cref="ObjectDisposedException">Thrown when the service has been disposed.</exception>
        public async Task<SkuResponse> CreateAsync(SkuRequest request, CancellationToken cancellationToken = default)
        {
            // Disposal and null checks run before StartOperation, so rejected calls neither reach
            // the API nor add to _totalOperations.
            ThrowIfDisposed();
            if (request == null) throw new ArgumentNullException(nameof(request));

            // The tracker is disposed when the method exits, after the catch block has called
            // SetError, so its trace log knows whether the call failed.
            using var operation = StartOperation(nameof(CreateAsync));
            // Only the request's IV ID is tagged; SetTag drops the tag if that value is null.
            operation.SetTag("sku.iv_id", request.IvId);

            // The wait sits outside the try, so a cancelled wait throws before a slot is taken and
            // the finally block never releases a slot it does not own.
            await _operationLimiter.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Timing starts inside the slot, so it covers the POST and the follow-up GET but
                // not time spent queued on the semaphore.
                var stopwatch = Stopwatch.StartNew();

                // The caller's SkuRequest becomes the POST body; the returned SkuCreateResponse is
                // awaited only to surface errors and its data is not used.
                var httpRequest = _client.CreateRequest(HttpMethod.Post, "/api/v1/skus", request);

                // Execute with resilience
                await ExecuteWithResilienceAsync(
                    () => _client.ExecuteRequestAsync<SkuCreateResponse>(httpRequest, cancellationToken),
                    "CreateSku",
                    cancellationToken).ConfigureAwait(false);

                // Get the created SKU details using the IV ID from our request
                var result = await GetByIvIdAsync(request.IvId, request.BranchIvId, cancellationToken).ConfigureAwait(false);

                // Success is recorded only after both the POST and the fetch of the created SKU
                // complete.
                RecordSuccess(stopwatch.ElapsedMilliseconds);
                _logger?.LogInformation("SKU created with IV ID: {IvId} in {ElapsedMs}ms", request.IvId, stopwatch.ElapsedMilliseconds);

                return result;
            }
            catch (Exception ex)
            {
                // A failure inside the nested fetch gets counted twice, once by GetByIvIdAsync and
                // once here. An exception is already wrapped once, and EnhanceException passes
                // CalrezoException through unchanged.
                RecordFailure();
                operation.SetError(ex);
                LogError(nameof(CreateAsync), ex);
                throw EnhanceException(ex, nameof(CreateAsync), request.IvId);
            }
            finally
            {
                // Releases the slot taken above on every path after the wait succeeded, including
                // when GetByIvIdAsync or EnhanceException throws.
                _operationLimiter.Release();
            }
        }

        /// <summary>
        /// Gets a SKU by IV ID.
        /// </summary>
        /// <param name="ivId">The SKU IV ID.</param>
        /// <param name="branchId">Optional branch IV ID.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task representing the asynchronous operation with SKU details.</returns>
        /// <exception cref="ArgumentException">Thrown when ivId is null or empty.</exception>
        /// <exception cref="CalrezoApiException">Thrown when the API request fails.</exception>
        /// <exception cref="ObjectDisposedException">Thrown when the service has been disposed.</exception>
        public async Task<SkuResponse> GetByIvIdAsync(
            string ivId,
            string? branchId = null,
            CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();
            // Validation runs before StartOperation, so a blank or overlong ID throws
            // ArgumentException without being counted as an operation.
            ValidateIvId(ivId);
            using var operation = StartOperation(nameof(GetByIvIdAsync));
            operation.SetTag("sku.iv_id", ivId);
            if (!string.IsNullOrWhiteSpace(branchId))
            {
                operation.SetTag("sku.branch_id", branchId);
            }

            // No limiter slot is taken here, so the writing methods can call this while holding
            // their own slot without needing a second one.
            try
            {
                var stopwatch = Stopwatch.StartNew();

                // Escaping keeps reserved characters inside one path segment; for example an ID of
                // "a/b" is sent as "a%2Fb".
                var requestUri = $"/api/v1/skus/iv/{Uri.EscapeDataString(ivId)}";
                if (!string.IsNullOrWhiteSpace(branchId))
                {
                    // A null, empty or whitespace branch ID leaves the query off entirely rather
                    // than sending an empty parameter.
                    requestUri += $"?branch_iv_id={Uri.EscapeDataString(branchId)}";
                }

                // GET carries no body, so only method and path are passed.
                var httpRequest = _client.CreateRequest(HttpMethod.Get, requestUri);

                var result = await ExecuteWithResilienceAsync(
                    () => _client.ExecuteRequestAsync<SkuResponse>(httpRequest, cancellationToken),
                    "GetSkuByIvId",
                    cancellationToken).ConfigureAwait(false);

                // Only this method's own request time is added here; callers such as CreateAsync
                // add their own total separately.
                RecordSuccess(stopwatch.ElapsedMilliseconds);
                return result;
            }
            catch (Exception ex)
            {
                RecordFailure();
                operation.SetError(ex);
                LogError(nameof(GetByIvIdAsync), ex);
                throw EnhanceException(ex, nameof(GetByIvIdAsync), ivId);
            }
        }

        /// <summary>
        /// Lists SKUs with pagination and optional filters.
        /// </summary>
        /// <param name="request">The list request parameters.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task representing the asynchronous operation with SKU list.</returns>
        /// <exception cref="ArgumentNullException">Thrown when request is null.</exception>
        /// <exception cref="CalrezoApiException">Thrown when the API request fails.</exception>
        /// <exception cref="ObjectDisposedException">Thrown when the service has been disposed.</exception>
        public async Task<SkuListResponse> ListAsync(
            SkuListRequest request,
            CancellationToken cancellationToken = default)
        {
            // ListAllAsync reaches this check on every page, so a disposed service fails on its
            // first page request.
            ThrowIfDisposed();
            if (request == null) throw new ArgumentNullException(nameof(request));

            // Page and limit are checked locally before any HTTP call, so bad paging values throw
            // CalrezoValidationException without a network round trip.
            ValidateListRequest(request);
            using var operation = StartOperation(nameof(ListAsync));
            // Page and limit are tagged after validation, so the trace log only shows values that
            // passed ValidateListRequest.
            operation.SetTag("skus.page", request.Page);
            operation.SetTag("skus.limit", request.Limit);

            try
            {
                var stopwatch = Stopwatch.StartNew();

                // Page and limit always appear in the query; the filters are added only when set.
                var queryString = BuildQueryString(request);
                var httpRequest = _client.CreateRequest(HttpMethod.Get, $"/api/v1/skus{queryString}");

                var result = await ExecuteWithResilienceAsync(
                    () => _client.ExecuteRequestAsync<SkuListResponse>(httpRequest, cancellationToken),
                    "ListSkus",
                    cancellationToken).ConfigureAwait(false);

                RecordSuccess(stopwatch.ElapsedMilliseconds);
                // Logs the count of items on this page only, not a running total across pages.
                _logger?.LogDebug("Retrieved {Count} SKUs from page {Page} in {ElapsedMs}ms", result.Data.Count, request.Page, stopwatch.ElapsedMilliseconds);
                return result;
            }
            catch (Exception ex)
            {
                RecordFailure();
                operation.SetError(ex);
                LogError(nameof(ListAsync), ex);
                // No SKU ID applies to a list, so null keeps the " for SKU" suffix out of the
                // wrapped exception message.
                throw EnhanceException(ex, nameof(ListAsync), null);
            }
        }

        /// <summary>
        /// Lists all SKUs, paging until the server reports no next page.
        /// </summary>
        public async Task<IEnumerable<SkuResponse>> ListAllAsync(
            SkuListRequest request = null,
            CancellationToken cancellationToken = default)
        {
            // Pages are gathered here and returned only when the loop ends, so a failure on any
            // page throws and the pages already fetched are discarded.
            var results = new List<SkuResponse>();
            // The caller's request is copied so that advancing Page never changes it.
            var currentRequest = new SkuListRequest
            {
                Page = 1,
                Limit = request?.Limit ?? 50,
                BranchId = request?.BranchId,
                ProductId = request?.ProductId,
                Available = request?.Available,
                LowStock = request?.LowStock
            };

            // Stops only when a page reports HasNext false; the caller's Page is ignored and a
            // null request lists everything 50 items per page.
            while (true)
            {
                // Each page is a full ListAsync call, so a caller Limit above 100 makes the first
                // page throw CalrezoValidationException, and each page adds to the counters.
                var response = await ListAsync(currentRequest, cancellationToken).ConfigureAwait(false);
                results.AddRange(response.Data);
                if (!response.HasNext)
                    break;
                // Only the private copy advances, so the caller's request keeps its original Page
                // value.
                currentRequest.Page++;
            }

            // Returned as an IEnumerable, but the items are already fully loaded in the list.
            return results;
        }

        /// <summary>
        /// Updates a SKU with full data.
        /// </summary>
        /// <param name="ivId">The SKU IV ID.</param>
        /// <param name="request">The full SKU update request.</param>
        /// <param name="branchId">Optional branch IV ID.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task representing the asynchronous operation with the updated SKU.</returns>
        /// <exception cref="ArgumentException">Thrown when ivId is null or empty.</exception>
        /// <exception cref="ArgumentNullException">Thrown when request is null.</exception>
        /// <exception cref="CalrezoApiException">Thrown when the API request fails.</exception>
        /// <exception cref="ObjectDisposedException">Thrown when the service has been disposed.</exception>
        public async Task<SkuResponse> UpdateAsync(
            string ivId,
            SkuRequest request,
            string? branchId = null,
            CancellationToken cancellationToken = default)
        {
            // An invalid IV ID or null request throws here, before any slot is taken.
            ThrowIfDisposed();
            ValidateIvId(ivId);
            if (request == null) throw new ArgumentNullException(nameof(request));

            using var operation = StartOperation(nameof(UpdateAsync));
            operation.SetTag("sku.iv_id", ivId);

            await _operationLimiter.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var stopwatch = Stopwatch.StartNew();

                var requestUri = $"/api/v1/skus/iv/{Uri.EscapeDataString(ivId)}";
                if (!string.IsNullOrWhiteSpace(branchId))
                {
                    requestUri += $"?branch_iv_id={Uri.EscapeDataString(branchId)}";
                }

                // PUT sends the whole SkuRequest, replacing the SKU's data rather than patching
                // single fields.
                var httpRequest = _client.CreateRequest(HttpMethod.Put, requestUri, request);

                await ExecuteWithResilienceAsync(
                    () => _client.ExecuteRequestAsync<SkuUpdateResponse>(httpRequest, cancellationToken),
                    "UpdateSku",
                    cancellationToken).ConfigureAwait(false);

                // Get the updated SKU details
                var result = await GetByIvIdAsync(ivId, branchId, cancellationToken).ConfigureAwait(false);

                // Elapsed time spans the PUT and the follow-up GetByIvIdAsync, both run while
                // holding the semaphore slot.
                RecordSuccess(stopwatch.ElapsedMilliseconds);
                _logger?.LogInformation("SKU updated with IV ID: {IvId} in {ElapsedMs}ms", ivId, stopwatch.ElapsedMilliseconds);

                return result;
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
                // Pairs with the WaitAsync above; the slot is held until the refreshed SKU has
                // been fetched.
                _operationLimiter.Release();
            }
        }

        /// <summary>
        /// Updates only the stock quantity of a SKU.
        /// </summary>
        /// <param name="ivId">The SKU IV ID.</param>
        /// <param name="request">The stock update request.</param>
        /// <param name="branchId">Optional branch IV ID.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task representing the asynchronous operation with the updated SKU.</returns>
        /// <exception cref="ArgumentException">Thrown when ivId is null or empty.</exception>
        /// <exception cref="ArgumentNullException">Thrown when request is null.</exception>
        /// <exception cref="CalrezoApiException">Thrown when the API request fails.</exception>
        /// <exception cref="ObjectDisposedException">Thrown when the service has been disposed.</exception>
        public async Task<SkuResponse> UpdateStockAsync(
            string ivId,
            SkuStockUpdateRequest request,
            string? branchId = null,
            CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();
            ValidateIvId(ivId);
            if (request == null) throw new ArgumentNullException(nameof(request));

            using var operation = StartOperation(nameof(UpdateStockAsync));
            operation.SetTag("sku.iv_id", ivId);

            await _operationLimiter.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var stopwatch = Stopwatch.StartNew();

                // Stock changes go to the "/stock" sub-path of the same IV ID route used by
                // UpdateAsync.
                var requestUri = $"/api/v1/skus/iv/{Uri.EscapeDataString(ivId)}/stock";
                if (!string.IsNullOrWhiteSpace(branchId))
                {
                    requestUri += $"?branch_iv_id={Uri.EscapeDataString(branchId)}";
                }

                // PATCH is built from its method name string, and the explicit type argument fixes
                // the body type to SkuStockUpdateRequest.
                var httpRequest = _client.CreateRequest<SkuStockUpdateRequest>(new HttpMethod("PATCH"), requestUri, request);

                await ExecuteWithResilienceAsync(
                    () => _client.ExecuteRequestAsync<SkuUpdateResponse>(httpRequest, cancellationToken),
                    "UpdateSkuStock",
                    cancellationToken).ConfigureAwait(false);

                // Get the updated SKU details
                var result = await GetByIvIdAsync(ivId, branchId, cancellationToken).ConfigureAwait(false);

                // The returned SKU comes from the follow-up fetch, so it shows the stock level the
                // server holds after the PATCH.
                RecordSuccess(stopwatch.ElapsedMilliseconds);
                _logger?.LogInformation("SKU stock updated for IV ID: {IvId} in {ElapsedMs}ms", ivId, stopwatch.ElapsedMilliseconds);

                return result;
            }
            catch (Exception ex)
            {
                RecordFailure();
                operation.SetError(ex);
                LogError(nameof(UpdateStockAsync), ex);
                throw EnhanceException(ex, nameof(UpdateStockAsync), ivId);
            }
            finally
            {
                _operationLimiter.Release();
            }
        }

        /// <summary>
        /// Deletes a SKU.
        /// </summary>
        /// <param name="ivId">The SKU IV ID.</param>
        /// <param name="branchId">Optional branch IV ID.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task representing the asynchronous operation.</returns>
        /// <exception cref="ArgumentException">Thrown when ivId is null or empty.</exception>
        /// <exception cref="CalrezoApiException">Thrown when the API request fails.</exception>
        /// <exception cref="ObjectDisposedException">Thrown when the service has been disposed.</exception>
        public async Task DeleteAsync(
            string ivId,
            string? branchId = null,
            CancellationToken cancellationToken = default)
        {
            // Delete uses the same path shape as get and update, so a given IV ID and branch ID
            // address the same SKU in each.
            ThrowIfDisposed();
            ValidateIvId(ivId);
            using var operation = StartOperation(nameof(DeleteAsync));
            operation.SetTag("sku.iv_id", ivId);

            await _operationLimiter.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var stopwatch = Stopwatch.StartNew();

                var requestUri = $"/api/v1/skus/iv/{Uri.EscapeDataString(ivId)}";
                if (!string.IsNullOrWhiteSpace(branchId))
                {
                    requestUri += $"?branch_iv_id={Uri.EscapeDataString(branchId)}";
                }

                // DELETE carries no body; the branch, if any, travels only in the query string.
                var httpRequest = _client.CreateRequest(HttpMethod.Delete, requestUri);

                // TResult must be a reference type, so object is used and the lambda returns null!
                // just to satisfy that signature; the result is discarded.
                await ExecuteWithResilienceAsync<object>(
                    async () =>
                    {
                        // The non-generic call reads no response model, so a success body with no
                        // content is enough.
                        await _client.ExecuteRequestAsync(httpRequest, cancellationToken).ConfigureAwait(false);
                        return null!;
                    },
                    "DeleteSku",
                    cancellationToken).ConfigureAwait(false);

                // Delete has no follow-up fetch, so the recorded time covers only the DELETE call.
                RecordSuccess(stopwatch.ElapsedMilliseconds);
                _logger?.LogInformation("SKU deleted with IV ID: {IvId} in {ElapsedMs}ms", ivId, stopwatch.ElapsedMilliseconds);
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
                // Released even if the DELETE failed and the error was wrapped and rethrown.
                _operationLimiter.Release();
            }
        }

        #region Private Helper Methods

        /// <summary>
        /// Turns a list request into a query string; for example Page 2, Limit 50 and Available
        /// true give the pairs page=2, limit=50 and available=true.
        /// </summary>
        private static string BuildQueryString(SkuListRequest request)
        {
            var queryParams = new Dictionary<string, string>
            {
                ["page"] = request.Page.ToString(),
                ["limit"] = request.Limit.ToString()
            };

            // Blank branch or product IDs are left out instead of being sent empty.
            if (!string.IsNullOrWhiteSpace(request.BranchId))
                queryParams["branch_iv_id"] = request.BranchId;

            if (!string.IsNullOrWhiteSpace(request.ProductId))
                queryParams["product_iv_id"] = request.ProductId;

            // bool.ToString yields "True" or "False", so it is lowercased to the "true"/"false"
            // form sent in the query.
            if (request.Available.HasValue)
                queryParams["available"] = request.Available.Value.ToString().ToLowerInvariant();

            if (request.LowStock.HasValue)
                queryParams["low_stock"] = request.LowStock.Value.ToString().ToLowerInvariant();

            return BuildQueryStringFromDictionary(queryParams);
        }

        /// <summary>
        /// Returns an empty string for a null or empty dictionary, otherwise a string starting with
        /// "?".
        /// </summary>
        private static string BuildQueryStringFromDictionary(Dictionary<string, string>? parameters)
        {
            // When the dictionary is non-empty but every value is empty, the loop below appends
            // nothing and the result is just "?".
            if (parameters == null || parameters.Count == 0)
                return string.Empty;

            var query = new StringBuilder("?");

            var first = true;
            // Pairs with an empty or null value are skipped, and the first flag keeps '&' only
            // between the pairs that are written.
            foreach (var param in parameters.Where(p => !string.IsNullOrEmpty(p.Value)))
            {
                if (!first) query.Append('&');
                // Both key and value are escaped, so a filter value containing '&' or '=' cannot
                // split into extra parameters.
                query.AppendFormat("{0}={1}",
                    Uri.EscapeDataString(param.Key),
                    Uri.EscapeDataString(param.Value));
                first = false;
            }

            return query.ToString();
        }

        private static SkuListRequest CloneSkuListRequest(SkuListRequest source)
        {
            return new SkuListRequest
            {
                Page = source.Page,
                Limit = source.Limit,
                BranchId = source.BranchId,
                ProductId = source.ProductId,
                Available = source.Available,
                LowStock = source.LowStock
            };
        }

        /// <summary>
        /// Runs one HTTP call through the resilience policy, or through the retry loop below when
        /// the policy is null.
        /// </summary>
        private async Task<TResult> ExecuteWithResilienceAsync<TResult>(
            Func<Task<TResult>> operation,
            string operationName,
            CancellationToken cancellationToken) where TResult : class
        {
            if (_resiliencePolicy != null)
            {
                // The policy decides retries; the default policy calls the operation once and lets
                // any exception through unchanged.
                return await _resiliencePolicy.ExecuteAsync(operation, cancellationToken).ConfigureAwait(false);
            }

            // Fallback basic retry logic
            var attempt = 0;
            Exception? lastException = null;

            // With three attempts and a 500 ms base, a transient failure waits 500 ms after
            // attempt 1 and 1000 ms after attempt 2, and a failure on attempt 3 propagates.
            while (attempt < MaxRetryAttempts)
            {
                attempt++;
                try
                {
                    // A non-transient error, or any error on the last attempt, fails the exception
                    // filter and leaves this method directly without a delay.
                    return await operation().ConfigureAwait(false);
                }
                catch (Exception ex) when (IsTransientError(ex) && attempt < MaxRetryAttempts)
                {
                    // Kept so that, if the loop ends without a return, the last transient error is
                    // rethrown instead of a generic one.
                    lastException = ex;

                    _logger?.LogWarning(
                        "Transient error in {Operation}. Attempt {Attempt}/{MaxAttempts}. Retrying in {Delay}ms: {Error}",
                        operationName, attempt, MaxRetryAttempts, RetryDelayMilliseconds * attempt, ex.Message);

                    // The delay honours the token, so cancelling during a wait throws
                    // TaskCanceledException out of the catch block instead of retrying.
                    await Task.Delay(RetryDelayMilliseconds * attempt, cancellationToken).ConfigureAwait(false);
                }
            }

            throw lastException ?? new InvalidOperationException($"Operation {operationName} failed after {MaxRetryAttempts} attempts");
        }

        /// <summary>
        /// Treats network errors, timeouts, any TaskCanceledException and API errors with status
        /// 500 or above as retryable; for example 503 retries while 404 does not.
        /// </summary>
        private static bool IsTransientError(Exception ex)
        {
            return ex is HttpRequestException ||
                   ex is TaskCanceledException ||
                   ex is TimeoutException ||
                   (ex is CalrezoApiException apiEx && apiEx.StatusCode >= System.Net.HttpStatusCode.InternalServerError);
        }

        /// <summary>
        /// Rejects null, empty or whitespace IDs, and IDs longer than 100 characters; exactly 100
        /// is accepted.
        /// </summary>
        private static void ValidateIvId(string ivId)
        {
            if (string.IsNullOrWhiteSpace(ivId))
                throw new ArgumentException("IV ID cannot be null or empty", nameof(ivId));

            if (ivId.Length > 100)
                throw new ArgumentException("IV ID cannot exceed 100 characters", nameof(ivId));
        }

        /// <summary>
        /// Collects every problem before throwing; for example Page 0 with Limit 200 gives "List
        /// request validation failed: Page must be at least 1; Limit must be between 1 and 100".
        /// </summary>
        private static void ValidateListRequest(SkuListRequest request)
        {
            var validationErrors = new List<string>();

            if (request.Page < 1)
                validationErrors.Add("Page must be at least 1");

            if (request.Limit < 1 || request.Limit > 100)
                validationErrors.Add("Limit must be between 1 and 100");

            if (validationErrors.Count > 0)
            {
                throw new CalrezoValidationException($"List request validation failed: {string.Join("; ", validationErrors)}");
            }
        }

        /// <summary>
        /// Counts the call as started even if it later fails, so nested GetByIvIdAsync calls make
        /// each create or update add two to the total.
        /// </summary>
        private OperationTracker StartOperation(string operationName)
        {
            Interlocked.Increment(ref _totalOperations);
            return new OperationTracker(operationName, _logger);
        }

        /// <summary>
        /// Returns the exception for the caller to throw; CalrezoException and cancellation pass
        /// through unchanged, so wrapping happens at most once across nested calls.
        /// </summary>
        private static Exception EnhanceException(Exception ex, string operation, string? skuId)
        {
            if (ex is CalrezoException or OperationCanceledException)
                return ex;

            // Other exceptions are wrapped with the original as inner exception; for example a
            // failed DeleteAsync for "abc" gives "SKU service operation 'DeleteAsync' failed for
            // SKU abc".
            return new CalrezoOperationException($"SKU service operation '{operation}' failed" +
                (skuId != null ? $" for SKU {skuId}" : ""), ex)
            {
                OperationName = operation
            };
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RecordSuccess(long responseTimeMs)
        {
            // Success count and total time are updated as two separate atomic steps, so a reader
            // between them can briefly see one without the other.
            Interlocked.Increment(ref _successfulOperations);
            Interlocked.Add(ref _totalResponseTimeMs, responseTimeMs);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RecordFailure()
        {
            Interlocked.Increment(ref _failedOperations);
        }

        /// <summary>
        /// Adds running totals to the error log; the average uses integer division, so 3 successes
        /// totalling 1000 ms report 333 ms.
        /// </summary>
        private void LogError(string operation, Exception ex)
        {
            if (_logger == null) return;

            var avgResponseTime = _successfulOperations > 0
                ? _totalResponseTimeMs / _successfulOperations
                : 0;

            _logger.LogError(ex,
                "SkuService operation '{Operation}' failed. Total: {Total}, Success: {Success}, Failed: {Failed}, AvgResponseTime: {AvgMs}ms",
                operation, _totalOperations, _successfulOperations, _failedOperations, avgResponseTime);
        }

        #endregion

        #region Disposal

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ThrowIfDisposed()
        {
            // The volatile flag lets this check see a Dispose made on another thread without
            // taking the lock.
            if (_disposed)
                throw new ObjectDisposedException(nameof(SkuService));
        }

        /// <summary>
        /// Disposes the service and cleans up resources.
        /// </summary>
        public void Dispose()
        {
            // The first check skips the lock once disposed; the second, inside the lock, stops a
            // racing caller from disposing the semaphore twice.
            if (_disposed) return;

            lock (_disposeLock)
            {
                if (_disposed) return;

                // After this, a write still waiting on or releasing the semaphore would see
                // ObjectDisposedException from SemaphoreSlim.
                _operationLimiter?.Dispose();

                // Log final statistics
                if (_logger != null)
                {
                    var avgResponseTime = _successfulOperations > 0
                        ? _totalResponseTimeMs / _successfulOperations
                        : 0;

                    _logger.LogInformation(
                        "SkuService disposed. Operations - Total: {Total}, Success: {Success}, Failed: {Failed}, AvgResponseTime: {AvgMs}ms",
                        _totalOperations, _successfulOperations, _failedOperations, avgResponseTime);
                }

                // Set last, so callers that saw it false earlier cannot observe a half-finished
                // cleanup as finished.
                _disposed = true;
            }
        }

        #endregion

        #region Nested Classes

        /// <summary>
        /// Operation tracker for telemetry and performance monitoring.
        /// </summary>
        private sealed class OperationTracker : IDisposable
        {
            private readonly string _operationName;
            private readonly ICalrezoLogger? _logger;
            private readonly Stopwatch _stopwatch;
            /// <summary>
            /// Starts with the service name and UTC start time; SetTag adds to it and overwrites
            /// values whose key already exists.
            /// </summary>
            private readonly Dictionary<string, object?> _tags;
            private Exception? _error;
            /// <summary>
            /// Tracks only this tracker's own disposal, separate from the service's _disposed flag.
            /// </summary>
            private bool _disposed;

            public OperationTracker(string operationName, ICalrezoLogger? logger)
            {
                _operationName = operationName ?? throw new ArgumentNullException(nameof(operationName));
                _logger = logger;
                // Measures from tracker creation, so it also includes time a write spends waiting
                // on the semaphore.
                _stopwatch = Stopwatch.StartNew();
                _tags = new Dictionary<string, object?>
                {
                    ["service"] = nameof(SkuService),
                    ["operation.start_time"] = DateTime.UtcNow
                };
            }

            public void SetTag(string key, object? value)
            {
                if (_disposed) throw new ObjectDisposedException(nameof(OperationTracker));
                // Tags with an empty key or a null value are dropped silently rather than stored.
                if (!string.IsNullOrEmpty(key) && value != null)
                    _tags[key] = value;
            }

            public void SetError(Exception error)
            {
                // Only the most recent error is kept; a second call replaces the first.
                if (_disposed) throw new ObjectDisposedException(nameof(OperationTracker));
                _error = error;
            }

            public void Dispose()
            {
                if (_disposed) return;

                _stopwatch.Stop();

                // Tag formatting and logging happen only when trace level is enabled, so with
                // trace off Dispose just stops the stopwatch.
                if (_logger?.IsEnabled(LogLevel.Trace) == true)
                {
                    // Each tag is printed as key=value using the value's ToString, joined by
                    // commas.
                    var tagString = string.Join(", ", _tags.Select(kvp => $"{kvp.Key}={kvp.Value}"));

                    if (_error != null)
                    {
                        _logger.LogTrace("Operation {OperationName} failed after {ElapsedMs}ms. Tags: {Tags}. Error: {Error}",
                            _operationName, _stopwatch.ElapsedMilliseconds, tagString, _error.Message);
                    }
                    else
                    {
                        _logger.LogTrace("Operation {OperationName} completed successfully in {ElapsedMs}ms. Tags: {Tags}",
                            _operationName, _stopwatch.ElapsedMilliseconds, tagString);
                    }
                }

                // Set after logging, so a second Dispose returns at the top without logging the
                // operation twice.
                _disposed = true;
            }
        }

        /// <summary>
        /// Interface for resilience policies.
        /// </summary>
        internal interface IResiliencePolicy
        {
            /// <summary>
            /// Accepts a factory rather than a task, so an implementation can call it again to
            /// retry; TResult must be a reference type.
            /// </summary>
            Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> operation, CancellationToken cancellationToken) where TResult : class;
        }

        /// <summary>
        /// Default resilience policy implementation.
        /// </summary>
        private sealed class DefaultResiliencePolicy : IResiliencePolicy
        {
            /// <summary>
            /// Calls the factory once and awaits it, adding no retry, delay or exception handling.
            /// </summary>
            public async Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> operation, CancellationToken cancellationToken) where TResult : class
            {
                return await operation().ConfigureAwait(false);
            }
        }

        #endregion
    }
}
