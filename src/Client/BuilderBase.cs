/*
 * Provides a fluent base for asynchronous operations. The derived type passes itself as TBuilder
 * so that chained calls keep its own type. Callers queue checks with Validate and then call
 * ExecuteAsync. That runs every check in the order it was added, then runs the derived
 * ExecuteInternalAsync through the shared ErrorHandler, logging the start, duration and outcome
 * under one operation ID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Exceptions;
using BridaRio.Logging;

namespace BridaRio.Client
{
    public abstract class BuilderBase<TBuilder, TResult>
        where TBuilder : BuilderBase<TBuilder, TResult>
    {
        private readonly ErrorHandler _errorHandler;
        protected readonly ICalrezoLogger Logger;
        /// <summary>
        /// Checks queued by Validate, each of which throws when it fails.
        /// </summary>
        private readonly List<Func<Task>> _validations = new List<Func<Task>>();

        protected BuilderBase(ErrorHandler errorHandler, ICalrezoLogger logger)
        {
            _errorHandler = errorHandler ?? throw new ArgumentNullException(nameof(errorHandler));
            Logger = logger;
        }

        /// <summary>
        /// Only queues the check: nothing runs until ExecuteAsync is called, and checks added later
        /// run after earlier ones.
        /// </summary>
        public TBuilder Validate(Func<Task<bool>> validation, string errorMessage)
        {
            if (validation == null)
                throw new ArgumentNullException(nameof(validation));
            if (string.IsNullOrEmpty(errorMessage))
                throw new ArgumentException("Error message cannot be null or empty", nameof(errorMessage));

            // Wraps the bool-returning check so that a false result becomes a
            // CalrezoValidationException carrying the given message.
            _validations.Add(async () =>
            {
                if (!await validation().ConfigureAwait(false))
                    throw new CalrezoValidationException(errorMessage);
            });

            // This cast succeeds only if the derived class names itself as TBuilder.
            return (TBuilder)this;
        }

        public TBuilder WithMetadata(string key, object value)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("Metadata key cannot be null or empty", nameof(key));
            return (TBuilder)this;
        }

        /// <summary>
        /// Validations run outside the error handler, so a failed check skips it but is still
        /// logged and rethrown by the catch below.
        /// </summary>
        public async Task<TResult> ExecuteAsync(CancellationToken cancellationToken = default)
        {
            var stopwatch = Stopwatch.StartNew();
            var operationId = Guid.NewGuid();

            try
            {
                Logger?.LogDebug("Starting operation {0} with ID {1}", new object[] { GetType().Name, operationId });

                foreach (var validation in _validations)
                {
                    // Cancellation is checked before each validation, so a cancelled token stops
                    // the run before the next check starts.
                    cancellationToken.ThrowIfCancellationRequested();
                    await validation().ConfigureAwait(false);
                }

                var result = await _errorHandler.ExecuteWithHandlingAsync(
                    async () => await ExecuteInternalAsync(cancellationToken).ConfigureAwait(false),
                    nameof(ExecuteAsync)
                ).ConfigureAwait(false);

                stopwatch.Stop();
                Logger?.LogDebug(string.Format("Operation {0} completed successfully in {1}ms (ID: {2})", GetType().Name, stopwatch.ElapsedMilliseconds, operationId));

                return result;
            }
            catch (Exception ex)
            {
                stopwatch.Stop();
                Logger?.LogError(ex, string.Format("Operation {0} failed after {1}ms (ID: {2})", GetType().Name, stopwatch.ElapsedMilliseconds, operationId));
                throw;
            }
        }

        protected abstract Task<TResult> ExecuteInternalAsync(CancellationToken cancellationToken);
    }
}
