using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Exceptions;
using BridaRio.Logging;
using BridaRio.Models;
using BridaRio.Services;

namespace BridaRio.Client;

#region Branch Stream Processing Builder

/// <summary>
/// Advanced builder for streaming and processing large datasets with concurrent processing
/// </summary>
public sealed class BranchStreamBuilder
{
    private readonly IBranchService _service;
    private readonly ErrorHandler _errorHandler;
    private readonly ICalrezoLogger? _logger;
    private readonly IResiliencePolicy _resiliencePolicy;
    private readonly BranchListRequest _request = new() { Limit = 50 }; // Default page size
    private readonly List<Func<BranchResponse, bool>> _filters = [];
    private readonly List<Func<BranchResponse, Task>> _processors = [];
    private readonly List<Func<BranchResponse, BranchResponse>> _transformers = [];
    private int _maxConcurrentProcessors = 5;
    private TimeSpan _processTimeout = TimeSpan.FromSeconds(30);
    private bool _continueOnError = true;
    private int? _takeLimit;
    private readonly Dictionary<string, object> _metadata = [];
    private Action<BranchQueryConfiguration>? _queryConfiguration;

    internal BranchStreamBuilder(
        IBranchService service,
        ErrorHandler errorHandler,
        ICalrezoLogger? logger,
        IResiliencePolicy resiliencePolicy)
    {
        _service = service ?? throw new ArgumentNullException(nameof(service));
        _errorHandler = errorHandler ?? throw new ArgumentNullException(nameof(errorHandler));
        _logger = logger;
        _resiliencePolicy = resiliencePolicy ?? throw new ArgumentNullException(nameof(resiliencePolicy));
    }

    /// <summary>
    /// Configure the initial query parameters
    /// </summary>
    public BranchStreamBuilder WithQuery(Action<BranchListRequest> configure)
    {
        configure(_request);
        return this;
    }

    /// <summary>
    /// Configure the initial query using the fluent builder
    /// </summary>
    public BranchStreamBuilder WithQuery(Action<BranchQueryConfiguration> configure)
    {
        _queryConfiguration = configure;
        return this;
    }

    /// <summary>
    /// Add a filter to apply during streaming
    /// </summary>
    public BranchStreamBuilder Where(Func<BranchResponse, bool> predicate)
    {
        if (predicate == null) throw new ArgumentNullException(nameof(predicate));
        _filters.Add(predicate);
        return this;
    }

    /// <summary>
    /// Add a transformation to apply to each branch
    /// </summary>
    public BranchStreamBuilder Transform(Func<BranchResponse, BranchResponse> transformer)
    {
        if (transformer == null) throw new ArgumentNullException(nameof(transformer));
        _transformers.Add(transformer);
        return this;
    }

    /// <summary>
    /// Add a processor to handle each branch (can be async)
    /// </summary>
    public BranchStreamBuilder Process(Func<BranchResponse, Task> processor)
    {
        if (processor == null) throw new ArgumentNullException(nameof(processor));
        _processors.Add(processor);
        return this;
    }

    /// <summary>
    /// Configure concurrent processing limit
    /// </summary>
    public BranchStreamBuilder WithConcurrency(int maxConcurrent)
    {
        if (maxConcurrent < 1 || maxConcurrent > 100)
            throw new ArgumentOutOfRangeException(nameof(maxConcurrent), "Concurrency must be between 1 and 100");

        _maxConcurrentProcessors = maxConcurrent;
        return this;
    }

    /// <summary>
    /// Configure processing timeout per item
    /// </summary>
    public BranchStreamBuilder WithProcessingTimeout(TimeSpan timeout)
    {
        if (timeout <= TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(timeout), "Timeout must be positive");

        _processTimeout = timeout;
        return this;
    }

    /// <summary>
    /// Limit the total number of branches to process
    /// </summary>
    public BranchStreamBuilder Take(int count)
    {
        if (count < 1)
            throw new ArgumentOutOfRangeException(nameof(count), "Count must be at least 1");

        _takeLimit = count;
        return this;
    }

    /// <summary>
    /// Stop processing on first error
    /// </summary>
    public BranchStreamBuilder StopOnError(bool stopOnError = true)
    {
        _continueOnError = !stopOnError;
        return this;
    }

    /// <summary>
    /// Add metadata for resilience policies
    /// </summary>
    public BranchStreamBuilder WithMetadata(string key, object value)
    {
        if (string.IsNullOrWhiteSpace(key)) throw new ArgumentException("Value cannot be null or whitespace.", nameof(key));
        _metadata[key] = value ?? throw new ArgumentNullException(nameof(value));
        return this;
    }

