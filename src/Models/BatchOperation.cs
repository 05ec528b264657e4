using System;
using System.Threading;
using System.Threading.Tasks;

namespace BridaRio.Models
{
    /// <summary>
    /// Represents an individual operation within a batch.
    /// </summary>
    internal sealed class BatchOperation
    {
        /// <summary>
        /// Gets the operation type (integration, upload, etc.).
        /// </summary>
        public BatchOperationType Type { get; }

        /// <summary>
        /// Gets the operation executor function.
        /// </summary>
        public Func<CancellationToken, Task<object>> Executor { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BatchOperation"/> class.
        /// </summary>
        /// <param name="type">The operation type.</param>
        /// <param name="executor">The operation executor function.</param>
        internal BatchOperation(BatchOperationType type, Func<CancellationToken, Task<object>> executor)
        {
            // Type is an enum and needs no null check; only the executor is guarded.
            Type = type;
            Executor = executor ?? throw new ArgumentNullException(nameof(executor));
        }
    }
}
