/*
 * Looks up one customer by phone number. The constructor rejects a null or whitespace number, and
 * ExecuteInternalAsync passes it with the cancellation token to the service's LookupByPhoneAsync.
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
    /// Builder for lookup by phone operations
    /// </summary>
    public sealed class LookupByPhoneBuilder : BuilderBase<LookupByPhoneBuilder, Customer>
    {
        private readonly string _phone;
        private readonly ICustomerService _service;

        internal LookupByPhoneBuilder(string phone, ICustomerService service, ErrorHandler errorHandler, ICalrezoLogger? logger)
            : base(errorHandler, logger)
        {
            if (string.IsNullOrWhiteSpace(phone)) throw new ArgumentException("Value cannot be null or whitespace.", nameof(phone));
            // Stored exactly as given; no trimming or normalising of the number happens here.
            _phone = phone;
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        protected override Task<Customer> ExecuteInternalAsync(CancellationToken cancellationToken)
        {
            return _service.LookupByPhoneAsync(_phone, cancellationToken);
        }
    }
}