    /// <summary>
    /// Process all branches and collect results
    /// </summary>
    public async Task<StreamProcessingResult<BranchResponse>> ProcessAllAsync(
        CancellationToken cancellationToken = default)
    {
        var result = new StreamProcessingResult<BranchResponse>
        {
            StartedAt = DateTimeOffset.UtcNow
        };

        // The semaphore caps how many ProcessItemAsync calls run at once; each item takes a slot
        // here and ProcessItemAsync always gives it back in its finally block.
        using var semaphore = new SemaphoreSlim(_maxConcurrentProcessors, _maxConcurrentProcessors);

        try
        {
            var processedCount = 0;

            // StreamAsync is a synchronous iterator that blocks while it loads the whole list, and
            // it applies the Take limit itself, so the check below is a second guard.
            foreach (var branch in StreamAsync(cancellationToken))
            {
                // processedCount counts items started, not items finished.
                if (_takeLimit.HasValue && processedCount >= _takeLimit.Value)
                    break;

                await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

                // The call runs synchronously up to its first await, so a processor that blocks
                // before awaiting holds up the loop as well.
                var itemTask = ProcessItemAsync(branch, result, semaphore, cancellationToken);

                if (!_continueOnError)
                {
                    // When stopping on error, each item is awaited in turn, so any exception it
                    // rethrows reaches the outer catch and ends the loop.
                    await itemTask.ConfigureAwait(false);
                }
                else
                {
                    // fire-and-forget task but guard against unobserved exceptions
                    _ = itemTask.ContinueWith(
                        t =>
                        {
                            if (t.Exception != null && _logger != null)
                                _logger.LogError(t.Exception, "Unhandled error in branch processing");
                        },
                        TaskContinuationOptions.OnlyOnFaulted);
                }

                processedCount++;
            }

            // Wait for all concurrent processors to complete with timeout
            var waitStopwatch = Stopwatch.StartNew();
            // A full CurrentCount means no item is still running. Every item gives up at its own
            // processing timeout, so a limit of five minutes past it is never reached before the
            // last item is recorded.
            while (semaphore.CurrentCount < _maxConcurrentProcessors &&
                   waitStopwatch.Elapsed < TimeSpan.FromMinutes(5) + _processTimeout)
            {
                await Task.Delay(50, cancellationToken).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
            result.WasCancelled = true;
            // Items that were already started see the same token and give their slots back at
            // once; waiting for them keeps the result and the semaphore untouched after return.
            while (semaphore.CurrentCount < _maxConcurrentProcessors)
                await Task.Delay(50).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Stream processing failed");
            // In continue mode a failure of the stream itself is only logged and a partial result
            // is returned.
            if (!_continueOnError)
                throw;
        }
        finally
        {
            // ElapsedTime is set even when the method fails or is cancelled; after a rethrow the
            // caller never receives the result.
            result.CompletedAt = DateTimeOffset.UtcNow;
            result.ElapsedTime = result.CompletedAt - result.StartedAt;
        }

        return result;
    }

    /// <summary>
    /// Stream branches with applied filters and transformations
    /// </summary>
    public IEnumerable<BranchResponse> StreamAsync(CancellationToken cancellationToken = default)
    {
        var request = _request;

        // Apply query configuration if provided
        if (_queryConfiguration != null)
        {
            var config = new BranchQueryConfiguration(request);
            _queryConfiguration(config);
        }

        var itemsYielded = 0;

        // Use ListAllAsync for automatic pagination
        var branches = _service.ListAllAsync(request, cancellationToken).GetAwaiter().GetResult();

        foreach (var branch in branches)
        {
            // Apply filters
            if (!_filters.All(f =>
            {
                try { return f(branch); }
                catch (Exception)
                {
                    _logger?.LogWarning("Filter evaluation failed for branch {0}", branch.IvId);
                    return false;
                }
            }))
            {
                continue;
            }

            // Apply transformations
            var transformedBranch = branch;
            // Transformers run in the order they were added, each one receiving the output of the
            // one before.
            foreach (var transformer in _transformers)
            {
                try
                {
                    transformedBranch = transformer(transformedBranch);
                }
                catch (Exception ex)
                {
                    _logger?.LogWarning("Transformation failed for branch {0}: {1}", branch.IvId, ex.Message);
                    if (!_continueOnError)
                        throw;
                }
            }

            yield return transformedBranch;

            itemsYielded++;
            // For example, with Take(10) the iterator stops after the tenth branch that passes the
            // filters, even when more pages were loaded.
            if (_takeLimit.HasValue && itemsYielded >= _takeLimit.Value)
                yield break;
        }
    }

    private async Task ProcessItemAsync(
        BranchResponse branch,
        StreamProcessingResult<BranchResponse> result,
        SemaphoreSlim semaphore,
        CancellationToken cancellationToken)
    {
        try
        {
            // The timeout covers all processors of one item together. The token goes to the
            // resilience policy; the processor delegate itself receives no token, so running past
            // the timeout records a TimeoutException for this branch while they are left to finish.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cts.CancelAfter(_processTimeout);

            async Task RunProcessorsAsync()
            {
                foreach (var processor in _processors)
                {
                    await _resiliencePolicy.ExecuteAsync(
                        async ct =>
                        {
                            await processor(branch).ConfigureAwait(false);
                            return true;
                        },
                        cts.Token,
                        new ResilienceContext
                        {
                            OperationKey = $"branch_process_{branch.IvId}",
                            Metadata = _metadata
                        }).ConfigureAwait(false);
                }
            }

            await RequestDeadline.WaitAsync(RunProcessorsAsync(), cts.Token, cancellationToken,
                $"Processing branch {branch.IvId} timed out after {_processTimeout}").ConfigureAwait(false);

            result.RecordSuccess(branch);
        }
        catch (Exception ex)
        {
            result.RecordError(branch, ex);
            _logger?.LogError(ex, "Error processing branch {0}", branch.IvId);
            if (!_continueOnError)
                throw;
        }
        finally
        {
            // The slot is released even on failure; without this, the wait loop in ProcessAllAsync
            // would run until its five-minute limit.
            semaphore.Release();
        }
    }

    /// <summary>
    /// Query configuration builder for branch stream operations
    /// </summary>
    public sealed class BranchQueryConfiguration
    {
        private readonly BranchListRequest _request;

        internal BranchQueryConfiguration(BranchListRequest request)
        {
            _request = request ?? throw new ArgumentNullException(nameof(request));
        }

        /// <summary>
        /// Filter by active status
        /// </summary>
        public BranchQueryConfiguration ActiveOnly()
        {
            _request.Active = true;
            return this;
        }

        /// <summary>
        /// Filter by branch status
        /// </summary>
        public BranchQueryConfiguration WithStatus(BranchStatus status)
        {
            _request.Status = status;
            return this;
        }

        /// <summary>
        /// Limit results per page
        /// </summary>
        public BranchQueryConfiguration Take(int limit)
        {
            // Limit is a page size, not a total; the outer Take sets the total number of items.
            if (limit < 1 || limit > 100)
                throw new ArgumentOutOfRangeException(nameof(limit), "Limit must be between 1 and 100");

            _request.Limit = limit;
            return this;
        }

        /// <summary>
        /// Set the starting page
        /// </summary>
        public BranchQueryConfiguration Page(int page)
        {
            if (page < 1)
                throw new ArgumentOutOfRangeException(nameof(page), "Page must be at least 1");

            _request.Page = page;
            return this;
        }

        /// <summary>
        /// Search for branches containing text in name or code
        /// </summary>
        public BranchQueryConfiguration SearchFor(string searchTerm)
        {
            // Null is accepted here and leaves the search unset.
            _request.Search = searchTerm;
            return this;
        }

        /// <summary>
        /// Sort results by specified field
        /// </summary>
        public BranchQueryConfiguration OrderBy(string sort)
        {
            _request.Sort = sort ?? throw new ArgumentNullException(nameof(sort));
            return this;
        }
    }
}

#endregion

#region Branch Delete Builder

/// <summary>
/// Builder for deleting branches with validation and confirmation
/// </summary>
public sealed class BranchDeleteBuilder : BuilderBase<BranchDeleteBuilder, bool>
{
    private readonly string _ivId;
    private readonly IBranchService _service;
    private readonly IResiliencePolicy _resiliencePolicy;

