/*
 * Declares async customer operations: create, read, update and delete keyed by customerId, paged
 * listing, search, lookups by email or phone, addresses keyed by customerId plus addressId, and
 * customer groups. Every method takes an optional cancellation token.
 */
namespace BridaRio.Services;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Models;

public interface ICustomerService
{
    Task<Customer> CreateAsync(CustomerRequest request, CancellationToken cancellationToken = default);
    Task<Customer> GetByIdAsync(string customerId, CancellationToken cancellationToken = default);
    Task<Customer> UpdateAsync(string customerId, CustomerRequest request, CancellationToken cancellationToken = default);
    Task DeleteAsync(string customerId, CancellationToken cancellationToken = default);
    Task<CustomerListResponse> ListAsync(CustomerListRequest request, CancellationToken cancellationToken = default);
    Task<IEnumerable<Customer>> ListAllAsync(CustomerListRequest? request = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Lookups return a nullable Customer, so callers must handle a null result instead of assuming
    /// a match.
    /// </summary>
    Task<Customer?> LookupByEmailAsync(string email, CancellationToken cancellationToken = default);
    Task<Customer?> LookupByPhoneAsync(string phone, CancellationToken cancellationToken = default);
    /// <summary>
    /// Search returns the same CustomerListResponse type as ListAsync.
    /// </summary>
    Task<CustomerListResponse> SearchAsync(CustomerSearchRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a read-only list of the customer's addresses.
    /// </summary>
    Task<IReadOnlyList<CustomerAddress>> GetAddressesAsync(string customerId, CancellationToken cancellationToken = default);
    Task<CustomerAddress> CreateAddressAsync(string customerId, AddressRequest request, CancellationToken cancellationToken = default);
    Task<CustomerAddress> UpdateAddressAsync(string customerId, string addressId, AddressRequest request, CancellationToken cancellationToken = default);
    Task DeleteAddressAsync(string customerId, string addressId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Groups are paged by plain page and limit arguments, defaulting to page 1 with 50 per page,
    /// whereas customers are paged through a request object.
    /// </summary>
    Task<CustomerGroupListResponse> GetGroupsAsync(int page = 1, int limit = 50, CancellationToken cancellationToken = default);
    Task<CustomerGroup> CreateGroupAsync(CustomerGroupRequest request, CancellationToken cancellationToken = default);
    Task<CustomerGroup> UpdateGroupAsync(string groupId, CustomerGroupRequest request, CancellationToken cancellationToken = default);
    Task DeleteGroupAsync(string groupId, CancellationToken cancellationToken = default);
}
