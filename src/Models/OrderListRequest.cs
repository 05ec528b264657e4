/*
 * Holds the query for listing orders and the page of results that comes back. The request carries
 * page, limit, filters and sort, with defaults of page 1, 50 per page and a sort of "-created".
 * Its Validate method, exposed to DataAnnotations validators through IValidatableObject, reports
 * every broken rule rather than stopping at the first. Value equality plus a matching hash let two
 * requests with the same settings compare equal. The response pairs the orders with pagination
 * metadata, and its constructors and setters keep both non-null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Request model for listing orders with filters
    /// </summary>
    public sealed class OrderListRequest : IEquatable<OrderListRequest>, IValidatableObject
    {
        /// <summary>
        /// Page number for pagination (starts from 1)
        /// </summary>
        [JsonProperty("page")]
        public int Page { get; set; } = 1;

        /// <summary>
        /// Number of orders per page
        /// </summary>
        [JsonProperty("limit")]
        public int Limit { get; set; } = 50;

        /// <summary>
        /// Filter by order status
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Filter by payment status
        /// </summary>
        [JsonProperty("payment_status")]
        public string PaymentStatus { get; set; }

        /// <summary>
        /// Filter by fulfillment status
        /// </summary>
        [JsonProperty("fulfillment_status")]
        public string FulfillmentStatus { get; set; }

        /// <summary>
        /// Filter by order source
        /// </summary>
        [JsonProperty("source")]
        public string Source { get; set; }

        /// <summary>
        /// Filter by customer email
        /// </summary>
        [JsonProperty("customer_email")]
        public string CustomerEmail { get; set; }

        /// <summary>
        /// Filter orders created after this date (ISO 8601 format)
        /// </summary>
        [JsonProperty("from")]
        public string From { get; set; }

        /// <summary>
        /// Filter orders created before this date (ISO 8601 format)
        /// </summary>
        [JsonProperty("to")]
        public string To { get; set; }

        /// <summary>
        /// Search across order number, emails, and insurance provider
        /// </summary>
        [JsonProperty("search")]
        public string Search { get; set; }

        /// <summary>
        /// Sort field with optional '-' prefix for descending order
        /// </summary>
        [JsonProperty("sort")]
        public string Sort { get; set; } = "-created";

        /// <summary>
        /// Minimum order amount
        /// </summary>
        [JsonProperty("min_amount")]
        public double? MinAmount { get; set; }

        /// <summary>
        /// Maximum order amount
        /// </summary>
        [JsonProperty("max_amount")]
        public double? MaxAmount { get; set; }

        /// <summary>
        /// Filter by currency code
        /// </summary>
        [JsonProperty("currency")]
        public string Currency { get; set; }

        /// <summary>
        /// Written as an iterator, so no check runs until the results are enumerated, and each
        /// failed rule yields its own result; for example, Page 0 with Limit 2000 gets two results.
        /// Date strings are parsed with DateTime.TryParse under the current culture, so a value
        /// like 01/02/2024 can be read as different days on differently configured machines.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Validate page
            if (Page < 1)
                yield return new ValidationResult("Page must be 1 or greater", new[] { nameof(Page) });

            // Validate limit
            if (Limit < 1 || Limit > 1000)
                yield return new ValidationResult("Limit must be between 1 and 1000", new[] { nameof(Limit) });

            // Validate customer email format if provided
            if (!string.IsNullOrWhiteSpace(CustomerEmail))
            {
                // A fresh EmailAddressAttribute is used only for its IsValid test on a non-blank
                // email. Blank or whitespace emails never reach it.
                var emailAttribute = new EmailAddressAttribute();
                if (!emailAttribute.IsValid(CustomerEmail))
                    yield return new ValidationResult("Invalid customer email format", new[] { nameof(CustomerEmail) });
            }

            // Validate date formats if provided
            if (!string.IsNullOrWhiteSpace(From) && !DateTime.TryParse(From, out _))
                yield return new ValidationResult("Invalid 'from' date format", new[] { nameof(From) });

            if (!string.IsNullOrWhiteSpace(To) && !DateTime.TryParse(To, out _))
                yield return new ValidationResult("Invalid 'to' date format", new[] { nameof(To) });

            // Validate date range logic
            if (!string.IsNullOrWhiteSpace(From) && !string.IsNullOrWhiteSpace(To) && 
                DateTime.TryParse(From, out var fromDate) && DateTime.TryParse(To, out var toDate))
            {
                // The range is compared only when both dates are present and parse. An unparsable
                // date therefore produces just its format error above, not a range error as well.
                // Equal dates pass because the test is strictly greater.
                if (fromDate > toDate)
                    yield return new ValidationResult("'From' date cannot be later than 'To' date", new[] { nameof(From), nameof(To) });
            }

            // Validate amount filters
            if (MinAmount.HasValue && MinAmount.Value < 0)
                yield return new ValidationResult("Minimum amount cannot be negative", new[] { nameof(MinAmount) });

            if (MaxAmount.HasValue && MaxAmount.Value < 0)
                yield return new ValidationResult("Maximum amount cannot be negative", new[] { nameof(MaxAmount) });

            // Equal amounts pass. Negatives are not excluded here, so Min -1 with Max -5 yields
            // three results: both negative-amount errors, plus this one because -1 > -5.
            if (MinAmount.HasValue && MaxAmount.HasValue && MinAmount.Value > MaxAmount.Value)
                yield return new ValidationResult("Minimum amount cannot be greater than maximum amount", new[] { nameof(MinAmount), nameof(MaxAmount) });

            // Validate currency format if provided
            if (!string.IsNullOrWhiteSpace(Currency) && Currency.Length != 3)
                yield return new ValidationResult("Currency must be a 3-letter ISO code", new[] { nameof(Currency) });

            // Validate sort field
            var validSortFields = new[] { "created", "-created", "updated", "-updated", "total_amount", "-total_amount", "id", "-id" };
            // Contains uses the default ordinal, case-sensitive string comparison, so "-Created"
            // or "created " is rejected. A null or whitespace Sort skips the check altogether.
            if (!string.IsNullOrWhiteSpace(Sort) && !validSortFields.Contains(Sort))
                yield return new ValidationResult($"Invalid sort field. Valid options: {string.Join(", ", validSortFields)}", new[] { nameof(Sort) });
        }

        /// <summary>
        /// Compares all fourteen properties by value. Strings compare ordinally, and the nullable
        /// amounts are equal when both are null or both hold the same number. A null argument
        /// returns false.
        /// </summary>
        public bool Equals(OrderListRequest other)
        {
            if (other is null) return false;
            return Page == other.Page &&
                   Limit == other.Limit &&
                   Status == other.Status &&
                   PaymentStatus == other.PaymentStatus &&
                   FulfillmentStatus == other.FulfillmentStatus &&
                   Source == other.Source &&
                   CustomerEmail == other.CustomerEmail &&
                   From == other.From &&
                   To == other.To &&
                   Search == other.Search &&
                   Sort == other.Sort &&
                   MinAmount == other.MinAmount &&
                   MaxAmount == other.MaxAmount &&
                   Currency == other.Currency;
        }

        /// <summary>
        /// Anything that is not an OrderListRequest becomes null through the as cast and so
        /// compares unequal.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as OrderListRequest);

        /// <summary>
        /// A rolling hash seeded with 17 and multiplied by 23, inside unchecked so overflow wraps
        /// instead of throwing. With the defaults: 17*23 + 1 = 392, then 392*23 + 50 = 9066, and
        /// each later field multiplies by 23 again. From, To and Search are left out; requests that
        /// are Equal still get equal hashes, because leaving fields out of the hash only widens
        /// which requests share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + Page.GetHashCode();
                hash = hash * 23 + Limit.GetHashCode();
                hash = hash * 23 + (Status?.GetHashCode() ?? 0);
                hash = hash * 23 + (PaymentStatus?.GetHashCode() ?? 0);
                hash = hash * 23 + (FulfillmentStatus?.GetHashCode() ?? 0);
                hash = hash * 23 + (Source?.GetHashCode() ?? 0);
                hash = hash * 23 + (CustomerEmail?.GetHashCode() ?? 0);
                hash = hash * 23 + (Sort?.GetHashCode() ?? 0);
                hash = hash * 23 + (MinAmount?.GetHashCode() ?? 0);
                hash = hash * 23 + (MaxAmount?.GetHashCode() ?? 0);
                hash = hash * 23 + (Currency?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }

    /// <summary>
    /// Response model for order list
    /// </summary>
    public sealed class OrderListResponse
    {
        /// <summary>
        /// Both fields stay non-null, ensured by the public constructor, the JSON constructor and
        /// both setters. An empty result is therefore an empty list rather than null.
        /// </summary>
        private List<OrderResponse> _orders;
        private PaginationMeta _pagination;

        public OrderListResponse(List<OrderResponse> orders, PaginationMeta pagination)
        {
            _orders = orders ?? throw new ArgumentNullException(nameof(orders));
            _pagination = pagination ?? throw new ArgumentNullException(nameof(pagination));
        }

        /// <summary>
        /// Used by Json.NET. The empty list and blank PaginationMeta are replaced through the
        /// setters, and Required.Always makes a payload that omits "orders" or "pagination", or
        /// sends them as null, fail to deserialize.
        /// </summary>
        [JsonConstructor]
        private OrderListResponse()
        {
            _orders = new List<OrderResponse>();
            _pagination = new PaginationMeta();
        }

        /// <summary>
        /// List of orders
        /// </summary>
        [JsonProperty("orders", Required = Required.Always)]
        public List<OrderResponse> Orders
        {
            get => _orders;
            set => _orders = value ?? throw new ArgumentNullException(nameof(Orders));
        }

        /// <summary>
        /// Pagination metadata
        /// </summary>
        [JsonProperty("pagination", Required = Required.Always)]
        public PaginationMeta Pagination
        {
            get => _pagination;
            set => _pagination = value ?? throw new ArgumentNullException(nameof(Pagination));
        }

        /// <summary>
        /// Additional metadata
        /// </summary>
        [JsonProperty("meta")]
        public Dictionary<string, object> Meta { get; set; }
    }
}
