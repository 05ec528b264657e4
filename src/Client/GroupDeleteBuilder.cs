/*
 * Deletes one customer group by id. The constructor checks the id once, and ExecuteInternalAsync
 * passes it to the service's DeleteGroupAsync.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Exceptions;
using BridaRio.Logging;
using BridaRio.Services;
using Newtonsoft.Json;

namespace BridaRio.Client
{
    public sealed class GroupDeleteBuilder : BuilderBase<GroupDeleteBuilder, bool>
    {
        private readonly string _groupId;
        private readonly ICustomerService _service;

        internal GroupDeleteBuilder(string groupId, ICustomerService service, ErrorHandler errorHandler, ICalrezoLogger logger)
            : base(errorHandler, logger)
        {
            if (string.IsNullOrWhiteSpace(groupId)) throw new ArgumentException("Value cannot be null or whitespace.", nameof(groupId));
            _groupId = groupId;
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        protected override async Task<bool> ExecuteInternalAsync(CancellationToken cancellationToken)
        {
            await _service.DeleteGroupAsync(_groupId, cancellationToken).ConfigureAwait(false);
            // A result of true only means the service call finished without throwing; any
            // exception from it propagates instead.
            return true;
        }
    }
}
