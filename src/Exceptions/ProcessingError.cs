using System;

namespace BridaRio.Exceptions;

public sealed class ProcessingError<T>
{
    public T Item { get; private set; }
    public Exception Exception { get; private set; }
    public DateTimeOffset Timestamp { get; private set; }

    /// <summary>
    /// Both the item and the exception are required. For a value type T, the null check on the item
    /// never fires.
    /// </summary>
    public ProcessingError(T item, Exception exception, DateTimeOffset timestamp)
    {
        Item = item ?? throw new ArgumentNullException(nameof(item));
        Exception = exception ?? throw new ArgumentNullException(nameof(exception));
        Timestamp = timestamp;
    }
}
