using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Exceptions;
using BridaRio.Logging;
using BridaRio.Models;
using BridaRio.Services;

namespace BridaRio.Client
{


    /// <summary>
    /// Builder for streaming customers
    /// </summary>
    public sealed class CustomerStreamBuilder
    {
        private readonly ICustomerService _service;
        private readonly ErrorHandler _errorHandler;
        private readonly ICalrezoLogger? _logger;
        /// <summary>
        /// All filters must pass for a customer to be kept.
        /// </summary>
        private readonly List<Func<Customer, bool>> _filters = new();
        /// <summary>
        /// Processors run in the order they were added, one after another for each customer.
        /// </summary>
        private readonly List<Func<Customer, Task>> _processors = new();
        private string? _search;
        private string? _status;
        private string? _type;
        /// <summary>
        /// This value is used as both the initial and maximum semaphore count in ProcessAllAsync.
        /// </summary>
        private int _maxConcurrentProcessors = 5;
        /// <summary>
        /// Null means no limit; when set, it caps both the yielded items and the started items.
        /// </summary>
        private int? _takeLimit;
        private TimeSpan _processTimeout = TimeSpan.FromSeconds(30);

        internal CustomerStreamBuilder(ICustomerService service, ErrorHandler errorHandler, ICalrezoLogger? logger)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _errorHandler = errorHandler ?? throw new ArgumentNullException(nameof(errorHandler));
            _logger = logger;
        }

