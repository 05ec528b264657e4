/*
 * Starts customer lookups by email or phone. It holds the service, the error handler and an
 * optional logger, and passes all three to a new lookup builder on each call. Each lookup builder
 * checks its own identifier, so a blank value makes ByEmail or ByPhone throw at once.
 */
using System;
using System.Net.Http;
using BridaRio.Exceptions;
using BridaRio.Logging;
using BridaRio.Models;
using BridaRio.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BridaRio.Client
{
    /// <summary>
    /// Builder for customer lookup operations
    /// </summary>
    public sealed class CustomerLookupBuilder
    {
        private readonly ICustomerService _service;
        private readonly ErrorHandler _errorHandler;
        /// <summary>
        /// Optional; a null logger is kept as null and passed on to every lookup builder.
        /// </summary>
        private readonly ICalrezoLogger? _logger;

        internal CustomerLookupBuilder(ICustomerService service, ErrorHandler errorHandler, ICalrezoLogger? logger)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _errorHandler = errorHandler ?? throw new ArgumentNullException(nameof(errorHandler));
            _logger = logger;
        }

        /// <summary>
        /// Lookup customer by email address
        /// </summary>
        public LookupByEmailBuilder ByEmail(string email)
        {
            // Each call creates a new builder, so separate lookups share only the service, handler
            // and logger.
            return new LookupByEmailBuilder(email, _service, _errorHandler, _logger);
        }

        /// <summary>
        /// Lookup customer by phone number
        /// </summary>
        public LookupByPhoneBuilder ByPhone(string phone)
        {
            return new LookupByPhoneBuilder(phone, _service, _errorHandler, _logger);
        }
    }
}
