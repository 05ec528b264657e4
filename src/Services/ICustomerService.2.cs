using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Models;

namespace BridaRio.Services
{
    /// <summary>
    /// Service for managing customers
    /// </summary>
    public interface ICustomerService
    {
        /// <summary>
        /// Create a new customer
        /// </summary>
        Task<Customer> CreateAsync(
            CustomerRequest request,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Get a customer by ID
        /// </summary>
        Task<Customer> GetByIdAsync(
            string customerId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Update an existing customer
        /// </summary>
        Task<Customer> UpdateAsync(
            string customerId,
            CustomerRequest request,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Delete a customer
        /// </summary>
        Task DeleteAsync(
            string customerId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// List customers with pagination
        /// </summary>
        Task<CustomerListResponse> ListAsync(
            CustomerListRequest request,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// List all customers (auto-pagination)
        /// </summary>
        Task<IEnumerable<Customer>> ListAllAsync(
            CustomerListRequest request = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Lookup a customer by email
        /// </summary>
        Task<Customer> LookupByEmailAsync(
            string email,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Lookup a customer by phone
        /// </summary>
        Task<Customer> LookupByPhoneAsync(
            string phone,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Search customers
        /// </summary>
        Task<CustomerListResponse> SearchAsync(
            CustomerSearchRequest request,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Get customer addresses
        /// </summary>
        Task<IReadOnlyList<CustomerAddress>> GetAddressesAsync(
            string customerId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Create a customer address
        /// </summary>
        Task<CustomerAddress> CreateAddressAsync(
            string customerId,
            AddressRequest request,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Update a customer address
        /// </summary>
        Task<CustomerAddress> UpdateAddressAsync(
            string customerId,
            string addressId,
            AddressRequest request,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Delete a customer address
        /// </summary>
        Task DeleteAddressAsync(
            string customerId,
            string addressId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Get customer groups
        /// </summary>
        Task<CustomerGroupListResponse> GetGroupsAsync(
            int page = 1,
            int limit = 50,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Create a customer group
        /// </summary>
        Task<CustomerGroup> CreateGroupAsync(
            CustomerGroupRequest request,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Update a customer group
        /// </summary>
        Task<CustomerGroup> UpdateGroupAsync(
            string groupId,
            CustomerGroupRequest request,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Delete a customer group
        /// </summary>
        Task DeleteGroupAsync(
            string groupId,
            CancellationToken cancellationToken = default);
    }
}
