/*
 * Collects product, branch and SKU creations as deferred delegates, then runs them one at a time,
 * in the order they were added, under a single timeout. Each add method builds a creation builder
 * bound to the client's matching sub-client and runs the caller's configure callback on it right
 * away. It then stores a closure that calls that builder's ExecuteAsync later. ExecuteAsync links
 * the caller's token with a timeout token and records each outcome into a BatchResult.
 * WithContinueOnError and WithTimeout are read only when ExecuteAsync runs, so they can be called
 * before or after operations are added.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Exceptions;
using BridaRio.Logging;
using BridaRio.Models;

namespace BridaRio.Client
{
    /// <summary>Fluent builder for multiple operations executed sequentially.</summary>
    public sealed class BatchOperationBuilder
    {
        private readonly BaseCalrezoClient _client;
        private readonly ErrorHandler _errorHandler;
        private readonly ICalrezoLogger? _logger;
        private readonly List<BatchOperation> _operations = new();
        /// <summary>
        /// Defaults to stopping at the first failure; WithContinueOnError stores the negation of
        /// its argument.
        /// </summary>
        private bool _stopOnFirstError = true;
        /// <summary>
        /// The timeout spans the whole ExecuteAsync run, not each operation separately, because one
        /// token source is created per run.
        /// </summary>
        private TimeSpan _operationTimeout = TimeSpan.FromMinutes(5);

        internal BatchOperationBuilder(BaseCalrezoClient client, ErrorHandler errorHandler, ICalrezoLogger? logger)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
            _errorHandler = errorHandler ?? throw new ArgumentNullException(nameof(errorHandler));
            _logger = logger;
        }

        /// <summary>
        /// Sets whether the batch should continue executing after a failure. Default: stop on first error.
        /// </summary>
        public BatchOperationBuilder WithContinueOnError(bool continueOnError = true)
        {
            _stopOnFirstError = !continueOnError;
            return this;
        }

        /// <summary>
        /// Sets the timeout applied to the execution of the batch. Default: 5 minutes.
        /// </summary>
        public BatchOperationBuilder WithTimeout(TimeSpan timeout)
        {
            // Zero and negative durations are both rejected, so the timeout token can never be
            // cancelled before the first operation starts.
            if (timeout <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(timeout)
                  , "Timeout must be a positive duration.");
            }
            _operationTimeout = timeout;
            return this;
        }

        /// <summary>
        /// Adds a product creation operation to the batch.
        /// </summary>
        public BatchOperationBuilder CreateProduct(Action<ProductCreateBuilder> configure)
        {
            var builder = new ProductCreateBuilder(_client.Products, _errorHandler, _logger);
            // The callback runs now, at add time, so an exception it throws comes out of
            // CreateProduct rather than ExecuteAsync.
            configure(builder);
            _operations.Add(new BatchOperation(BatchOperationType.CreateProduct
              , async ct => await builder.ExecuteAsync(ct)));
            return this;
        }

        /// <summary>
        /// Adds a branch creation operation to the batch.
        /// </summary>
        public BatchOperationBuilder CreateBranch(Action<BranchCreateBuilder> configure)
        {
            // Unlike the product and SKU builders, each branch builder also gets its own new
            // DefaultResiliencePolicy.
            var builder = new BranchCreateBuilder(_client.Branches, _errorHandler, _logger
          , new DefaultResiliencePolicy());
            configure(builder);
            _operations.Add(new BatchOperation(BatchOperationType.CreateBranch
              , async ct => await builder.ExecuteAsync(ct)));
            return this;
        }

        /// <summary>
        /// Adds a SKU creation operation to the batch.
        /// </summary>
        public BatchOperationBuilder CreateSku(Action<SkuCreateBuilder> configure)
        {
            var builder = new SkuCreateBuilder(_client.SkUs, _errorHandler, _logger);
            configure(builder);
            _operations.Add(new BatchOperation(BatchOperationType.CreateSku
              , async ct => await builder.ExecuteAsync(ct)));
            return this;
        }

        /// <summary>
        /// Executes all configured operations sequentially.
        /// Operations are NOT parallel - they execute one at a time in order.
        /// </summary>
        public async Task<BatchResult> ExecuteAsync(CancellationToken cancellationToken = default)
        {
            // The timer starts here, so all operations share one budget: with the default 5
            // minutes, if the first operation takes 4, the rest have 1 minute left.
            using var timeoutCts = new CancellationTokenSource(_operationTimeout);
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken
              , timeoutCts.Token);

            var result = new BatchResult
            {
                StartedAt = DateTimeOffset.UtcNow,
                StopOnFirstError = _stopOnFirstError
            };

            foreach (var operation in _operations)
            {
                // Checked before each operation, so once either token fires, the remaining
                // operations are skipped without being recorded as errors.
                if (linkedCts.Token.IsCancellationRequested)
                {
                    result.WasCancelled = true;
                    break;
                }

                try
                {
                    var operationResult = await operation.Executor(linkedCts.Token).ConfigureAwait(false);
                    result.RecordSuccess(operation.Type, operationResult);
                }
                catch (OperationCanceledException) when (timeoutCts.IsCancellationRequested)
                {
                    // The timeout filter is checked first, so if both tokens have fired, the
                    // failure is recorded as a timeout. With continue-on-error, the next iteration
                    // sees the linked token cancelled, sets WasCancelled and ends the loop.
                    var timeoutException = new TimeoutException(
                        $"Operation {operation.Type} timed out after {_operationTimeout}");
                    result.RecordError(operation.Type, timeoutException);

                    if (_stopOnFirstError)
                    {
                        _logger?.LogError(timeoutException
                         , "Batch operation stopped due to timeout at operation {0}", operation.Type);
                        break;
                    }
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    // Caller cancellation ends the batch whatever the stop setting, and no error
                    // is recorded for the interrupted operation.
                    result.WasCancelled = true;
                    break;
                }
                catch (Exception ex)
                {
                    // An OperationCanceledException that matches neither filter, for example one
                    // from an operation's own internal token, is recorded here as an ordinary
                    // error.
                    result.RecordError(operation.Type, ex);

                    if (_stopOnFirstError)
                    {
                        _logger?.LogError(ex
                         , "Batch operation stopped on first error at operation {0}", operation.Type);
                        break;
                    }
                }
            }

            result.CompletedAt = DateTimeOffset.UtcNow;
            // A timeout counts as a failure and a caller cancellation sets WasCancelled, so either
            // one makes Success false.
            result.Success = result.FailedOperations == 0 && !result.WasCancelled;

            return result;
        }
    }
}
