using System;
using BridaRio.Exceptions;
using BridaRio.Logging;
using BridaRio.Models;
using BridaRio.Services;

namespace BridaRio.Client
{
    /// <summary>
    /// Entry point for fluent SKU operations with comprehensive error handling and validation.
    /// </summary>
    public sealed class SkuBuilder
    {
        private readonly ISkuService _service;
        private readonly ErrorHandler _errorHandler;
        private readonly ICalrezoLogger? _logger;

        /// <summary>
        /// The arguments are stored without null checks, unlike QuickSetupBuilder.
        /// </summary>
        internal SkuBuilder(
            ISkuService service,
            ErrorHandler errorHandler,
            ICalrezoLogger? logger)
        {
            _service = service;
            _errorHandler = errorHandler;
            _logger = logger;
        }

        /// <summary>
        /// Creates a new SKU with fluent configuration.
        /// </summary>
        /// <returns>A configurable SKU create builder</returns>
        public SkuCreateBuilder Create()
        {
            return new SkuCreateBuilder(_service, _errorHandler, _logger);
        }

        /// <summary>
        /// Updates an existing SKU with fluent configuration.
        /// </summary>
        /// <param name="ivId">The IV ID of the SKU to update</param>
        /// <param name="branchId">Optional branch ID for updates targeting specific branches</param>
        /// <returns>A configurable SKU update builder</returns>
        public SkuUpdateBuilder Update(string ivId, string? branchId = null)
        {
            return new SkuUpdateBuilder(ivId, branchId, _service, _errorHandler, _logger);
        }

        /// <summary>
        /// Updates stock quantity for an existing SKU.
        /// </summary>
        /// <param name="ivId">The IV ID of the SKU</param>
        /// <param name="branchId">The branch ID containing the SKU</param>
        /// <returns>A configurable SKU stock update builder</returns>
        public SkuStockBuilder UpdateStock(string ivId, string branchId)
        {
            // An empty or whitespace id throws ArgumentNullException, not ArgumentException.
            if (string.IsNullOrWhiteSpace(ivId))
                throw new ArgumentNullException(nameof(ivId), "SKU ID is required");

            return new SkuStockBuilder(ivId, branchId, _service, _errorHandler, _logger);
        }

        /// <summary>
        /// Queries SKUs with fluent filters and options.
        /// </summary>
        /// <returns>A configurable SKU query builder</returns>
        public SkuQueryBuilder Query()
        {
            return new SkuQueryBuilder(_service, _errorHandler, _logger);
        }

        /// <summary>
        /// Deletes an existing SKU with fluent configuration.
        /// </summary>
        /// <param name="ivId">The IV ID of the SKU to delete</param>
        /// <param name="branchId">Optional branch ID for deletes targeting specific branches</param>
        /// <returns>A configurable SKU delete builder</returns>
        public SkuDeleteBuilder Delete(string ivId, string? branchId = null)
        {
            if (string.IsNullOrWhiteSpace(ivId))
                throw new ArgumentNullException(nameof(ivId), "SKU ID is required");

            return new SkuDeleteBuilder(ivId, branchId, _service, _errorHandler, _logger);
        }
    }
}
