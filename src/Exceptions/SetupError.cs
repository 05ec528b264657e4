using System;

namespace BridaRio.Exceptions;

public sealed class SetupError
{
    public string Operation { get; private set; }
    public string Message { get; private set; }
    public Exception? Exception { get; private set; }
    public DateTimeOffset Timestamp { get; private set; }

    /// <summary>
    /// Operation and message are required. The exception may be omitted.
    /// </summary>
    public SetupError(string operation, string message, Exception? exception = null, 
        DateTimeOffset? timestamp = null)
    {
        Operation = operation ?? throw new ArgumentNullException(nameof(operation));
        Message = message ?? throw new ArgumentNullException(nameof(message));
        Exception = exception;
        // Without a timestamp, the current UTC time is recorded at construction.
        Timestamp = timestamp ?? DateTimeOffset.UtcNow;
    }
}