        /// <summary>
        /// Add a filter condition for streaming
        /// </summary>
        public CustomerStreamBuilder Where(Func<Customer, bool> predicate)
        {
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));
            _filters.Add(predicate);
            return this;
        }

        /// <summary>
        /// Add a processor function to apply to each customer
        /// </summary>
        public CustomerStreamBuilder Process(Func<Customer, Task> processor)
        {
            if (processor == null) throw new ArgumentNullException(nameof(processor));
            _processors.Add(processor);
            return this;
        }

        /// <summary>
        /// Set concurrency limit for parallel processing
        /// </summary>
        public CustomerStreamBuilder WithConcurrency(int maxConcurrent)
        {
            if (maxConcurrent < 1 || maxConcurrent > 100)
                throw new ArgumentOutOfRangeException(nameof(maxConcurrent), "Concurrency must be between 1 and 100");
            _maxConcurrentProcessors = maxConcurrent;
            return this;
        }

        /// <summary>
        /// Set timeout for individual processing operations
        /// </summary>
        public CustomerStreamBuilder WithProcessingTimeout(TimeSpan timeout)
        {
            if (timeout <= TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(timeout), "Timeout must be positive");
            _processTimeout = timeout;
            return this;
        }

        /// <summary>
        /// Limit the number of customers processed
        /// </summary>
        public CustomerStreamBuilder Take(int count)
        {
            if (count < 1) throw new ArgumentOutOfRangeException(nameof(count), "Count must be at least 1");
            _takeLimit = count;
            return this;
        }

        /// <summary>
        /// Filter by search term
        /// </summary>
        public CustomerStreamBuilder SearchFor(string searchTerm)
        {
            _search = searchTerm;
            return this;
        }

        /// <summary>
        /// Filter by status
        /// </summary>
        public CustomerStreamBuilder WithStatus(string status)
        {
            _status = status;
            return this;
        }

        /// <summary>
        /// Filter by type  
        /// </summary>
        public CustomerStreamBuilder OfType(string type)
        {
            _type = type;
            return this;
        }

        /// <summary>
        /// Filter to only active customers
        /// </summary>
        public CustomerStreamBuilder ActiveOnly()
        {
            // Only the status is set, so a later WithStatus call replaces it.
            return WithStatus("active");
        }







        /// <summary>
        /// Runs the processors over every streamed customer and returns counts and timing;
        /// cancellation is recorded in the result rather than thrown.
        /// </summary>
        public async Task<StreamProcessingResult<Customer>> ProcessAllAsync(CancellationToken cancellationToken = default)
        {
            var result = new StreamProcessingResult<Customer> { StartedAt = DateTimeOffset.UtcNow };
            // Every started item holds one slot until ProcessItemAsync releases it, so at most
            // _maxConcurrentProcessors items are in flight.
            using var semaphore = new SemaphoreSlim(_maxConcurrentProcessors, _maxConcurrentProcessors);

            try
            {
                int processedCount = 0;

                foreach (var customer in StreamAsync(cancellationToken))
                {
                    // This repeats the cap StreamAsync already applies, so no more than _takeLimit
                    // items are started.
                    if (_takeLimit.HasValue && processedCount >= _takeLimit.Value)
                        break;

                    // The item task is not awaited; the slot taken here is what bounds
                    // concurrency, and ProcessItemAsync releases it.
                    await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false); ProcessItemAsync(customer, result, semaphore, cancellationToken);
                    processedCount++;
                }

                // Wait for remaining tasks to complete
                while (semaphore.CurrentCount < _maxConcurrentProcessors)
                {
                    await Task.Delay(50, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation during the wait, the fetch or the polling ends up here; item
                // failures are recorded inside ProcessItemAsync.
                result.WasCancelled = true;
                // Started items see the same token and give their slots back at once; waiting for
                // them keeps the result and the semaphore untouched after this method returns.
                while (semaphore.CurrentCount < _maxConcurrentProcessors)
                    await Task.Delay(50).ConfigureAwait(false);
            }
            finally
            {
                result.CompletedAt = DateTimeOffset.UtcNow;
                // The elapsed time is filled in on every exit path, including cancellation.
                result.ElapsedTime = result.CompletedAt - result.StartedAt;
            }

            return result;
        }

        /// <summary>
        /// A processor failure marks this customer as an error and does not stop the rest.
        /// </summary>
        private async Task ProcessItemAsync(
            Customer customer,
            StreamProcessingResult<Customer> result,
            SemaphoreSlim semaphore,
            CancellationToken cancellationToken)
        {
            try
            {
                using var itemCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                // The processors take no token, so running past this deadline records a
                // TimeoutException for this customer while they are left to finish.
                itemCts.CancelAfter(_processTimeout);

                async Task RunProcessorsAsync()
                {
                    foreach (var processor in _processors)
                    {
                        // If a processor throws, the later processors are skipped for this customer.
                        await processor(customer).ConfigureAwait(false);
                    }
                }

                await RequestDeadline.WaitAsync(RunProcessorsAsync(), itemCts.Token, cancellationToken,
                    $"Processing customer {customer.Id} timed out after {_processTimeout}").ConfigureAwait(false);

                result.RecordSuccess(customer);
            }
            catch (Exception ex)
            {
                result.RecordError(customer, ex);
                _logger?.LogError(ex, $"Error processing customer {customer.Id}");
            }
            finally
            {
                // The release runs on both success and failure, so the drain loop in
                // ProcessAllAsync can end.
                semaphore.Release();
            }
        }

        /// <summary>
        /// Despite its name, this iterator is synchronous: the first MoveNext blocks until the
        /// whole list is fetched.
        /// </summary>
        private IEnumerable<Customer> StreamAsync(CancellationToken cancellationToken = default)
        {
            if (_service == null)
            {
                _logger?.LogWarning("CustomerService is null, returning empty enumerable");
                yield break;
            }

            var request = new CustomerListRequest
            {
                Page = 1,
                Limit = 100, // Default to reasonable page size
                Search = _search,
                Status = _status,
                Type = _type
            };

            IEnumerable<Customer>? customers = null;

            try
            {
                // Execute async operation synchronously with timeout protection
                using var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                // The whole fetch is bounded to five minutes; reaching it fails the stream with a
                // TimeoutException.
                cancellationTokenSource.CancelAfter(TimeSpan.FromMinutes(5)); // 5-minute timeout

                // Task.Run moves the await off the caller's context before blocking on the result.
                customers = Task.Run(async () =>
                {
                    return await _service.ListAllAsync(request, cancellationTokenSource.Token).ConfigureAwait(false);
                }, cancellationTokenSource.Token).GetAwaiter().GetResult();
            }
            catch (OperationCanceledException ex)
            {
                _logger?.LogWarning("Customer streaming operation was cancelled");
                // The caller's cancellation passes on, so ProcessAllAsync records it in the
                // result; the five-minute limit is a failed fetch, not an empty stream.
                if (cancellationToken.IsCancellationRequested)
                    throw;
                throw new TimeoutException("Fetching customers timed out after 5 minutes", ex);
            }
            catch (Exception ex)
            {
                // Any other fetch failure is logged and rethrown wrapped in
                // InvalidOperationException.
                _logger?.LogError(ex, "Failed to retrieve customers from service");
                // Don't silently swallow the exception - provide context
                throw new InvalidOperationException("Failed to retrieve customer data", ex);
            }

            // Handle null result from service
            if (customers == null)
            {
                _logger?.LogWarning("ListAllAsync returned null, returning empty enumerable");
                yield break;
            }

            // Apply filtering and yield results
            int itemsYielded = 0;
            foreach (var customer in customers)
            {
                // Null entries are skipped and do not count toward the take limit.
                if (customer == null)
                {
                    _logger?.LogWarning("Encountered null customer in enumeration");
                    continue;
                }

                // Apply filters with null-safety
                bool passesFilters = true;
                if (_filters != null && _filters.Any())
                {
                    passesFilters = _filters.All(filter =>
                    {
                        if (filter == null)
                        {
                            return true; // Skip null filters
                        }

                        try
                        {
                            return filter(customer);
                        }
                        catch (Exception ex)
                        {
                            _logger?.LogWarning("Filter execution failed for customer {CustomerId}: {Error}", customer.Id, ex.Message);
                            // A throwing filter counts as a failed match, so only that customer is
                            // dropped.
                            return false; // Filter out customers that cause filter errors
                        }
                    });
                }

                if (passesFilters)
                {
                    yield return customer;
                    // The count goes up after the consumer resumes; with Take(3), the third yield
                    // is followed by a stop.
                    itemsYielded++;

                    // Apply take limit
                    if (_takeLimit.HasValue && itemsYielded >= _takeLimit.Value)
                    {
                        _logger?.LogDebug("Reached take limit of {TakeLimit} items", _takeLimit);
                        yield break;
                    }
                }
            }

            _logger?.LogDebug("Completed streaming {ItemCount} customers", itemsYielded);
        }
    }
}