    internal BranchDeleteBuilder(
        string ivId,
        IBranchService service,
        ErrorHandler errorHandler,
        ICalrezoLogger? logger,
        IResiliencePolicy resiliencePolicy)
        : base(errorHandler, logger)
    {
        // The id is checked here, so a bad id fails when the builder is built, before any request
        // is sent.
        if (string.IsNullOrWhiteSpace(ivId)) throw new ArgumentException("Value cannot be null or whitespace.", nameof(ivId));
        _ivId = ivId;
        _service = service ?? throw new ArgumentNullException(nameof(service));
        _resiliencePolicy = resiliencePolicy ?? throw new ArgumentNullException(nameof(resiliencePolicy));
    }

    protected override async Task<bool> ExecuteInternalAsync(CancellationToken cancellationToken)
    {
        await _service.DeleteAsync(_ivId, cancellationToken).ConfigureAwait(false);
        return true;
    }
}

#endregion

#region Working Hours Builder

/// <summary>
/// Builder for creating working hours schedules
/// </summary>
public sealed class WorkingHoursBuilder
{
    private DaySchedule? _monday;
    private DaySchedule? _tuesday;
    private DaySchedule? _wednesday;
    private DaySchedule? _thursday;
    private DaySchedule? _friday;
    private DaySchedule? _saturday;
    private DaySchedule? _sunday;

