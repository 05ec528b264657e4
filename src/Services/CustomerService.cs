/*
 * Wraps a REST customer API in typed async calls for customers, their addresses and customer
 * groups. Each call builds an HTTP request on the shared client, executes it there and gets the
 * body back as a model type. Public methods check their arguments and open an operation tracker
 * that times the call and counts it. Single-request methods then bump a success or failure
 * counter, and on failure they log and rethrow. Only customer create, update and delete also pass
 * through a semaphore shared by the instance, which lets at most 100 of them run at once.
 * ListAllAsync walks pages by calling ListAsync repeatedly, and the two lookups turn a 404 into a
 * null result.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Client;
using BridaRio.Exceptions;
using BridaRio.Logging;
using BridaRio.Models;
using Newtonsoft.Json;

namespace BridaRio.Services
{
    /// <summary>
    /// Implementation of customer management operations with enterprise-grade features
    /// </summary>
    internal sealed class CustomerService : ICustomerService
    {
        /// <summary>
        /// Shared API client: every request is built with CreateRequest and sent with
        /// ExecuteRequestAsync, and errors surface as exceptions that the methods here catch, count
        /// and rethrow.
        /// </summary>
        private readonly BaseCalrezoClient _client;
        /// <summary>
        /// May be null; every use goes through ?. so logging is skipped when none is given, and the
        /// operation tracker receives the same null.
        /// </summary>
        private readonly ICalrezoLogger<CustomerService>? _logger;
        /// <summary>
        /// Its initial and maximum counts are equal, so a Release without a matching wait would
        /// throw SemaphoreFullException once every slot is free; each Release therefore pairs with
        /// a completed WaitAsync.
        /// </summary>
        private readonly SemaphoreSlim _operationSemaphore;
        
        // Performance monitoring counters
        private long _totalOperations;
        /// <summary>
        /// All three counters change only through Interlocked.Increment, so concurrent calls lose
        /// no updates. The total is bumped in StartOperation and the other two after the request,
        /// so the total can exceed success plus failure, for example when validation throws after
        /// the tracker has started.
        /// </summary>
        private long _successfulOperations;
        private long _failedOperations;
        /// <summary>
        /// Used as both the initial and the maximum count of the semaphore.
        /// </summary>
        private const int MaxConcurrentOperations = 100;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomerService"/> class
        /// </summary>
        /// <param name="client">HTTP client for API communication</param>
        /// <param name="logger">Optional logger for diagnostic logging</param>
        public CustomerService(BaseCalrezoClient client, ICalrezoLogger<CustomerService>? logger = null)
        {
            // A null client fails at construction rather than at the first request.
            _client = client ?? throw new ArgumentNullException(nameof(client));
            _logger = logger;
            _operationSemaphore = new SemaphoreSlim(MaxConcurrentOperations, MaxConcurrentOperations);
        }

        /// <inheritdoc/>
        public async Task<Customer> CreateAsync(CustomerRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            // The tracker is disposed when the method exits by any path, so its elapsed time
            // covers validation, the semaphore wait and the request.
            using var operation = StartOperation("CreateCustomer");
            // Tags only end up in the trace log line written at disposal; they are not sent with
            // the request.
            operation.SetTag("customer.email", request.Email);

            // Validate request
            if (!ValidateCustomerRequest(request, out var validationErrors))
            {
                // Validation runs before the semaphore wait, so a rejected request never takes a
                // slot or reaches the API. All messages are joined into the text and also passed
                // on as the list.
                throw new CustomerValidationException($"Invalid customer request: {string.Join(", ", validationErrors)}", validationErrors);
            }

            // The wait sits outside the try so that a wait cancelled by the token throws without
            // reaching the finally, which would otherwise release a slot that was never taken.
            await _operationSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var httpRequest = _client.CreateRequest(HttpMethod.Post, "/api/v1/customers", request);
                var customer = await _client.ExecuteRequestAsync<Customer>(httpRequest, cancellationToken).ConfigureAwait(false);
                
                RecordSuccess();
                return customer;
            }
            catch (Exception ex)
            {
                // Any exception, including cancellation during the request, counts as a failure;
                // the bare throw rethrows it with its original stack trace.
                RecordFailure();
                LogError(nameof(CreateAsync), ex);
                throw;
            }
            finally
            {
                _operationSemaphore.Release();
            }
        }

        /// <inheritdoc/>
        public async Task<Customer> GetByIdAsync(string customerId, CancellationToken cancellationToken = default)
        {
            // The ID must parse as a GUID; an invalid one throws before the tracker starts, so it
            // is not counted in the totals.
            if (!IsValidCustomerId(customerId))
            {
                throw new ArgumentException("Invalid customer ID format", nameof(customerId));
            }

            using var operation = StartOperation("GetCustomerById");
            operation.SetTag("customer.id", customerId);

            // Reads do not wait on the semaphore; only customer create, update and delete do.
            try
            {
                // Guid.TryParse also accepts the braced form, and EscapeDataString percent-encodes
                // those braces in the path.
                var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/customers/{Uri.EscapeDataString(customerId)}");
                var customer = await _client.ExecuteRequestAsync<Customer>(request, cancellationToken).ConfigureAwait(false);
                
                RecordSuccess();
                return customer;
            }
            catch (Exception ex)
            {
                RecordFailure();
                LogError(nameof(GetByIdAsync), ex);
                throw;
            }
        }

        /// <inheritdoc/>
        public async Task<Customer> UpdateAsync(string customerId, CustomerRequest request, CancellationToken cancellationToken = default)
        {
            // The ID and then the null request are checked before any tracking. Field validation
            // runs after the tracker starts and collects every problem into one exception.
            if (!IsValidCustomerId(customerId))
            {
                throw new ArgumentException("Invalid customer ID format", nameof(customerId));
            }

            if (request == null) throw new ArgumentNullException(nameof(request));

            using var operation = StartOperation("UpdateCustomer");
            operation.SetTag("customer.id", customerId);

            // Validate request
            if (!ValidateCustomerRequest(request, out var validationErrors))
            {
                throw new CustomerValidationException($"Invalid customer request: {string.Join(", ", validationErrors)}", validationErrors);
            }

            await _operationSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // PUT sends the whole request body, checked by the same rules as create, so an
                // update must still carry every required field.
                var httpRequest = _client.CreateRequest(HttpMethod.Put, $"/api/v1/customers/{Uri.EscapeDataString(customerId)}", request);
                var customer = await _client.ExecuteRequestAsync<Customer>(httpRequest, cancellationToken).ConfigureAwait(false);
                
                RecordSuccess();
                return customer;
            }
            catch (Exception ex)
            {
                RecordFailure();
                LogError(nameof(UpdateAsync), ex);
                throw;
            }
            finally
            {
                _operationSemaphore.Release();
            }
        }

        /// <inheritdoc/>
        public async Task DeleteAsync(string customerId, CancellationToken cancellationToken = default)
        {
            if (!IsValidCustomerId(customerId))
            {
                throw new ArgumentException("Invalid customer ID format", nameof(customerId));
            }

            using var operation = StartOperation("DeleteCustomer");
            operation.SetTag("customer.id", customerId);

            await _operationSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var request = _client.CreateRequest(HttpMethod.Delete, $"/api/v1/customers/{Uri.EscapeDataString(customerId)}");
                // The non-generic overload is used because nothing is read from the response of a
                // delete.
                await _client.ExecuteRequestAsync(request, cancellationToken).ConfigureAwait(false);
                
                RecordSuccess();
                _logger?.LogInformation("Customer {CustomerId} deleted successfully", customerId);
            }
            catch (Exception ex)
            {
                RecordFailure();
                LogError(nameof(DeleteAsync), ex);
                throw;
            }
            finally
            {
                _operationSemaphore.Release();
            }
        }

        /// <inheritdoc/>
        public async Task<CustomerListResponse> ListAsync(CustomerListRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            using var operation = StartOperation("ListCustomers");
            operation.SetTag("customers.page", request.Page);
            operation.SetTag("customers.limit", request.Limit);

            try
            {
                // Page and limit are always in the query, and filters are added only when they
                // hold text.
                var queryString = BuildCustomerQueryString(request);
                var httpRequest = _client.CreateRequest(HttpMethod.Get, $"/api/v1/customers{queryString}");
                var response = await _client.ExecuteRequestAsync<CustomerListResponse>(httpRequest, cancellationToken).ConfigureAwait(false);
                
                RecordSuccess();
                // The page logged is the one requested, and the count comes from the response
                // object.
                _logger?.LogDebug("Retrieved {Count} customers from page {Page}", response.Count, request.Page);
                return response;
            }
            catch (Exception ex)
            {
                RecordFailure();
                LogError(nameof(ListAsync), ex);
                throw;
            }
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<Customer>> ListAllAsync(CustomerListRequest? request = null, CancellationToken cancellationToken = default)
        {
            // A null request means paging and filters take whatever defaults a new
            // CustomerListRequest carries.
            request ??= new CustomerListRequest();
            // Enumeration starts from the caller's page, so pages before it are never fetched.
            var currentPage = request.Page;
            var totalProcessed = 0;
            // All pages are buffered in memory and returned together only after the last page
            // arrives.
            var results = new List<Customer>();

            // This tracker counts once, and each page fetched through ListAsync counts again, so a
            // full listing of n pages adds n + 1 to the total counter.
            using var operation = StartOperation("ListAllCustomers");

            while (true)
            {
                // Checked before each page, so cancellation between pages stops without sending
                // another request.
                cancellationToken.ThrowIfCancellationRequested();

                // Each page uses a fresh copy so that setting Page never changes the caller's
                // request object.
                var pageRequest = CloneCustomerListRequest(request);
                pageRequest.Page = currentPage;

                CustomerListResponse response;
                try
                {
                    // Errors from ListAsync are already counted and logged there; this method only
                    // adds a warning for transient errors after at least one item has arrived.
                    response = await ListAsync(pageRequest, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex) when (totalProcessed > 0 && IsTransientError(ex))
                {
                    // The error reaches the caller, so a list cut short is never taken as complete.
                    _logger?.LogWarning("Transient error on page {Page}, stopping enumeration: {Error}", currentPage, ex.Message);
                    throw;
                }

                // Pages are appended in fetch order, and the running total grows by each page's
                // item count.
                results.AddRange(response.Data);
                totalProcessed += response.Data.Count;

                // Only HasNext ends the loop, so an empty page that still reports HasNext moves on
                // to the next page.
                if (!response.HasNext)
                {
                    break;
                }

                currentPage++;

                // Throttle requests to avoid overwhelming the API
                if (totalProcessed % 1000 == 0)
                {
                    // The pause runs only when the running total is exactly a multiple of 1000.
                    // With 50 customers per page that happens after pages 20, 40 and so on. It
                    // shares the token, so cancellation during the pause throws.
                    await Task.Delay(100, cancellationToken).ConfigureAwait(false);
                }
            }

            // Set only on normal completion; when an exception escapes, this line is skipped but
            // the tracker still logs at disposal.
            operation.SetTag("customers.total_processed", totalProcessed);
            return results;
        }

        /// <inheritdoc/>
        public async Task<Customer?> LookupByEmailAsync(string email, CancellationToken cancellationToken = default)
        {
            // Whitespace-only input is rejected before tracking, so it is not counted.
            if (string.IsNullOrWhiteSpace(email))
            {
                throw new ArgumentException("Email cannot be null or empty", nameof(email));
            }

            using var operation = StartOperation("LookupCustomerByEmail");

            // The email is trimmed and lower-cased with invariant rules, so differently cased
            // input produces the same lookup. Escaping then turns characters such as @ and + into
            // %40 and %2B.
            var queryString = BuildQueryString(new Dictionary<string, string>
            {
                ["email"] = email.Trim().ToLowerInvariant()
            });

            var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/customers/lookup{queryString}");
            try
            {
                // A 404 from the API is caught by the next filter and becomes null; other API
                // status codes fall through to the general handler and are rethrown.
                var customer = await _client.ExecuteRequestAsync<Customer>(request, cancellationToken).ConfigureAwait(false);
                RecordSuccess();
                return customer;
            }
            catch (CalrezoApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                RecordSuccess(); // Not found is a valid business result
                return null;
            }
            catch (Exception ex)
            {
                RecordFailure();
                LogError(nameof(LookupByEmailAsync), ex);
                throw;
            }
        }

        /// <inheritdoc/>
        public async Task<Customer?> LookupByPhoneAsync(string phone, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(phone))
            {
                throw new ArgumentException("Phone cannot be null or empty", nameof(phone));
            }

            using var operation = StartOperation("LookupCustomerByPhone");

            // Normalizing removes formatting, so the same number typed with spaces, dashes or
            // parentheses maps to one query value.
            var normalizedPhone = NormalizePhoneNumber(phone);
            var queryString = BuildQueryString(new Dictionary<string, string>
            {
                ["phone"] = normalizedPhone
            });

            var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/customers/lookup{queryString}");
            try
            {
                var customer = await _client.ExecuteRequestAsync<Customer>(request, cancellationToken).ConfigureAwait(false);
                RecordSuccess();
                return customer;
            }
            catch (CalrezoApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                RecordSuccess(); // Not found is a valid business result
                return null;
            }
            catch (Exception ex)
            {
                RecordFailure();
                LogError(nameof(LookupByPhoneAsync), ex);
                throw;
            }
        }

        /// <inheritdoc/>
        public async Task<CustomerListResponse> SearchAsync(CustomerSearchRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            using var operation = StartOperation("SearchCustomers");
            operation.SetTag("search.query", request.Query);

            try
            {
                // Search criteria are sent as the POST body rather than encoded into the URL, so
                // no query escaping applies to them.
                var httpRequest = _client.CreateRequest(HttpMethod.Post, "/api/v1/customers/search", request);
                var response = await _client.ExecuteRequestAsync<CustomerListResponse>(httpRequest, cancellationToken).ConfigureAwait(false);
                
                RecordSuccess();
                return response;
            }
            catch (Exception ex)
            {
                RecordFailure();
                LogError(nameof(SearchAsync), ex);
                throw;
            }
        }

        /// <inheritdoc/>
        public async Task<IReadOnlyList<CustomerAddress>> GetAddressesAsync(string customerId, CancellationToken cancellationToken = default)
        {
            if (!IsValidCustomerId(customerId))
            {
                throw new ArgumentException("Invalid customer ID format", nameof(customerId));
            }

            using var operation = StartOperation("GetCustomerAddresses");
            operation.SetTag("customer.id", customerId);

            try
            {
                var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/customers/{Uri.EscapeDataString(customerId)}/addresses");
                // The body is read as an array, which is returned directly because arrays
                // implement IReadOnlyList.
                var addresses = await _client.ExecuteRequestAsync<CustomerAddress[]>(request, cancellationToken).ConfigureAwait(false);
                
                RecordSuccess();
                return addresses;
            }
            catch (Exception ex)
            {
                RecordFailure();
                LogError(nameof(GetAddressesAsync), ex);
                throw;
            }
        }

        /// <inheritdoc/>
        public async Task<CustomerAddress> CreateAddressAsync(string customerId, AddressRequest request, CancellationToken cancellationToken = default)
        {
            if (!IsValidCustomerId(customerId))
            {
                throw new ArgumentException("Invalid customer ID format", nameof(customerId));
            }

            if (request == null) throw new ArgumentNullException(nameof(request));

            using var operation = StartOperation("CreateCustomerAddress");
            operation.SetTag("customer.id", customerId);
            operation.SetTag("address.label", request.Label);

            try
            {
                // Address requests are checked only for null here; any field rules are left to the
                // API.
                var httpRequest = _client.CreateRequest(HttpMethod.Post, $"/api/v1/customers/{Uri.EscapeDataString(customerId)}/addresses", request);
                var address = await _client.ExecuteRequestAsync<CustomerAddress>(httpRequest, cancellationToken).ConfigureAwait(false);
                
                RecordSuccess();
                return address;
            }
            catch (Exception ex)
            {
                RecordFailure();
                LogError(nameof(CreateAddressAsync), ex);
                throw;
            }
        }

        /// <inheritdoc/>
        public async Task<CustomerAddress> UpdateAddressAsync(string customerId, string addressId, AddressRequest request, CancellationToken cancellationToken = default)
        {
            if (!IsValidCustomerId(customerId))
            {
                throw new ArgumentException("Invalid customer ID format", nameof(customerId));
            }

            // Address IDs follow the same GUID rule as customer IDs.
            if (!IsValidAddressId(addressId))
            {
                throw new ArgumentException("Invalid address ID format", nameof(addressId));
            }

            if (request == null) throw new ArgumentNullException(nameof(request));

            using var operation = StartOperation("UpdateCustomerAddress");
            operation.SetTag("customer.id", customerId);
            operation.SetTag("address.id", addressId);

            try
            {
                var httpRequest = _client.CreateRequest(HttpMethod.Put, $"/api/v1/customers/{Uri.EscapeDataString(customerId)}/addresses/{Uri.EscapeDataString(addressId)}", request);
                var address = await _client.ExecuteRequestAsync<CustomerAddress>(httpRequest, cancellationToken).ConfigureAwait(false);
                
                RecordSuccess();
                return address;
            }
            catch (Exception ex)
            {
                RecordFailure();
                LogError(nameof(UpdateAddressAsync), ex);
                throw;
            }
        }

        /// <inheritdoc/>
        public async Task DeleteAddressAsync(string customerId, string addressId, CancellationToken cancellationToken = default)
        {
            if (!IsValidCustomerId(customerId))
            {
                throw new ArgumentException("Invalid customer ID format", nameof(customerId));
            }

            if (!IsValidAddressId(addressId))
            {
                throw new ArgumentException("Invalid address ID format", nameof(addressId));
            }

            using var operation = StartOperation("DeleteCustomerAddress");
            operation.SetTag("customer.id", customerId);
            operation.SetTag("address.id", addressId);

            try
            {
                var request = _client.CreateRequest(HttpMethod.Delete, $"/api/v1/customers/{Uri.EscapeDataString(customerId)}/addresses/{Uri.EscapeDataString(addressId)}");
                await _client.ExecuteRequestAsync(request, cancellationToken).ConfigureAwait(false);
                
                RecordSuccess();
                _logger?.LogInformation("Address {AddressId} deleted for customer {CustomerId}", addressId, customerId);
            }
            catch (Exception ex)
            {
                RecordFailure();
                LogError(nameof(DeleteAddressAsync), ex);
                throw;
            }
        }

        /// <inheritdoc/>
        public async Task<CustomerGroupListResponse> GetGroupsAsync(int page = 1, int limit = 50, CancellationToken cancellationToken = default)
        {
            // No range checks are made on page or limit; they reach the API as given, so the
            // defaults produce page=1 and limit=50 in the query.
            using var operation = StartOperation("GetCustomerGroups");

            try
            {
                var queryString = BuildQueryString(new Dictionary<string, string>
                {
                    ["page"] = page.ToString(),
                    ["limit"] = limit.ToString()
                });

                var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/customer-groups{queryString}");
                var response = await _client.ExecuteRequestAsync<CustomerGroupListResponse>(request, cancellationToken).ConfigureAwait(false);
                
                RecordSuccess();
                return response;
            }
            catch (Exception ex)
            {
                RecordFailure();
                LogError(nameof(GetGroupsAsync), ex);
                throw;
            }
        }

        /// <inheritdoc/>
        public async Task<CustomerGroup> CreateGroupAsync(CustomerGroupRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            using var operation = StartOperation("CreateCustomerGroup");
            operation.SetTag("group.name", request.Name);

            try
            {
                var httpRequest = _client.CreateRequest(HttpMethod.Post, "/api/v1/customer-groups", request);
                var group = await _client.ExecuteRequestAsync<CustomerGroup>(httpRequest, cancellationToken).ConfigureAwait(false);
                
                RecordSuccess();
                return group;
            }
            catch (Exception ex)
            {
                RecordFailure();
                LogError(nameof(CreateGroupAsync), ex);
                throw;
            }
        }

        /// <inheritdoc/>
        public async Task<CustomerGroup> UpdateGroupAsync(string groupId, CustomerGroupRequest request, CancellationToken cancellationToken = default)
        {
            // Group IDs follow the same GUID rule as customer IDs.
            if (!IsValidGroupId(groupId))
            {
                throw new ArgumentException("Invalid group ID format", nameof(groupId));
            }

            if (request == null) throw new ArgumentNullException(nameof(request));

            using var operation = StartOperation("UpdateCustomerGroup");
            operation.SetTag("group.id", groupId);

            try
            {
                var httpRequest = _client.CreateRequest(HttpMethod.Put, $"/api/v1/customer-groups/{Uri.EscapeDataString(groupId)}", request);
                var group = await _client.ExecuteRequestAsync<CustomerGroup>(httpRequest, cancellationToken).ConfigureAwait(false);
                
                RecordSuccess();
                return group;
            }
            catch (Exception ex)
            {
                RecordFailure();
                LogError(nameof(UpdateGroupAsync), ex);
                throw;
            }
        }

        /// <inheritdoc/>
        public async Task DeleteGroupAsync(string groupId, CancellationToken cancellationToken = default)
        {
            if (!IsValidGroupId(groupId))
            {
                throw new ArgumentException("Invalid group ID format", nameof(groupId));
            }

            using var operation = StartOperation("DeleteCustomerGroup");
            operation.SetTag("group.id", groupId);

            try
            {
                var request = _client.CreateRequest(HttpMethod.Delete, $"/api/v1/customer-groups/{Uri.EscapeDataString(groupId)}");
                await _client.ExecuteRequestAsync(request, cancellationToken).ConfigureAwait(false);
                
                RecordSuccess();
                _logger?.LogInformation("Customer group {GroupId} deleted", groupId);
            }
            catch (Exception ex)
            {
                RecordFailure();
                LogError(nameof(DeleteGroupAsync), ex);
                throw;
            }
        }

        #region Private Methods

        /// <summary>
        /// Page and limit are always present, and search, status and type are included only when
        /// they hold non-whitespace text. A request with page 2, limit 50 and search text smith
        /// yields exactly those three parameters and no status or type.
        /// </summary>
        private static string BuildCustomerQueryString(CustomerListRequest request)
        {
            var parameters = new Dictionary<string, string>
            {
                ["page"] = request.Page.ToString(),
                ["limit"] = request.Limit.ToString()
            };

            if (!string.IsNullOrWhiteSpace(request.Search))
                parameters["search"] = request.Search;

            if (!string.IsNullOrWhiteSpace(request.Status))
                parameters["status"] = request.Status!;

            if (!string.IsNullOrWhiteSpace(request.Type))
                parameters["type"] = request.Type!;

            return BuildQueryString(parameters);
        }

        /// <summary>
        /// Escapes each key and value with EscapeDataString, joins the pairs with &amp; and puts
        /// one ? in front, in the dictionary's enumeration order. An empty or null dictionary
        /// yields an empty string, so callers can append the result to a path unconditionally.
        /// </summary>
        private static string BuildQueryString(Dictionary<string, string> parameters)
        {
            if (parameters == null || parameters.Count == 0)
                return string.Empty;

            var builder = new StringBuilder("?");
            var first = true;

            foreach (var parameter in parameters)
            {
                if (!first)
                    builder.Append('&');

                builder.Append(Uri.EscapeDataString(parameter.Key));
                builder.Append('=');
                // A null value becomes an empty value, giving key= instead of letting
                // EscapeDataString throw on null.
                builder.Append(Uri.EscapeDataString(parameter.Value ?? string.Empty));

                first = false;
            }

            return builder.ToString();
        }

        /// <summary>
        /// Collects every problem rather than stopping at the first, so the exception lists them
        /// all. For example, a request missing its first name and with status closed yields two
        /// messages.
        /// </summary>
        private static bool ValidateCustomerRequest(CustomerRequest request, out List<string> errors)
        {
            errors = new List<string>();

            // Required fields validation
            if (string.IsNullOrWhiteSpace(request.FirstName))
                errors.Add("First name is required");

            if (string.IsNullOrWhiteSpace(request.LastName))
                errors.Add("Last name is required");

            // Format checks run only when the field is present, so a blank email produces only the
            // required message, not a format message too.
            if (string.IsNullOrWhiteSpace(request.Email))
                errors.Add("Email is required");

            // Status and type are required and compared after ToLower against fixed lists, so
            // Active passes; gender is optional, but when present it must be in its list.
            if (string.IsNullOrWhiteSpace(request.Phone))
                errors.Add("Phone is required");

            // Email format validation
            if (!string.IsNullOrWhiteSpace(request.Email) && !IsValidEmail(request.Email))
                errors.Add("Invalid email format");

            // Phone format validation
            if (!string.IsNullOrWhiteSpace(request.Phone) && request.Phone.Length < 10)
                errors.Add("Phone must be at least 10 digits");

            // Status validation
            if (string.IsNullOrWhiteSpace(request.Status))
                errors.Add("Status is required");
            else if (!new[] { "active", "inactive", "pending", "banned" }.Contains(request.Status.ToLower()))
                errors.Add("Status must be one of: active, inactive, pending, banned");

            // Type validation
            if (string.IsNullOrWhiteSpace(request.Type))
                errors.Add("Type is required");
            else if (!new[] { "individual", "corporate", "vip" }.Contains(request.Type.ToLower()))
                errors.Add("Type must be one of: individual, corporate, vip");

            // Gender validation
            if (!string.IsNullOrWhiteSpace(request.Gender) && !new[] { "male", "female", "other" }.Contains(request.Gender.ToLower()))
                errors.Add("Gender must be one of: male, female, other");

            // Birthdate validation
            if (!string.IsNullOrWhiteSpace(request.Birthdate))
            {
                // Parsing must match a four-digit year, two-digit month and two-digit day
                // separated by dashes exactly, so a single-digit month, an impossible day or any
                // time part fails.
                if (!DateTime.TryParseExact(request.Birthdate, "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out _))
                    errors.Add("Birthdate must be in YYYY-MM-DD format");
            }

            // True only when no rule added a message.
            return errors.Count == 0;
        }

        /// <summary>
        /// Any format Guid.TryParse accepts passes, including 32 digits without hyphens and the
        /// braced form.
        /// </summary>
        private static bool IsValidCustomerId(string? id)
        {
            return !string.IsNullOrWhiteSpace(id) && Guid.TryParse(id, out _);
        }

        private static bool IsValidAddressId(string? id)
        {
            return !string.IsNullOrWhiteSpace(id) && Guid.TryParse(id, out _);
        }

        private static bool IsValidGroupId(string? id)
        {
            return !string.IsNullOrWhiteSpace(id) && Guid.TryParse(id, out _);
        }

        /// <summary>
        /// MailAddress parses the text, and the parsed address must then equal the input exactly.
        /// Input with a display name before an angle-bracketed address parses but is rejected, and
        /// any parse exception means invalid.
        /// </summary>
        private static bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Whitespace input becomes an empty string. Input with no digits or plus signs also ends
        /// up empty, and LookupByPhoneAsync still sends that as the lookup value.
        /// </summary>
        private static string NormalizePhoneNumber(string phone)
        {
            if (string.IsNullOrWhiteSpace(phone))
                return string.Empty;

            // Remove all non-digit characters except +
            var normalized = System.Text.RegularExpressions.Regex.Replace(phone, @"[^\d+]", "");
            
            // Handle international format
            if (normalized.Contains('+'))
            {
                // One leading plus is kept before the digits, so "+1 555 123 4567" becomes
                // "+15551234567", and a plus anywhere in the input triggers the same rewrite.
                normalized = "+" + normalized.Replace("+", "");
            }

            return normalized;
        }

        /// <summary>
        /// Network failures, cancellations and timeouts count as transient, and so do API errors
        /// with status 500 or higher, while 4xx API errors do not. HttpClient reports a cancelled
        /// caller token as TaskCanceledException, so caller cancellation also matches.
        /// </summary>
        private static bool IsTransientError(Exception ex)
        {
            return ex is HttpRequestException or TaskCanceledException or TimeoutException ||
                   (ex is CalrezoApiException calrezoEx && calrezoEx.StatusCode >= HttpStatusCode.InternalServerError);
        }

        /// <summary>
        /// Page requests in ListAllAsync carry only these five fields copied from the caller's
        /// request.
        /// </summary>
        private static CustomerListRequest CloneCustomerListRequest(CustomerListRequest source)
        {
            return new CustomerListRequest
            {
                Page = source.Page,
                Limit = source.Limit,
                Search = source.Search,
                Status = source.Status,
                Type = source.Type
            };
        }

        /// <summary>
        /// Counts the call in the total before returning a tracker whose stopwatch is already
        /// running; every caller disposes it through using.
        /// </summary>
        private OperationTracker StartOperation(string operationName)
        {
            System.Threading.Interlocked.Increment(ref _totalOperations);
            return new OperationTracker(operationName, _logger);
        }

        /// <summary>
        /// Interlocked keeps the increment atomic when several calls run on one instance at once.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RecordSuccess()
        {
            System.Threading.Interlocked.Increment(ref _successfulOperations);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RecordFailure()
        {
            System.Threading.Interlocked.Increment(ref _failedOperations);
        }

        /// <summary>
        /// The counters are read here without Interlocked, so the logged numbers are a snapshot
        /// that concurrent calls may already have moved past.
        /// </summary>
        private void LogError(string operation, Exception ex)
        {
            _logger?.LogError(ex, "CustomerService operation '{Operation}' failed. Total: {Total}, Success: {Success}, Failed: {Failed}",
                operation, _totalOperations, _successfulOperations, _failedOperations);
        }

        #endregion

        #region Performance Monitoring

        /// <summary>
        /// Tracks operation performance
        /// </summary>
        private sealed class OperationTracker : IDisposable
        {
            private readonly string _operationName;
            private readonly ICalrezoLogger? _logger;
            /// <summary>
            /// Started in the constructor, so timing begins when StartOperation runs rather than
            /// when the request is sent.
            /// </summary>
            private readonly Stopwatch _stopwatch;
            /// <summary>
            /// A later SetTag with the same key replaces the earlier value, and values are rendered
            /// with their default string form only in the trace message.
            /// </summary>
            private readonly Dictionary<string, object> _tags;

            public OperationTracker(string operationName, ICalrezoLogger? logger)
            {
                _operationName = operationName;
                _logger = logger;
                _stopwatch = Stopwatch.StartNew();
                _tags = new Dictionary<string, object>();
            }

            public void SetTag(string key, object value)
            {
                _tags[key] = value;
            }

            /// <summary>
            /// Stops the clock and, only when trace logging is enabled, formats the tags as
            /// key=value pairs and logs the name and elapsed milliseconds. With no logger or with
            /// trace logging off, disposal just stops the stopwatch.
            /// </summary>
            public void Dispose()
            {
                _stopwatch.Stop();
                
                if (_logger?.IsEnabled(LogLevel.Trace) == true)
                {
                    var tagsString = string.Join(", ", _tags.Select(kvp => $"{kvp.Key}={kvp.Value}"));
                    _logger.LogTrace("Operation {OperationName} completed in {ElapsedMs}ms. Tags: {Tags}", 
                        _operationName, _stopwatch.ElapsedMilliseconds, tagsString);
                }
            }
        }

        #endregion
    }
}
