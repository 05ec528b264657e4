/*
 * Fetches one page of customer groups. Page and Take set the page number and page size after
 * checking their ranges, and ExecuteInternalAsync passes both to the service's GetGroupsAsync.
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
    public sealed class GroupListBuilder : BuilderBase<GroupListBuilder, CustomerGroupListResponse>
    {
        private readonly ICustomerService _service;
        private int _page = 1;
        /// <summary>
        /// If Page or Take are never called, the request asks for page 1 with 50 groups per page.
        /// </summary>
        private int _limit = 50;

        internal GroupListBuilder(ICustomerService service, ErrorHandler errorHandler, ICalrezoLogger logger)
            : base(errorHandler, logger)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        /// <summary>
        /// Set page number for pagination.
        /// </summary>
        public GroupListBuilder Page(int page)
        {
            // Any page from 1 up is accepted; 0 or a negative number throws before a request is
            // made.
            if (page < 1) throw new ArgumentOutOfRangeException(nameof(page), "Page must be at least 1");
            _page = page;
            return this;
        }

        /// <summary>
        /// Set limit for items per page.
        /// </summary>
        public GroupListBuilder Take(int limit)
        {
            // The range is inclusive: Take(100) is accepted and Take(101) throws.
            if (limit < 1 || limit > 100) throw new ArgumentOutOfRangeException(nameof(limit), "Limit must be between 1 and 100");
            _limit = limit;
            return this;
        }
        /// <summary>
        /// Execute the get groups request.
        /// </summary>
        protected override Task<CustomerGroupListResponse> ExecuteInternalAsync(CancellationToken cancellationToken)
        {
            // The service's task is returned directly, not awaited here.
            return _service.GetGroupsAsync(_page, _limit, cancellationToken);
        }
    }
}
