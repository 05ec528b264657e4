/*
 * Builds and sends a request to create a customer group. WithName stores the required name,
 * trimmed, and WithDescription stores an optional description, also trimmed. ExecuteInternalAsync
 * checks that a name was set, puts both values into a CustomerGroupRequest and sends it through
 * the service's CreateGroupAsync. Error handling and logging go to the base class.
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

namespace BridaRio.Client
{
    public sealed class GroupCreateBuilder : BuilderBase<GroupCreateBuilder, CustomerGroup>
    {
        private readonly ICustomerService _service;
        private string _name = "";
        /// <summary>
        /// Starts as "", so the request always has a non-null description even if WithDescription
        /// is never called.
        /// </summary>
        private string _description = "";

        internal GroupCreateBuilder(ICustomerService service, ErrorHandler errorHandler, ICalrezoLogger logger)
            : base(errorHandler, logger)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        /// <summary>
        /// Set the group name (required)
        /// </summary>
        public GroupCreateBuilder WithName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("Value cannot be null or whitespace.", nameof(name));
            // Stored trimmed; for example, "  VIP " is kept as "VIP".
            _name = name.Trim();
            return this;
        }

        /// <summary>
        /// Set the group description (optional)
        /// </summary>
        public GroupCreateBuilder WithDescription(string description)
        {
            // Unlike WithName, whitespace is accepted here and trims to an empty string.
            _description = description.Trim();
            return this;
        }





        protected override async Task<CustomerGroup> ExecuteInternalAsync(CancellationToken cancellationToken)
        {
            // Catches the case where WithName was never called, because _name starts as "".
            if (string.IsNullOrWhiteSpace(_name))
                throw new InvalidOperationException("Name is required. Call WithName() before executing.");

            var request = new CustomerGroupRequest
            {
                Name = _name,
                Description = _description
            };

            return await _service.CreateGroupAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
