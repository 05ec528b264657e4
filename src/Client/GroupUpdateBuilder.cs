/*
 * Updates a customer group whose id is fixed at construction. WithName and WithDescription store
 * trimmed values. ExecuteInternalAsync requires a non-blank name and sends both fields through
 * UpdateGroupAsync, so every update sends a name and a description.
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
    public sealed class GroupUpdateBuilder : BuilderBase<GroupUpdateBuilder, CustomerGroup>
    {
        private readonly string _groupId;
        private readonly ICustomerService _service;
        private string? _name;
        /// <summary>
        /// Stays null until WithDescription is called; a null value is sent as "" at execution.
        /// </summary>
        private string? _description;

        internal GroupUpdateBuilder(string groupId, ICustomerService service, ErrorHandler errorHandler, ICalrezoLogger logger)
            : base(errorHandler, logger)
        {
            if (string.IsNullOrWhiteSpace(groupId)) throw new ArgumentException("Value cannot be null or whitespace.", nameof(groupId));
            _groupId = groupId;
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        /// <summary>
        /// Set the group name to update
        /// </summary>
        public GroupUpdateBuilder WithName(string name)
        {
            // Trimming can leave an empty string; for example, WithName("  ") stores "", which
            // fails only at execution.
            _name = name.Trim();
            return this;
        }

        /// <summary>
        /// Set the group description to update
        /// </summary>
        public GroupUpdateBuilder WithDescription(string description)
        {
            _description = description.Trim();
            return this;
        }





        protected override async Task<CustomerGroup> ExecuteInternalAsync(CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(_name))
                throw new InvalidOperationException("Name is required for update. Call WithName() before executing.");

            // A description that was never set is sent as "" rather than null.
            var request = new CustomerGroupRequest
            {
                Name = _name,
                Description = _description ?? ""
            };

            return await _service.UpdateGroupAsync(_groupId, request, cancellationToken).ConfigureAwait(false);
        }
    }
}
