using System;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Models;
using BridaRio.Services;
using BridaRio.Exceptions;
using BridaRio.Logging;
using System.Collections.Generic;
using System.Linq;

namespace BridaRio.Client
{
    /// <summary>
    /// Fluent builder for customer operations
    /// </summary>
    public sealed class CustomerBuilder
    {
        private readonly ICustomerService _service;
        private readonly ErrorHandler _errorHandler;
        private readonly ICalrezoLogger? _logger;

        /// <summary>
        /// The logger is optional; the service and error handler are required and are handed to
        /// every child builder.
        /// </summary>
        internal CustomerBuilder(ICustomerService service, ErrorHandler errorHandler, ICalrezoLogger? logger)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _errorHandler = errorHandler ?? throw new ArgumentNullException(nameof(errorHandler));
            _logger = logger;
        }

        /// <summary>
        /// Start creating a new customer
        /// </summary>
        /// <returns>Customer creation builder</returns>
        public CustomerCreateBuilder Create()
        {
            // Each call returns a new builder, so state set on one builder is never shared with
            // another.
            return new CustomerCreateBuilder(_service, _errorHandler, _logger);
        }

        /// <summary>
        /// Start updating an existing customer
        /// </summary>
        /// <param name="customerId">Customer ID to update</param>
        /// <returns>Customer update builder</returns>
        public CustomerUpdateBuilder Update(string customerId)
        {
            return new CustomerUpdateBuilder(customerId, _service, _errorHandler, _logger);
        }

        /// <summary>
        /// Start querying customers
        /// </summary>
        /// <returns>Customer query builder</returns>
        public CustomerQueryBuilder Query()
        {
            return new CustomerQueryBuilder(_service, _errorHandler, _logger);
        }

        /// <summary>
        /// Start searching customers with advanced filters
        /// </summary>
        /// <returns>Customer search builder</returns>
        public CustomerSearchBuilder Search()
        {
            return new CustomerSearchBuilder(_service, _errorHandler, _logger);
        }

        /// <summary>
        /// Start deleting a customer
        /// </summary>
        /// <param name="customerId">Customer ID to delete</param>
        /// <returns>Customer delete builder</returns>
        public CustomerDeleteBuilder Delete(string customerId)
        {
            return new CustomerDeleteBuilder(customerId, _service, _errorHandler, _logger);
        }

        /// <summary>
        /// Access customer address operations
        /// </summary>
        /// <param name="customerId">Customer ID</param>
        /// <returns>Customer address builder</returns>
        public CustomerAddressBuilder ForCustomer(string customerId)
        {
            return new CustomerAddressBuilder(customerId, _service, _errorHandler, _logger);
        }

        /// <summary>
        /// Access customer group operations
        /// </summary>
        /// <returns>Customer group builder</returns>
        public CustomerGroupBuilder Groups()
        {
            return new CustomerGroupBuilder(_service, _errorHandler, _logger);
        }

        /// <summary>
        /// Access customer stream operations (high-volume data)
        /// </summary>
        /// <returns>Customer stream builder</returns>
        public CustomerStreamBuilder Stream()
        {
            return new CustomerStreamBuilder(_service, _errorHandler, _logger);
        }

