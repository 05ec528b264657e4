/*
 * Looks up one customer by email address. The constructor rejects a null or whitespace address and
 * keeps it otherwise unchanged. ExecuteInternalAsync passes the address and the cancellation token
 * to the service's LookupByEmailAsync.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Exceptions;
using BridaRio.Logging;
using BridaRio.Models;
using BridaRio.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BridaRio.Client
{
    /// <summary>
    /// Builder for lookup by email operations
    /// </summary>
    public sealed class LookupByEmailBuilder : BuilderBase<LookupByEmailBuilder, Customer>
    {
        private readonly string _email;
        private readonly ICustomerService _service;

        internal LookupByEmailBuilder(string email, ICustomerService service, ErrorHandler errorHandler, ICalrezoLogger? logger)
            : base(errorHandler, logger)
        {
            if (string.IsNullOrWhiteSpace(email)) throw new ArgumentException("Value cannot be null or whitespace.", nameof(email));
            // Stored as given, with no trimming or format check beyond being non-blank.
            _email = email;
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }
        /// <summary>
        /// Execute the lookup by email request.
        /// </summary>
        protected override Task<Customer> ExecuteInternalAsync(CancellationToken cancellationToken)
        {
            // The service's task is returned directly, not awaited here.
            return _service.LookupByEmailAsync(_email, cancellationToken);
        }
    }
}
