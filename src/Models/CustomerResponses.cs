using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BridaRio.Models
{
    /// CALREZO v3 customer listing response.
    /// Strongly-typed response that wraps customer listing with pagination information.
    public sealed class CustomerListResponse
    {
        /// List of customers in the response.
        [JsonProperty]
        public IReadOnlyList<Customer> Data { get; private set; }

        /// Current page number (1-based).
        [JsonProperty]
        public int Page { get; private set; }

        /// Number of items per page.
        [JsonProperty]
        public int Limit { get; private set; }

        /// Number of items in the current page.
        [JsonProperty]
        public int Count { get; private set; }

        /// Total number of items available.
        [JsonProperty]
        public int TotalCount { get; private set; }

        /// Whether there is a next page available.
        [JsonProperty]
        public bool HasNext { get; private set; }

        /// Whether there is a previous page available.
        /// Returns true if there are pages before the current page.
        public bool HasPrevious => Page > 1;

        /// Total pages available.
        /// Returns the total number of pages based on TotalCount and Limit.
        public int TotalPages => (int)Math.Ceiling((double)TotalCount / Limit);

        /// Meta information about the response.
        [JsonProperty]
        public Dictionary<string, object> Meta { get; private set; }
    }

    /// Internal wrapper for CALREZO v3 customer creation response.
    internal sealed class CustomerCreateResponse
    {
        /// <summary>
        /// The setters are private, so these values are filled only during deserialization.
        /// </summary>
        public CustomerCreateData Data { get; private set; }

        public string Message { get; private set; }

        public bool Success { get; private set; }

        public string Timestamp { get; private set; }
    }

    /// Internal wrapper for CALREZO v3 customer creation data.
    internal sealed class CustomerCreateData
    {
        /// <summary>
        /// Only the new customer's ID comes back.
        /// </summary>
        public string Id { get; private set; }
    }

    /// Internal wrapper for CALREZO v3 customer update response.
    internal sealed class CustomerUpdateResponse
    {
        public CustomerUpdateData Data { get; private set; }

        public string Message { get; private set; }

        public bool Success { get; private set; }

        public string Timestamp { get; private set; }
    }

    /// Internal wrapper for CALREZO v3 customer update data.
    internal sealed class CustomerUpdateData
    {
        /// <summary>
        /// The update echoes the customer ID.
        /// </summary>
        public string Id { get; private set; }
    }

    /// Internal wrapper for CALREZO v3 customer address creation response.
    internal sealed class CustomerAddressCreateResponse
    {
        public CustomerAddressCreateData Data { get; private set; }

        public string Message { get; private set; }

        public bool Success { get; private set; }

        public string Timestamp { get; private set; }
    }

    /// Internal wrapper for CALREZO v3 customer address creation data.
    internal sealed class CustomerAddressCreateData
    {
        public string Id { get; private set; }

        /// <summary>
        /// Creation returns the owning customer ID along with the address ID.
        /// </summary>
        public string CustomerId { get; private set; }
    }

    /// Internal wrapper for CALREZO v3 customer address update response.
    internal sealed class CustomerAddressUpdateResponse
    {
        public CustomerAddressUpdateData Data { get; private set; }

        public string Message { get; private set; }

        public bool Success { get; private set; }

        public string Timestamp { get; private set; }
    }

    /// Internal wrapper for CALREZO v3 customer address update data.
    internal sealed class CustomerAddressUpdateData
    {
        /// <summary>
        /// The update returns only the address ID.
        /// </summary>
        public string Id { get; private set; }
    }

    /// CALREZO v3 customer group listing response.
    /// Strongly-typed response for listing customer groups.
    public sealed class CustomerGroupListResponse
    {
        /// List of customer groups in the response.
        [JsonProperty]
        public IReadOnlyList<CustomerGroup> Data { get; private set; }

        /// Number of items in the response.
        [JsonProperty]
        public int Count { get; private set; }

        /// Meta information about the response.
        [JsonProperty]
        public Dictionary<string, object> Meta { get; private set; }
    }

    /// Internal wrapper for CALREZO v3 customer group creation response.
    internal sealed class CustomerGroupCreateResponse
    {
        public CustomerGroupCreateData Data { get; private set; }

        public string Message { get; private set; }

        public bool Success { get; private set; }

        public string Timestamp { get; private set; }
    }

    /// Internal wrapper for CALREZO v3 customer group creation data.
    internal sealed class CustomerGroupCreateData
    {
        /// <summary>
        /// Only the new group ID comes back.
        /// </summary>
        public string Id { get; private set; }
    }

    /// Internal wrapper for CALREZO v3 customer group update response.
    internal sealed class CustomerGroupUpdateResponse
    {
        public CustomerGroupUpdateData Data { get; private set; }

        public string Message { get; private set; }

        public bool Success { get; private set; }

        public string Timestamp { get; private set; }
    }

    /// Internal wrapper for CALREZO v3 customer group update data.
    internal sealed class CustomerGroupUpdateData
    {
        /// <summary>
        /// The update echoes the group ID.
        /// </summary>
        public string Id { get; private set; }
    }

    /// CALREZO v3 customer group members listing response.
    /// Strongly-typed response for listing customers in a specific group.
    public sealed class CustomerGroupMembersResponse
    {
        /// List of customers in the response.
        [JsonProperty]
        public IReadOnlyList<Customer> Data { get; private set; }

        /// Number of customers in this group.
        [JsonProperty]
        public int Count { get; private set; }

        /// ID of the customer group.
        [JsonProperty]
        public string GroupId { get; private set; }

        /// Meta information about the response.
        [JsonProperty]
        public Dictionary<string, object> Meta { get; private set; }
    }
}