        /// <summary>
        /// Access customer lookup operations
        /// </summary>
        /// <returns>Customer lookup builder</returns>
        public CustomerLookupBuilder Lookup()
        {
            return new CustomerLookupBuilder(_service, _errorHandler, _logger);
        }
    }

    /// <summary>
    /// Builder for creating customers
    /// </summary>
    public sealed class CustomerCreateBuilder : BuilderBase<CustomerCreateBuilder, Customer>
    {
        private readonly ICustomerService _service;
        private string _firstName = string.Empty;
        private string _lastName = string.Empty;
        private string _email = string.Empty;
        private string _phone = string.Empty;
        private string _status = "active";
        private string _type = "individual";
        private string? _birthdate;
        private string? _gender;

        internal CustomerCreateBuilder(ICustomerService service, ErrorHandler errorHandler, ICalrezoLogger? logger)
            : base(errorHandler, logger)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        /// <summary>
        /// Set customer name
        /// </summary>
        /// <param name="firstName">First name</param>
        /// <param name="lastName">Last name</param>
        /// <returns>Builder instance</returns>
        public CustomerCreateBuilder WithName(string firstName, string lastName)
        {
            if (string.IsNullOrWhiteSpace(firstName))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(firstName));
            if (string.IsNullOrWhiteSpace(lastName))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(lastName));
            
            _firstName = firstName.Trim();
            _lastName = lastName.Trim();
            return this;
        }

        /// <summary>
        /// Set customer email
        /// </summary>
        /// <param name="email">Email address</param>
        /// <returns>Builder instance</returns>
        public CustomerCreateBuilder WithEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(email));
            
            _email = email.Trim().ToLowerInvariant();
            return this;
        }

        /// <summary>
        /// Set customer phone number
        /// </summary>
        /// <param name="phone">Phone number</param>
        /// <returns>Builder instance</returns>
        public CustomerCreateBuilder WithPhone(string phone)
        {
            if (string.IsNullOrWhiteSpace(phone))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(phone));
            
            // Basic phone cleaning
            var cleanPhone = System.Text.RegularExpressions.Regex.Replace(phone, @"[^\d+]", "");
            // A '+' anywhere in the digits marks an international number. The result keeps one
            // leading '+' and the digits. For example, "+44 20 7946 0000" becomes "+442079460000".
            if (cleanPhone.Contains('+'))
            {
                // An input such as "++1" keeps a single '+', giving "+1".
                cleanPhone = "+" + cleanPhone.Replace("+", "");
            }
            
            // The length is checked on what is stored, so a leading '+' counts toward the 10. Only
            // the digits and '+' survive cleaning, so "(555) 123-4567" leaves 10 digits and passes.
            if (cleanPhone.Length < 10)
                throw new ArgumentException("Phone number must have at least 10 digits", nameof(phone));
            
            _phone = cleanPhone;
            return this;
        }

        /// <summary>
        /// Set customer birthdate
        /// </summary>
        /// <param name="birthdate">Birthdate in YYYY-MM-DD format</param>
        /// <returns>Builder instance</returns>
        public CustomerCreateBuilder WithBirthdate(string birthdate)
        {
            // Parsing is exact. A null or empty value fails and throws, and "1990-13-01" fails
            // because the month is out of range. The original string is stored unchanged.
            if (!DateTime.TryParseExact(birthdate, "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out _))
                throw new ArgumentException("Birthdate must be in YYYY-MM-DD format", nameof(birthdate));
            
            _birthdate = birthdate;
            return this;
        }

        /// <summary>
        /// Set customer birthdate from DateTime
        /// </summary>
        /// <param name="birthdate">Birthdate</param>
        /// <returns>Builder instance</returns>
        public CustomerCreateBuilder WithBirthdate(DateTime birthdate)
        {
            // The time of day is dropped, so only the date part is sent.
            _birthdate = birthdate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            return this;
        }

        /// <summary>
        /// Set customer gender
        /// </summary>
        /// <param name="gender">Gender (male, female, other)</param>
        /// <returns>Builder instance</returns>
        public CustomerCreateBuilder WithGender(string gender)
        {
            var validGenders = new[] { "male", "female", "other" };
            // Matching is case-insensitive ("Male" is accepted) and the value is stored
            // lowercased. A null gender throws NullReferenceException from ToLowerInvariant.
            if (!validGenders.Contains(gender.ToLowerInvariant()))
                throw new ArgumentException($"Gender must be one of: {string.Join(", ", validGenders)}", nameof(gender));
            
            _gender = gender.ToLowerInvariant();
            return this;
        }

        /// <summary>
        /// Set customer type
        /// </summary>
        /// <param name="type">Customer type</param>
        /// <returns>Builder instance</returns>
        public CustomerCreateBuilder AsType(string type)
        {
            // The same lowercase rule applies to type and status. The defaults in the fields are
            // already valid lowercase values, so executing without these setters still sends a
            // value from the allowed list.
            var validTypes = new[] { "individual", "corporate", "vip" };
            if (!validTypes.Contains(type.ToLowerInvariant()))
                throw new ArgumentException($"Type must be one of: {string.Join(", ", validTypes)}", nameof(type));
            
            _type = type.ToLowerInvariant();
            return this;
        }

        /// <summary>
        /// Set customer status
        /// </summary>
        /// <param name="status">Customer status</param>
        /// <returns>Builder instance</returns>
        public CustomerCreateBuilder WithStatus(string status)
        {
            var validStatuses = new[] { "active", "inactive", "pending", "banned" };
            if (!validStatuses.Contains(status.ToLowerInvariant()))
                throw new ArgumentException($"Status must be one of: {string.Join(", ", validStatuses)}", nameof(status));
            
            _status = status.ToLowerInvariant();
            return this;
        }

        /// <summary>
        /// Create customer as active
        /// </summary>
        /// <returns>Builder instance</returns>
        public CustomerCreateBuilder AsActive() => WithStatus("active");

        /// <summary>
        /// Create customer as VIP
        /// </summary>
        /// <returns>Builder instance</returns>
        public CustomerCreateBuilder AsVip() => AsType("vip");

        /// <summary>
        /// Create customer as corporate
        /// </summary>
        /// <returns>Builder instance</returns>
        public CustomerCreateBuilder AsCorporate() => AsType("corporate");

        protected override async Task<Customer> ExecuteInternalAsync(CancellationToken cancellationToken)
        {
            // All four values can only be set through setters that reject whitespace, so these
            // checks fail only when a setter was never called.
            if (string.IsNullOrWhiteSpace(_firstName))
                throw new InvalidOperationException("First name is required. Call WithName() before executing.");
            if (string.IsNullOrWhiteSpace(_lastName))
                throw new InvalidOperationException("Last name is required. Call WithName() before executing.");
            if (string.IsNullOrWhiteSpace(_email))
                throw new InvalidOperationException("Email is required. Call WithEmail() before executing.");
            if (string.IsNullOrWhiteSpace(_phone))
                throw new InvalidOperationException("Phone is required. Call WithPhone() before executing.");

            var request = new CustomerRequest
            {
                FirstName = _firstName,
                LastName = _lastName,
                Email = _email,
                Phone = _phone,
                Status = _status,
                Type = _type,
                Birthdate = _birthdate,
                Gender = _gender
            };

            // Errors from the service are not caught here; they propagate to the base class.
            return await _service.CreateAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Builder for updating customers
    /// </summary>
    public sealed class CustomerUpdateBuilder : BuilderBase<CustomerUpdateBuilder, Customer>
    {
        private readonly string _customerId;
        private readonly ICustomerService _service;
        private string? _firstName;
        private string? _lastName;
        private string? _email;
        private string? _phone;
        private string? _status;
        private string? _type;
        private string? _birthdate;
        private string? _gender;
        private readonly HashSet<string> _modifiedFields = new HashSet<string>();

        internal CustomerUpdateBuilder(string customerId, ICustomerService service, ErrorHandler errorHandler, ICalrezoLogger? logger)
            : base(errorHandler, logger)
        {
            // A blank id fails as soon as Update is called, before any request is sent.
            if (string.IsNullOrWhiteSpace(customerId))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(customerId));
            
            _customerId = customerId;
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        /// <summary>
        /// Update customer name
        /// </summary>
        /// <param name="firstName">New first name</param>
        /// <param name="lastName">New last name</param>
        /// <returns>Builder instance</returns>
        public CustomerUpdateBuilder WithName(string firstName, string lastName)
        {
            // Unlike on create, there is no null or whitespace check. A null name throws
            // NullReferenceException, and an empty name is sent as empty because only null falls
            // back to the stored value.
            _firstName = firstName.Trim();
            _lastName = lastName.Trim();
            // The field names are recorded so that a call with no setters can be spotted at
            // execute time. Calling the same setter twice records the field once.
            _modifiedFields.Add(nameof(Customer.FirstName));
            _modifiedFields.Add(nameof(Customer.LastName));
            return this;
        }

        /// <summary>
        /// Update email
        /// </summary>
        /// <param name="email">New email</param>
        /// <returns>Builder instance</returns>
        public CustomerUpdateBuilder WithEmail(string email)
        {
            _email = email.Trim().ToLowerInvariant();
            _modifiedFields.Add(nameof(Customer.Email));
            return this;
        }

        /// <summary>
        /// Update phone
        /// </summary>
        /// <param name="phone">New phone</param>
        /// <returns>Builder instance</returns>
        public CustomerUpdateBuilder WithPhone(string phone)
        {
            // This cleans the phone the same way as on create, but there is no minimum-length
            // check here, so any cleaned result is stored.
            var cleanPhone = System.Text.RegularExpressions.Regex.Replace(phone, @"[^\d+]", "");
            if (cleanPhone.Contains('+'))
            {
                cleanPhone = "+" + cleanPhone.Replace("+", "");
            }
            
            _phone = cleanPhone;
            _modifiedFields.Add(nameof(Customer.Phone));
            return this;
        }

        /// <summary>
        /// Update customer status
        /// </summary>
        /// <param name="status">New status</param>
        /// <returns>Builder instance</returns>
        public CustomerUpdateBuilder WithStatus(string status)
        {
            var validStatuses = new[] { "active", "inactive", "pending", "banned" };
            if (!validStatuses.Contains(status.ToLowerInvariant()))
                throw new ArgumentException($"Status must be one of: {string.Join(", ", validStatuses)}", nameof(status));
            
            _status = status.ToLowerInvariant();
            _modifiedFields.Add(nameof(Customer.Status));
            return this;
        }

        /// <summary>
        /// Activate the customer
        /// </summary>
        /// <returns>Builder instance</returns>
        public CustomerUpdateBuilder Activate() => WithStatus("active");

        /// <summary>
        /// Deactivate the customer
        /// </summary>
        /// <returns>Builder instance</returns>
        public CustomerUpdateBuilder Deactivate() => WithStatus("inactive");

        /// <summary>
        /// Update customer type
        /// </summary>
        /// <param name="type">New type</param>
        /// <returns>Builder instance</returns>
        public CustomerUpdateBuilder WithType(string type)
        {
            var validTypes = new[] { "individual", "corporate", "vip" };
            if (!validTypes.Contains(type.ToLowerInvariant()))
                throw new ArgumentException($"Type must be one of: {string.Join(", ", validTypes)}", nameof(type));
            
            _type = type.ToLowerInvariant();
            _modifiedFields.Add(nameof(Customer.Type));
            return this;
        }

        /// <summary>
        /// Update customer birthdate
        /// </summary>
        /// <param name="birthdate">Birthdate in YYYY-MM-DD format</param>
        /// <returns>Builder instance</returns>
        public CustomerUpdateBuilder WithBirthdate(string birthdate)
        {
            // Null is allowed, bypasses the format check and clears the birthdate: it is sent as
            // empty, since a null would fall back to the stored value. Any other value must parse
            // exactly as yyyy-MM-dd, so "2024-2-5" is rejected.
            if (birthdate is not null && !DateTime.TryParseExact(birthdate, "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out _))
                throw new ArgumentException("Birthdate must be in YYYY-MM-DD format", nameof(birthdate));
            
            _birthdate = birthdate ?? string.Empty;
            _modifiedFields.Add(nameof(Customer.Birthdate));
            return this;
        }

        /// <summary>
        /// Update customer gender
        /// </summary>
        /// <param name="gender">New gender</param>
        /// <returns>Builder instance</returns>
        public CustomerUpdateBuilder WithGender(string? gender)
        {
            // Null skips the check and clears the gender, sent as empty; any other value is
            // matched case-insensitively and stored lowercased.
            if (gender is not null)
            {
                var validGenders = new[] { "male", "female", "other" };
                if (!validGenders.Contains(gender.ToLowerInvariant()))
                    throw new ArgumentException($"Gender must be one of: {string.Join(", ", validGenders)}", nameof(gender));
                gender = gender.ToLowerInvariant();
            }
            
            _gender = gender ?? string.Empty;
            _modifiedFields.Add(nameof(Customer.Gender));
            return this;
        }

        /// <summary>
        /// With nothing modified, this returns the stored customer and sends no update request.
        /// </summary>
        protected override async Task<Customer> ExecuteInternalAsync(CancellationToken cancellationToken)
        {
            if (_modifiedFields.Count == 0)
            {
                Logger?.LogWarning("No fields modified for customer update {0}", _customerId);
                return await _service.GetByIdAsync(_customerId, cancellationToken).ConfigureAwait(false);
            }

            // Get current customer to fill in unmodified fields
            var current = await _service.GetByIdAsync(_customerId, cancellationToken).ConfigureAwait(false);

            var request = new CustomerRequest
            {
                FirstName = _firstName ?? current.FirstName,
                LastName = _lastName ?? current.LastName,
                Email = _email ?? current.Email,
                Phone = _phone ?? current.Phone,
                Status = _status ?? current.Status,
                Type = _type ?? current.Type,
                Birthdate = _birthdate ?? current.Birthdate,
                Gender = _gender ?? current.Gender,
                // Null leaves group_ids out of the body, so the customer's groups are kept.
                GroupIds = null!
            };

            return await _service.UpdateAsync(_customerId, request, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Builder for querying customers
    /// </summary>
    public sealed class CustomerQueryBuilder : BuilderBase<CustomerQueryBuilder, CustomerListResponse>
    {
        private readonly ICustomerService _service;
        private string? _search;
        private string? _status;
        private string? _type;
        private string? _email;
        private string? _phone;
        private int _page = 1;
        private int _limit = 50;
        private string _sort = "-created";

        internal CustomerQueryBuilder(ICustomerService service, ErrorHandler errorHandler, ICalrezoLogger? logger)
            : base(errorHandler, logger)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        /// <summary>
        /// Search customers by query string
        /// </summary>
        /// <param name="searchTerm">Search term</param>
        /// <returns>Builder instance</returns>
        public CustomerQueryBuilder SearchFor(string searchTerm)
        {
            // Query filters are passed through without trimming or case changes, unlike the values
            // on create.
            _search = searchTerm;
            return this;
        }

        /// <summary>
        /// Filter by status
        /// </summary>
        /// <param name="status">Status filter</param>
        /// <returns>Builder instance</returns>
        public CustomerQueryBuilder WithStatus(string status)
        {
            _status = status;
            return this;
        }

        /// <summary>
        /// Filter by type
        /// </summary>
        /// <param name="type">Type filter</param>
        /// <returns>Builder instance</returns>
        public CustomerQueryBuilder OfType(string type)
        {
            _type = type;
            return this;
        }

        /// <summary>
        /// Show only active customers
        /// </summary>
        /// <returns>Builder instance</returns>
        public CustomerQueryBuilder ActiveOnly() => WithStatus("active");

        /// <summary>
        /// Show only VIP customers
        /// </summary>
        /// <returns>Builder instance</returns>
        public CustomerQueryBuilder VipOnly() => OfType("vip");

        /// <summary>
        /// Show only corporate customers
        /// </summary>
        /// <returns>Builder instance</returns>
        public CustomerQueryBuilder CorporateOnly() => OfType("corporate");

        /// <summary>
        /// Set sorting
        /// </summary>
        /// <param name="orderBy">Sort field</param>
        /// <returns>Builder instance</returns>
        public CustomerQueryBuilder OrderBy(string orderBy)
        {
            // The sort value is passed through unchecked. The default "-created" is used when
            // OrderBy is never called.
            _sort = orderBy ?? throw new ArgumentNullException(nameof(orderBy));
            return this;
        }

        /// <summary>
        /// Set page number
        /// </summary>
        /// <param name="page">Page number (1-based)</param>
        /// <returns>Builder instance</returns>
        public CustomerQueryBuilder Page(int page)
        {
            // Pages are 1-based; 0 and negative values throw instead of being sent.
            if (page < 1) throw new ArgumentOutOfRangeException(nameof(page), "Page must be at least 1");
            _page = page;
            return this;
        }

        /// <summary>
        /// Set number of results to take
        /// </summary>
        /// <param name="limit">Number of results (max 100)</param>
        /// <returns>Builder instance</returns>
        public CustomerQueryBuilder Take(int limit)
        {
            // The accepted range is 1 to 100 inclusive. The default of 50 applies when Take is not
            // called.
            if (limit < 1 || limit > 100) throw new ArgumentOutOfRangeException(nameof(limit), "Limit must be between 1 and 100");
            _limit = limit;
            return this;
        }

        protected override async Task<CustomerListResponse> ExecuteInternalAsync(CancellationToken cancellationToken)
        {
            // Filters that were never set stay null in the request. Email and Phone have no setter
            // on this builder, so they are always null here.
            var request = new CustomerListRequest
            {
                Page = _page,
                Limit = _limit,
                Search = _search,
                Status = _status,
                Type = _type,
                Email = _email,
                Phone = _phone,
                Sort = _sort
            };

            return await _service.ListAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Builder for advanced customer search
    /// </summary>
    public sealed class CustomerSearchBuilder : BuilderBase<CustomerSearchBuilder, CustomerListResponse>
    {
        private readonly ICustomerService _service;
        /// <summary>
        /// A single request object collects every filter. Setters overwrite fields in place, so a
        /// repeated call keeps only the last value.
        /// </summary>
        private readonly CustomerSearchRequest _request = new CustomerSearchRequest();

        internal CustomerSearchBuilder(ICustomerService service, ErrorHandler errorHandler, ICalrezoLogger? logger)
            : base(errorHandler, logger)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        /// <summary>
        /// Search with a general query
        /// </summary>
        /// <param name="query">Search query</param>
        /// <returns>Builder instance</returns>
        public CustomerSearchBuilder WithQuery(string query)
        {
            _request.Query = query;
            return this;
        }

        /// <summary>
        /// Filter by first name
        /// </summary>
        /// <param name="firstName">First name</param>
        /// <returns>Builder instance</returns>
        public CustomerSearchBuilder WithFirstName(string firstName)
        {
            _request.FirstName = firstName;
            return this;
        }

        /// <summary>
        /// Filter by last name
        /// </summary>
        /// <param name="lastName">Last name</param>
        /// <returns>Builder instance</returns>
        public CustomerSearchBuilder WithLastName(string lastName)
        {
            _request.LastName = lastName;
            return this;
        }

        /// <summary>
        /// Filter by email
        /// </summary>
        /// <param name="email">Email</param>
        /// <returns>Builder instance</returns>
        public CustomerSearchBuilder WithEmail(string email)
        {
            _request.Email = email;
            return this;
        }

        /// <summary>
        /// Filter by phone
        /// </summary>
        /// <param name="phone">Phone</param>
        /// <returns>Builder instance</returns>
        public CustomerSearchBuilder WithPhone(string phone)
        {
            _request.Phone = phone;
            return this;
        }

        /// <summary>
        /// Filter by status
        /// </summary>
        /// <param name="statuses">Status values</param>
        /// <returns>Builder instance</returns>
        public CustomerSearchBuilder WithStatuses(params string[] statuses)
        {
            // An empty list is ignored, and any statuses set earlier stay in effect. A null array
            // throws NullReferenceException.
            if (statuses.Length > 0)
                _request.Status = statuses;
            return this;
        }

        /// <summary>
        /// Filter by type
        /// </summary>
        /// <param name="types">Type values</param>
        /// <returns>Builder instance</returns>
        public CustomerSearchBuilder WithTypes(params string[] types)
        {
            if (types.Length > 0)
                _request.Type = types;
            return this;
        }

        /// <summary>
        /// Filter by creation date range
        /// </summary>
        /// <param name="from">Start date</param>
        /// <param name="to">End date</param>
        /// <returns>Builder instance</returns>
        public CustomerSearchBuilder CreatedBetween(DateTime from, DateTime to)
        {
            // Neither the order of the two dates nor the page and limit are checked here; all of
            // them are validated at execute time by IsValid.
            _request.CreatedFrom = from;
            _request.CreatedTo = to;
            return this;
        }

        /// <summary>
        /// Set pagination
        /// </summary>
        /// <param name="page">Page number</param>
        /// <returns>Builder instance</returns>
        public CustomerSearchBuilder Page(int page)
        {
            _request.Page = page;
            return this;
        }

        /// <summary>
        /// Set limit
        /// </summary>
        /// <param name="limit">Results per page</param>
        /// <returns>Builder instance</returns>
        public CustomerSearchBuilder Take(int limit)
        {
            _request.Limit = limit;
            return this;
        }

        protected override async Task<CustomerListResponse> ExecuteInternalAsync(CancellationToken cancellationToken)
        {
            // Validation runs on each execute, and every failing rule is joined into one message.
            // The error list is also passed on with the exception.
            if (!_request.IsValid(out var validationErrors))
                throw new CustomerValidationException($"Invalid search request: {string.Join(", ", validationErrors)}", validationErrors);

            return await _service.SearchAsync(_request, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Builder for deleting customers
    /// </summary>
    public sealed class CustomerDeleteBuilder : BuilderBase<CustomerDeleteBuilder, bool>
    {
        private readonly string _customerId;
        private readonly ICustomerService _service;

        internal CustomerDeleteBuilder(string customerId, ICustomerService service, ErrorHandler errorHandler, ICalrezoLogger? logger)
            : base(errorHandler, logger)
        {
            // The id is checked when the builder is created, so a blank id fails before anything
            // is sent.
            if (string.IsNullOrWhiteSpace(customerId))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(customerId));
            
            _customerId = customerId;
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        protected override async Task<bool> ExecuteInternalAsync(CancellationToken cancellationToken)
        {
            // True is returned only after DeleteAsync completes; a failing delete throws instead
            // of returning false.
            await _service.DeleteAsync(_customerId, cancellationToken).ConfigureAwait(false);
            return true;
        }
    }

    /// <summary>
    /// Builder for customer address operations
    /// </summary>
    public sealed class CustomerAddressBuilder
    {
        private readonly string _customerId;
        private readonly ICustomerService _service;
        private readonly ErrorHandler _errorHandler;
        private readonly ICalrezoLogger? _logger;

        internal CustomerAddressBuilder(string customerId, ICustomerService service, ErrorHandler errorHandler, ICalrezoLogger? logger)
        {
            // Address builders created from here reuse this checked customer id, which is why the
            // address builders do not check it again.
            if (string.IsNullOrWhiteSpace(customerId))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(customerId));
            
            _customerId = customerId;
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _errorHandler = errorHandler ?? throw new ArgumentNullException(nameof(errorHandler));
            _logger = logger;
        }

        /// <summary>
        /// List addresses
        /// </summary>
        /// <returns>List addresses builder</returns>
        public AddressListBuilder ListAddresses()
        {
            return new AddressListBuilder(_customerId, _service, _errorHandler, _logger);
        }

        /// <summary>
        /// Create a new address
        /// </summary>
        /// <returns>Create address builder</returns>
        public AddressCreateBuilder CreateAddress()
        {
            return new AddressCreateBuilder(_customerId, _service, _errorHandler, _logger);
        }

        /// <summary>
        /// Update an address
        /// </summary>
        /// <param name="addressId">Address ID to update</param>
        /// <returns>Update address builder</returns>
        public AddressUpdateBuilder UpdateAddress(string addressId)
        {
            return new AddressUpdateBuilder(_customerId, addressId, _service, _errorHandler, _logger);
        }

        /// <summary>
        /// Delete an address
        /// </summary>
        /// <param name="addressId">Address ID to delete</param>
        /// <returns>Delete address builder</returns>
        public AddressDeleteBuilder DeleteAddress(string addressId)
        {
            return new AddressDeleteBuilder(_customerId, addressId, _service, _errorHandler, _logger);
        }
    }

    /// <summary>
    /// Builder for listing customer addresses
    /// </summary>
    public sealed class AddressListBuilder : BuilderBase<AddressListBuilder, IReadOnlyList<CustomerAddress>>
    {
        private readonly string _customerId;
        private readonly ICustomerService _service;

        internal AddressListBuilder(string customerId, ICustomerService service, ErrorHandler errorHandler, ICalrezoLogger? logger)
            : base(errorHandler, logger)
        {
            // The customer id was already checked by the address builder that creates this one.
            _customerId = customerId;
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        protected override Task<IReadOnlyList<CustomerAddress>> ExecuteInternalAsync(CancellationToken cancellationToken)
        {
            // The task is returned directly without await, so exceptions surface when the caller
            // awaits it.
            return _service.GetAddressesAsync(_customerId, cancellationToken);
        }
    }

    /// <summary>
    /// Builder for deleting addresses
    /// </summary>
    public sealed class AddressDeleteBuilder : BuilderBase<AddressDeleteBuilder, bool>
    {
        private readonly string _customerId;
        private readonly string _addressId;
        private readonly ICustomerService _service;

        internal AddressDeleteBuilder(string customerId, string addressId, ICustomerService service, ErrorHandler errorHandler, ICalrezoLogger? logger)
            : base(errorHandler, logger)
        {
            // Only the address id is checked here; the customer id comes already checked from the
            // address builder.
            if (string.IsNullOrWhiteSpace(addressId))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(addressId));
            
            _customerId = customerId;
            _addressId = addressId;
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        protected override async Task<bool> ExecuteInternalAsync(CancellationToken cancellationToken)
        {
            // As with customer delete, the result is always true on success, and failures
            // propagate as exceptions.
            await _service.DeleteAddressAsync(_customerId, _addressId, cancellationToken).ConfigureAwait(false);
            return true;
        }
    }

    /// <summary>
    /// Builder for creating customer addresses
    /// </summary>
    public sealed class AddressCreateBuilder : BuilderBase<AddressCreateBuilder, CustomerAddress>
    {
        private readonly string _customerId;
        private readonly ICustomerService _service;
        private string _label = string.Empty;
        private string _addressLine1 = string.Empty;
        private string? _addressLine2;
        private string _city = string.Empty;
        private string _state = string.Empty;
        private string _country = string.Empty;
        private bool _isDefault;

        internal AddressCreateBuilder(string customerId, ICustomerService service, ErrorHandler errorHandler, ICalrezoLogger? logger)
            : base(errorHandler, logger)
        {
            _customerId = customerId;
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        /// <summary>
        /// Set address label
        /// </summary>
        /// <param name="label">Address label</param>
        /// <returns>Builder instance</returns>
        public AddressCreateBuilder WithLabel(string label)
        {
            if (string.IsNullOrWhiteSpace(label))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(label));
            
            _label = label.Trim();
            return this;
        }

        /// <summary>
        /// Set address lines
        /// </summary>
        /// <param name="line1">Address line 1</param>
        /// <param name="line2">Address line 2 (optional)</param>
        /// <returns>Builder instance</returns>
        public AddressCreateBuilder WithAddress(string line1, string? line2 = null)
        {
            if (string.IsNullOrWhiteSpace(line1))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(line1));
            
            _addressLine1 = line1.Trim();
            // A null line2 leaves any line2 set by an earlier call in place; an empty string
            // replaces it with empty.
            if (line2 is not null)
                _addressLine2 = line2.Trim();
            
            return this;
        }

        /// <summary>
        /// Set city and state
        /// </summary>
        /// <param name="city">City</param>
        /// <param name="state">State/Province</param>
        /// <returns>Builder instance</returns>
        public AddressCreateBuilder InLocation(string city, string state)
        {
            if (string.IsNullOrWhiteSpace(city))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(city));
            if (string.IsNullOrWhiteSpace(state))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(state));
            
            _city = city.Trim();
            _state = state.Trim();
            return this;
        }

        /// <summary>
        /// Set country
        /// </summary>
        /// <param name="countryCode">Two-letter country code</param>
        /// <returns>Builder instance</returns>
        public AddressCreateBuilder InCountry(string countryCode)
        {
            if (string.IsNullOrWhiteSpace(countryCode))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(countryCode));
            // The length is checked on the untrimmed input, so " us" is rejected. The code is only
            // uppercased, so "us" becomes "US".
            if (countryCode.Length != 2)
                throw new ArgumentException("Country code must be exactly 2 characters", nameof(countryCode));
            
            _country = countryCode.ToUpperInvariant();
            return this;
        }

        /// <summary>
        /// Mark as default address
        /// </summary>
        /// <returns>Builder instance</returns>
        public AddressCreateBuilder AsDefault()
        {
            _isDefault = true;
            return this;
        }

        protected override async Task<CustomerAddress> ExecuteInternalAsync(CancellationToken cancellationToken)
        {
            // These checks only trip when a setter was never called, because each setter rejects
            // blank input.
            if (string.IsNullOrWhiteSpace(_label))
                throw new InvalidOperationException("Label is required. Call WithLabel() before executing.");
            if (string.IsNullOrWhiteSpace(_addressLine1))
                throw new InvalidOperationException("Address line 1 is required. Call WithAddress() before executing.");
            if (string.IsNullOrWhiteSpace(_city))
                throw new InvalidOperationException("City is required. Call InLocation() before executing.");
            if (string.IsNullOrWhiteSpace(_state))
                throw new InvalidOperationException("State is required. Call InLocation() before executing.");
            if (string.IsNullOrWhiteSpace(_country))
                throw new InvalidOperationException("Country is required. Call InCountry() before executing.");

            // AddressLine2 stays null if it was never given, and IsDefault is false unless
            // AsDefault was called.
            var request = new AddressRequest
            {
                Label = _label,
                AddressLine1 = _addressLine1,
                AddressLine2 = _addressLine2,
                City = _city,
                State = _state,
                Country = _country,
                IsDefault = _isDefault
            };

            return await _service.CreateAddressAsync(_customerId, request, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Builder for updating customer addresses
    /// </summary>
    public sealed class AddressUpdateBuilder : BuilderBase<AddressUpdateBuilder, CustomerAddress>
    {
        private readonly string _customerId;
        private readonly string _addressId;
        private readonly ICustomerService _service;
        private string? _label;
        private string? _addressLine1;
        private string? _addressLine2;
        private string? _city;
        private string? _state;
        private string? _country;
        private bool? _isDefault;

        internal AddressUpdateBuilder(string customerId, string addressId, ICustomerService service, ErrorHandler errorHandler, ICalrezoLogger? logger)
            : base(errorHandler, logger)
        {
            // The address id is not checked here; a blank id fails later at lookup with "not
            // found".
            _customerId = customerId;
            _addressId = addressId;
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        /// <summary>
        /// Update address label
        /// </summary>
        /// <param name="label">New label</param>
        /// <returns>Builder instance</returns>
        public AddressUpdateBuilder WithLabel(string label)
        {
            // There is no validation on update; a null label throws NullReferenceException from
            // Trim.
            _label = label.Trim();
            return this;
        }

        /// <summary>
        /// Update address lines
        /// </summary>
        /// <param name="line1">Address line 1</param>
        /// <param name="line2">Address line 2 (optional)</param>
        /// <returns>Builder instance</returns>
        public AddressUpdateBuilder WithAddress(string line1, string? line2 = null)
        {
            _addressLine1 = line1.Trim();
            // As on create, a null line2 keeps the earlier or stored second line.
            if (line2 is not null)
                _addressLine2 = line2.Trim();
            
            return this;
        }

        /// <summary>
        /// Update city and state
        /// </summary>
        /// <param name="city">City</param>
        /// <param name="state">State/Province</param>
        /// <returns>Builder instance</returns>
        public AddressUpdateBuilder InLocation(string city, string state)
        {
            // A null city or state throws NullReferenceException from Trim; there is no other
            // check on update.
            _city = city.Trim();
            _state = state.Trim();
            return this;
        }

        /// <summary>
        /// Update country
        /// </summary>
        /// <param name="countryCode">Two-letter country code</param>
        /// <returns>Builder instance</returns>
        public AddressUpdateBuilder InCountry(string countryCode)
        {
            // Null or whitespace skips the length check. Whitespace is then uppercased and stored
            // as is, while null keeps the stored country.
            if (!string.IsNullOrWhiteSpace(countryCode) && countryCode.Length != 2)
                throw new ArgumentException("Country code must be exactly 2 characters", nameof(countryCode));
            
            _country = countryCode?.ToUpperInvariant();
            return this;
        }

        /// <summary>
        /// Mark as default address
        /// </summary>
        /// <returns>Builder instance</returns>
        public AddressUpdateBuilder AsDefault()
        {
            // AsDefault and AsNonDefault overwrite each other, so the last call wins.
            _isDefault = true;
            return this;
        }

        /// <summary>
        /// Remove default address marking
        /// </summary>
        /// <returns>Builder instance</returns>
        public AddressUpdateBuilder AsNonDefault()
        {
            _isDefault = false;
            return this;
        }

        protected override async Task<CustomerAddress> ExecuteInternalAsync(CancellationToken cancellationToken)
        {
            // First get the current address
            var addresses = await _service.GetAddressesAsync(_customerId, cancellationToken).ConfigureAwait(false);
            var current = addresses.FirstOrDefault(a => a.Id == _addressId);
            
            // An unknown address id fails here, before any update request is sent.
            if (current is null)
                throw new InvalidOperationException($"Address {_addressId} not found for customer {_customerId}");

            var request = new AddressRequest
            {
                Label = _label ?? current.Label,
                AddressLine1 = _addressLine1 ?? current.AddressLine1,
                AddressLine2 = _addressLine2 ?? current.AddressLine2,
                City = _city ?? current.City,
                State = _state ?? current.State,
                Country = _country ?? current.Country,
                IsDefault = _isDefault ?? current.IsDefault
            };

            return await _service.UpdateAddressAsync(_customerId, _addressId, request, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Builder for customer group operations
    /// </summary>
    public sealed class CustomerGroupBuilder
    {
        private readonly ICustomerService _service;
        private readonly ErrorHandler _errorHandler;
        private readonly ICalrezoLogger? _logger;

        internal CustomerGroupBuilder(ICustomerService service, ErrorHandler errorHandler, ICalrezoLogger? logger)
        {
            // The logger may be null; builders created from here receive it as given.
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _errorHandler = errorHandler ?? throw new ArgumentNullException(nameof(errorHandler));
            _logger = logger;
        }

        /// <summary>
        /// List customer groups
        /// </summary>
        /// <returns>List groups builder</returns>
        public GroupListBuilder List()
        {
            return new GroupListBuilder(_service, _errorHandler, _logger);
        }

        /// <summary>
        /// Create a new customer group
        /// </summary>
        /// <returns>Create group builder</returns>
        public GroupCreateBuilder Create()
        {
            return new GroupCreateBuilder(_service, _errorHandler, _logger);
        }

        /// <summary>
        /// Update a customer group
        /// </summary>
        /// <param name="groupId">Group ID to update</param>
        /// <returns>Update group builder</returns>
        public GroupUpdateBuilder Update(string groupId)
        {
            return new GroupUpdateBuilder(groupId, _service, _errorHandler, _logger);
        }

        /// <summary>
        /// Delete a customer group
        /// </summary>
        /// <param name="groupId">Group ID to delete</param>
        /// <returns>Delete group builder</returns>
        public GroupDeleteBuilder Delete(string groupId)
        {
            return new GroupDeleteBuilder(groupId, _service, _errorHandler, _logger);
        }
    }
}
