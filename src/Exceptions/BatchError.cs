using System;
using BridaRio.Models;

namespace BridaRio.Exceptions;

public sealed class BatchError
{
    public BatchOperationType OperationType { get; private set; }
    public string Error { get; private set; }
    public Exception? Exception { get; private set; }
    public DateTimeOffset Timestamp { get; private set; }

    /// <summary>
    /// The error text is required, while the exception is optional.
    /// </summary>
    public BatchError(BatchOperationType operationType, string error, Exception? exception = null, 
        DateTimeOffset? timestamp = null)
    {
        OperationType = operationType;
        Error = error ?? throw new ArgumentNullException(nameof(error));
        Exception = exception;
        // If no timestamp is given, the UTC time at construction is used.
        Timestamp = timestamp ?? DateTimeOffset.UtcNow;
    }
}