    /// <summary>
    /// Set Monday hours
    /// </summary>
    public WorkingHoursBuilder Monday(string open, string close)
    {
        _monday = CreateSchedule(open, close);
        return this;
    }

    /// <summary>
    /// Set Tuesday hours
    /// </summary>
    public WorkingHoursBuilder Tuesday(string open, string close)
    {
        _tuesday = CreateSchedule(open, close);
        return this;
    }

    /// <summary>
    /// Set Wednesday hours
    /// </summary>
    public WorkingHoursBuilder Wednesday(string open, string close)
    {
        _wednesday = CreateSchedule(open, close);
        return this;
    }

    /// <summary>
    /// Set Thursday hours
    /// </summary>
    public WorkingHoursBuilder Thursday(string open, string close)
    {
        _thursday = CreateSchedule(open, close);
        return this;
    }

    /// <summary>
    /// Set Friday hours
    /// </summary>
    public WorkingHoursBuilder Friday(string open, string close)
    {
        _friday = CreateSchedule(open, close);
        return this;
    }

    /// <summary>
    /// Set Saturday hours
    /// </summary>
    public WorkingHoursBuilder Saturday(string open, string close)
    {
        _saturday = CreateSchedule(open, close);
        return this;
    }

    /// <summary>
    /// Set Sunday hours
    /// </summary>
    public WorkingHoursBuilder Sunday(string open, string close)
    {
        _sunday = CreateSchedule(open, close);
        return this;
    }

    /// <summary>
    /// Mark a day as closed
    /// </summary>
    public WorkingHoursBuilder ClosedOn(DayOfWeek day)
    {
        switch (day)
        {
            case DayOfWeek.Monday: _monday = new DaySchedule { Closed = true }; break;
            case DayOfWeek.Tuesday: _tuesday = new DaySchedule { Closed = true }; break;
            case DayOfWeek.Wednesday: _wednesday = new DaySchedule { Closed = true }; break;
            case DayOfWeek.Thursday: _thursday = new DaySchedule { Closed = true }; break;
            case DayOfWeek.Friday: _friday = new DaySchedule { Closed = true }; break;
            case DayOfWeek.Saturday: _saturday = new DaySchedule { Closed = true }; break;
            case DayOfWeek.Sunday: _sunday = new DaySchedule { Closed = true }; break;
            default: throw new ArgumentOutOfRangeException(nameof(day), day, null);
        }
        return this;
    }

    /// <summary>
    /// Set standard business hours (Monday-Friday 9-6)
    /// </summary>
    public WorkingHoursBuilder StandardBusinessHours()
    {
        var businessDay = CreateSchedule("09:00", "18:00");
        // All five weekdays share one DaySchedule instance, so changing one of them later would
        // change them all.
        _monday = _tuesday = _wednesday = _thursday = _friday = businessDay;
        return this;
    }

    internal WorkingHours Build()
    {
        // A day left unset stays null in the result, which is not the same as a day marked closed.
        return new WorkingHours
        {
            Monday = _monday,
            Tuesday = _tuesday,
            Wednesday = _wednesday,
            Thursday = _thursday,
            Friday = _friday,
            Saturday = _saturday,
            Sunday = _sunday
        };
    }

    /// <summary>
    /// The open and close strings are not checked for format or order.
    /// </summary>
    private static DaySchedule CreateSchedule(string open, string close)
    {
        return new DaySchedule
        {
            Open = open,
            Close = close,
            Closed = false
        };
    }
}

#endregion
