/*
 * Result types that gather per-item outcomes from concurrent work. BranchStreamBuilder's item
 * tasks fill StreamProcessingResult through RecordSuccess and RecordError, which can run on
 * several threads at once, so items go into concurrent bags and counters change through
 * Interlocked. QuickSetupResult keeps created product, branch and SKU counts and setup errors the
 * same way, while ProcessingError and SetupError turn a stored exception into readable text.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using BridaRio.Models;

namespace BridaRio.Client;

#region Stream Processing Result Types

/// <summary>
/// Processing error information
/// </summary>
public sealed class ProcessingError<T>
{
    public T Item { get; set; } = default!;
    public Exception? Exception { get; set; }
    public DateTimeOffset Timestamp { get; set; }
    /// <summary>
    /// Joins the exception's type name and message; with no exception stored it falls back to a
    /// fixed text.
    /// </summary>
    public string ErrorMessage => Exception != null
        ? Exception.GetType().Name + ": " + Exception.Message
        : "Unknown error";
}

/// <summary>
/// Stream processing result
/// </summary>
public sealed class StreamProcessingResult<T>
{
    private readonly ConcurrentBag<T> _successfulItems = [];
    private readonly ConcurrentBag<ProcessingError<T>> _errors = [];
    /// <summary>
    /// Counts failures as well as successes, because RecordError raises this counter too.
    /// </summary>
    private int _processedCount;
    private int _errorCount;

    public DateTimeOffset StartedAt { get; set; }
    public DateTimeOffset CompletedAt { get; set; }
    public TimeSpan ElapsedTime { get; set; }
    public bool WasCancelled { get; set; }

    public int ProcessedCount => _processedCount;
    public int ErrorCount => _errorCount;
    public IReadOnlyCollection<T> SuccessfulItems => _successfulItems;
    public IReadOnlyCollection<ProcessingError<T>> Errors => _errors;

    /// <summary>
    /// ProcessedCount already includes errors, so 10 processed with 2 errors gives (10 - 2) / 10 =
    /// 0.8; with nothing processed the rate is 0 instead of a division by zero.
    /// </summary>
    public double SuccessRate => ProcessedCount > 0
        ? (double)(ProcessedCount - ErrorCount) / ProcessedCount
        : 0;

    internal void RecordSuccess(T item)
    {
        _successfulItems.Add(item);
        Interlocked.Increment(ref _processedCount);
    }

    /// <summary>
    /// Stores the item, its exception and the current UTC time, then raises both counters so the
    /// failure lowers SuccessRate.
    /// </summary>
    internal void RecordError(T item, Exception exception)
    {
        _errors.Add(new ProcessingError<T>
        {
            Item = item,
            Exception = exception,
            Timestamp = DateTimeOffset.UtcNow
        });
        Interlocked.Increment(ref _errorCount);
        Interlocked.Increment(ref _processedCount);
    }
}

#endregion

#region Quick Setup Result Types

/// <summary>
/// Setup error information
/// </summary>
public sealed class SetupError
{
    public string? Operation { get; set; }
    public string? Message { get; set; }
    public Exception? Exception { get; set; }
    public DateTimeOffset Timestamp { get; set; }

    public bool HasException => Exception != null;
    /// <summary>
    /// Exception is dereferenced only when HasException is true; a null Operation or Message shows
    /// as empty text.
    /// </summary>
    public string Description => HasException
        ? $"[{Operation}] {Message}: {Exception!.Message}"
        : $"[{Operation}] {Message}";
}

/// <summary>
/// Result of quick setup operation
/// </summary>
public sealed class QuickSetupResult
{
    private readonly ConcurrentBag<SetupError> _errors = [];
    private int _createdProductCount;
    private int _createdBranchCount;
    private int _createdSkuCount;

    /// <summary>
    /// StartedAt can be set here or later through its setter, while Duration and Success are set
    /// only inside the assembly.
    /// </summary>
    public QuickSetupResult(DateTimeOffset startedAt)
    {
        StartedAt = startedAt;
    }

    public QuickSetupResult()
    {
    }

    public DateTimeOffset StartedAt { get; set; }
    public DateTimeOffset CompletedAt { get; set; }
    public TimeSpan Duration { get; internal set; }
    public bool Success { get; internal set; }

    public int ExistingProductCount { get; internal set; }
    public int CreatedProductCount => _createdProductCount;

    public int ExistingBranchCount { get; internal set; }
    public int CreatedBranchCount => _createdBranchCount;

    public int CreatedSkuCount => _createdSkuCount;

    public IReadOnlyCollection<SetupError> Errors => _errors;
    /// <summary>
    /// True once RecordError has run at least once; created counts do not affect it.
    /// </summary>
    public bool HasErrors => _errors.Count > 0;

    public bool NeedsProductSetup { get; set; }
    public bool NeedsBranchSetup { get; set; }

    internal void IncrementCreatedProducts() => Interlocked.Increment(ref _createdProductCount);
    internal void IncrementCreatedBranches() => Interlocked.Increment(ref _createdBranchCount);
    internal void IncrementCreatedSkus() => Interlocked.Increment(ref _createdSkuCount);
    internal void RecordError(string operation, string message, Exception? exception = null)
    {
        _errors.Add(new SetupError
        {
            Operation = operation,
            Message = message,
            Exception = exception,
            Timestamp = DateTimeOffset.UtcNow
        });
    }
}

#endregion
