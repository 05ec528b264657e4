using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using BridaRio.Converters;
using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Request model for SKU stock/availability update
    /// </summary>
    public sealed class SkuStockUpdateRequest : IValidatableObject
    {
        /// <summary>
        /// Both identifiers are stored trimmed, so whitespace around an id never reaches the
        /// payload; null stays null.
        /// </summary>
        private string _ivId;
        private string _branchIvId;

        /// <summary>
        /// Either id may be null here; the rule that at least one is present is enforced by
        /// Validate, not by this constructor.
        /// </summary>
        public SkuStockUpdateRequest(string ivId, string branchIvId)
        {
            _ivId = ivId?.Trim();
            _branchIvId = branchIvId?.Trim();
        }

        /// <summary>
        /// Used by Json.NET when reading; ids assigned afterwards pass through the trimming
        /// setters.
        /// </summary>
        [JsonConstructor]
        public SkuStockUpdateRequest() { }

        /// <summary>
        /// BelmeNex SKU ID (iv_id)
        /// </summary>
        [JsonProperty("iv_id", Required = Required.AllowNull)]
        public string IvId 
        { 
            get => _ivId;
            // Trimming happens on every assignment, so "  ab " and "ab" are stored the same and a
            // whitespace-only id becomes an empty string.
            set => _ivId = value?.Trim();
        }

        /// <summary>
        /// Branch BelmeNex SKU ID (branch_iv_id)
        /// </summary>
        [JsonProperty("branch_iv_id", Required = Required.AllowNull)]
        public string BranchIvId 
        { 
            get => _branchIvId;
            set => _branchIvId = value?.Trim();
        }

        /// <summary>
        /// Current quantity in stock
        /// </summary>
        [JsonProperty("qty")]
        public double? Qty { get; set; }

        /// <summary>
        /// Whether the SKU is available for sale
        /// </summary>
        [JsonProperty("available")]
        public bool? Available { get; set; }

        /// <summary>
        /// Reports every broken rule rather than stopping at the first, so one request can yield up
        /// to three results.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Checked against the trimmed values, so an id of "   " counts as missing.
            if (string.IsNullOrWhiteSpace(IvId) && string.IsNullOrWhiteSpace(BranchIvId))
            {
                yield return new ValidationResult(
                    "At least one of IvId or BranchIvId must be provided",
                    new[] { nameof(IvId), nameof(BranchIvId) });
            }

            // A request with neither field would change nothing, so at least one of them must
            // carry a value.
            if (!Qty.HasValue && !Available.HasValue)
            {
                yield return new ValidationResult(
                    "At least one of Qty or Available must be provided for update",
                    new[] { nameof(Qty), nameof(Available) });
            }

            // Zero is allowed; only values strictly below zero are rejected, and a null quantity
            // skips this check.
            if (Qty.HasValue && Qty.Value < 0)
            {
                yield return new ValidationResult(
                    "Quantity cannot be negative",
                    new[] { nameof(Qty) });
            }
        }
    }

    /// <summary>
    /// Response model for SKU availability update
    /// </summary>
    public sealed class SkuResponse : IValidatableObject
    {
        /// <summary>
        /// BelmeNex SKU ID
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// BelmeNex SKU ID
        /// </summary>
        [JsonProperty("iv_id")]
        public string IvId { get; set; }

        /// <summary>
        /// Calling entity's Branch ID
        /// </summary>
        [JsonProperty("branch_id")]
        public string BranchId { get; set; }

        /// <summary>
        /// Branch BelmeNex SKU ID
        /// </summary>
        [JsonProperty("branch_iv_id")]
        public string BranchIvId { get; set; }

        /// <summary>
        /// Client BelmeNex Product ID
        /// </summary>
        [JsonProperty("product_id")]
        public string ProductId { get; set; }

        /// <summary>
        /// Client BelmeNex Category ID
        /// </summary>
        [JsonProperty("category_id")]
        public string CategoryId { get; set; }

        /// <summary>
        /// BelmeNex ID of the Product this SKU belongs to
        /// </summary>
        [JsonProperty("product_iv_id")]
        public string ProductIvId { get; set; }

        /// <summary>
        /// Client product's barcode
        /// </summary>
        [JsonProperty("barcode")]
        public string Barcode { get; set; }

        /// <summary>
        /// Client product's gtin
        /// </summary>
        [JsonProperty("gtin")]
        public string Gtin { get; set; }

        /// <summary>
        /// Client product's price
        /// </summary>
        [JsonProperty("price")]
        public double? Price { get; set; }

        /// <summary>
        /// Current quantity in stock of the product's SKU
        /// </summary>
        [JsonProperty("qty")]
        public double? Qty { get; set; }

        /// <summary>
        /// Maximum allowed quantity for this SKU
        /// </summary>
        [JsonProperty("max_qty")]
        public double? MaxQty { get; set; }

        /// <summary>
        /// System's threshold percentage (0-100) to withhold quantity from sales channels
        /// </summary>
        [JsonProperty("buffer")]
        public double? Buffer { get; set; }

        /// <summary>
        /// Minimum acceptable quantity below which the product needs to be ordered again
        /// </summary>
        [JsonProperty("reorder_threshold")]
        public double? ReorderThreshold { get; set; }

        /// <summary>
        /// Whether SKU is available for sale or not
        /// </summary>
        [JsonProperty("available")]
        public bool Available { get; set; }

        /// <summary>
        /// Amazon SKU associated with this SKU if synced successfully
        /// </summary>
        [JsonProperty("amazon_sku")]
        public string AmazonSku { get; set; }

        /// <summary>
        /// Amazon ASIN associated with this SKU if synced successfully
        /// </summary>
        [JsonProperty("amazon_asin")]
        public string AmazonAsin { get; set; }

        /// <summary>
        /// Noon NSKU associated with this SKU if synced successfully
        /// </summary>
        [JsonProperty("noon_nsku")]
        public string NoonNsku { get; set; }

        /// <summary>
        /// Noon ZSKU associated with this SKU if synced successfully
        /// </summary>
        [JsonProperty("noon_zsku")]
        public string NoonZsku { get; set; }

        /// <summary>
        /// Salla Product ID associated with this SKU if synced successfully
        /// </summary>
        [JsonProperty("salla_id")]
        public string SallaId { get; set; }

        /// <summary>
        /// Zid Product ID associated with this SKU if synced successfully
        /// </summary>
        [JsonProperty("zid_id")]
        public string ZidId { get; set; }

        /// <summary>
        /// Client product's unique ID
        /// </summary>
        [JsonProperty("u_id")]
        public string UId { get; set; }

        /// <summary>
        /// Hashed value of product's name and description
        /// </summary>
        [JsonProperty("hash")]
        public string Hash { get; set; }

        /// <summary>
        /// SKU creation timestamp
        /// </summary>
        [JsonProperty("created")]
        [JsonConverter(typeof(CalrezoDateTimeConverter))]
        public DateTime Created { get; set; }

        /// <summary>
        /// SKU last update timestamp
        /// </summary>
        [JsonProperty("updated")]
        [JsonConverter(typeof(CalrezoDateTimeConverter))]
        public DateTime Updated { get; set; }

        /// <summary>
        /// Tenant ID for multi-tenancy
        /// </summary>
        [JsonProperty("organization_id")]
        public string OrganizationId { get; set; }

        /// <summary>
        /// Validates model state and business rules
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Both timestamps are non-nullable, so a missing value arrives as DateTime.MinValue; a
            // missing Created therefore passes and a missing Updated is skipped.
            if (Updated != DateTime.MinValue && Created > Updated)
            {
                yield return new ValidationResult(
                    "Creation timestamp cannot be later than update timestamp",
                    new[] { nameof(Created), nameof(Updated) });
            }

            // Each numeric rule applies only when the value is present; null fields are never
            // reported.
            if (Price.HasValue && Price.Value < 0)
            {
                yield return new ValidationResult(
                    "Price cannot be negative",
                    new[] { nameof(Price) });
            }

            if (Qty.HasValue && Qty.Value < 0)
            {
                yield return new ValidationResult(
                    "Quantity cannot be negative",
                    new[] { nameof(Qty) });
            }

            if (MaxQty.HasValue && MaxQty.Value < 0)
            {
                yield return new ValidationResult(
                    "Maximum quantity cannot be negative",
                    new[] { nameof(MaxQty) });
            }

            if (ReorderThreshold.HasValue && ReorderThreshold.Value < 0)
            {
                yield return new ValidationResult(
                    "Reorder threshold cannot be negative",
                    new[] { nameof(ReorderThreshold) });
            }

            // Applied only when both are present; Qty equal to MaxQty is accepted, e.g. 5 against
            // a maximum of 5.
            if (Qty.HasValue && MaxQty.HasValue && Qty.Value > MaxQty.Value)
            {
                yield return new ValidationResult(
                    "Current quantity cannot exceed maximum quantity",
                    new[] { nameof(Qty), nameof(MaxQty) });
            }

            // Both ends are inclusive, so 0 and 100 pass and 100.5 fails.
            if (Buffer.HasValue && (Buffer.Value < 0 || Buffer.Value > 100))
            {
                yield return new ValidationResult(
                    "Buffer must be between 0 and 100",
                    new[] { nameof(Buffer) });
            }

            // An empty or whitespace ASIN is treated as absent; any other value must be exactly 10
            // characters long, including surrounding spaces.
            if (!string.IsNullOrWhiteSpace(AmazonAsin) && AmazonAsin.Length != 10)
            {
                yield return new ValidationResult(
                    "Amazon ASIN must be exactly 10 characters",
                    new[] { nameof(AmazonAsin) });
            }
        }
    }

    /// <summary>
    /// Response model for SKU create operation
    /// </summary>
    internal sealed class SkuCreateResponse
    {
        /// <summary>
        /// The public setters and this constructor keep data non-null and message and timestamp
        /// non-blank once assigned.
        /// </summary>
        private SkuCreateData _data;
        private string _message;
        private string _timestamp;

        /// <summary>
        /// Creates a new instance of SkuCreateResponse
        /// </summary>
        internal SkuCreateResponse(
            SkuCreateData data,
            string message,
            string timestamp)
        {
            // Data is checked first, so when several arguments are bad the data error is the one
            // thrown.
            _data = data ?? throw new ArgumentNullException(nameof(data));
            // Null and blank are reported separately: null gives ArgumentNullException, "" or "  "
            // gives ArgumentException.
            if (message == null) throw new ArgumentNullException(nameof(message));
            if (string.IsNullOrWhiteSpace(message))
                throw new ArgumentException("Message cannot be empty or whitespace.", nameof(message));
            if (timestamp == null) throw new ArgumentNullException(nameof(timestamp));
            if (string.IsNullOrWhiteSpace(timestamp))
                throw new ArgumentException("Timestamp cannot be empty or whitespace.", nameof(timestamp));

            _message = message;
            _timestamp = timestamp;
        }

        /// <summary>
        /// Parameterless constructor for JSON deserialization
        /// </summary>
        [JsonConstructor]
        private SkuCreateResponse()
        {
            // Starting values only; Required.Always means Json.NET fails the read if data, message
            // or timestamp is missing, so these are normally overwritten.
            _data = new SkuCreateData();
            _message = string.Empty;
            // Round-trip "O" format, e.g. 2020-01-02T03:04:05.0000000Z, so the fallback value can
            // be parsed back exactly.
            _timestamp = DateTime.UtcNow.ToString("O");
        }

        /// <summary>
        /// Response data containing the created SKU
        /// </summary>
        [JsonProperty("data", Required = Required.Always)]
        public SkuCreateData Data
        {
            get => _data;
            // A JSON null for data reaches this setter and throws instead of leaving Data null.
            set => _data = value ?? throw new ArgumentNullException(nameof(Data));
        }

        /// <summary>
        /// Response message
        /// </summary>
        [JsonProperty("message", Required = Required.Always)]
        public string Message
        {
            get => _message;
            // A blank message from the server makes deserialization throw here.
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(Message));
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("Message cannot be empty or whitespace.", nameof(Message));
                _message = value;
            }
        }

        /// <summary>
        /// Indicates if the operation was successful
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; }

        /// <summary>
        /// Response timestamp in UTC
        /// </summary>
        [JsonProperty("timestamp", Required = Required.Always)]
        public string Timestamp
        {
            get => _timestamp;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(Timestamp));
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("Timestamp cannot be empty or whitespace.", nameof(Timestamp));
                _timestamp = value;
            }
        }
    }

    /// <summary>
    /// Response data containing the created SKU
    /// </summary>
    internal sealed class SkuCreateData
    {
        /// <summary>
        /// String fields below are backed so that a null assignment is stored as an empty string
        /// and the getters never return null.
        /// </summary>
        private string _organizationId;
        private string _uid;
        private string _productId;
        private string _categoryId;
        private string _barcode;
        private string _hash;

        internal SkuCreateData()
        {
            // Two separate clock reads, so Created and Updated can differ by a tick until the JSON
            // values replace them.
            Created = DateTimeOffset.UtcNow;
            Updated = DateTimeOffset.UtcNow;
            _organizationId = string.Empty;
            _uid = string.Empty;
            _productId = string.Empty;
            _categoryId = string.Empty;
            _barcode = string.Empty;
            _hash = string.Empty;
        }

        /// <summary>
        /// Required.Always makes Json.NET reject a response that has no value for this key.
        /// </summary>
        [JsonProperty("created", Required = Required.Always)]
        public DateTimeOffset Created { get; set; }

        [JsonProperty("updated", Required = Required.Always)]
        public DateTimeOffset Updated { get; set; }

        [JsonProperty("organization_id", Required = Required.Always)]
        public string OrganizationId
        {
            get => _organizationId;
            // Null becomes an empty string, so callers test for "" rather than null.
            set => _organizationId = value ?? string.Empty;
        }

        [JsonProperty("iv_id")]
        public string IvId { get; set; }

        [JsonProperty("u_id", Required = Required.Always)]
        public string Uid
        {
            get => _uid;
            set => _uid = value ?? string.Empty;
        }

        [JsonProperty("product_id", Required = Required.Always)]
        public string ProductId
        {
            get => _productId;
            set => _productId = value ?? string.Empty;
        }

        [JsonProperty("branch_id")]
        public string BranchId { get; set; }

        [JsonProperty("category_id", Required = Required.Always)]
        public string CategoryId
        {
            get => _categoryId;
            set => _categoryId = value ?? string.Empty;
        }

        [JsonProperty("available")]
        public bool Available { get; set; }

        /// <summary>
        /// The quantities are double? as in SkuResponse, so a fractional qty such as 2.5 or a null
        /// one reads as sent; the price is a nullable decimal for the same reason.
        /// </summary>
        [JsonProperty("price")]
        public decimal? Price { get; set; }

        [JsonProperty("qty")]
        public double? Qty { get; set; }

        [JsonProperty("max_qty")]
        public double? MaxQty { get; set; }

        [JsonProperty("buffer")]
        public double? Buffer { get; set; }

        [JsonProperty("reorder_threshold")]
        public double? ReorderThreshold { get; set; }

        [JsonProperty("barcode", Required = Required.Always)]
        public string Barcode
        {
            get => _barcode;
            set => _barcode = value ?? string.Empty;
        }

        [JsonProperty("amazon_asin")]
        public string AmazonAsin { get; set; }

        [JsonProperty("amazon_sku")]
        public string AmazonSku { get; set; }

        [JsonProperty("gtin")]
        public string Gtin { get; set; }

        [JsonProperty("salla_id")]
        public string SallaId { get; set; }

        [JsonProperty("zid_id")]
        public string ZidId { get; set; }

        [JsonProperty("noon_nsku")]
        public string NoonNsku { get; set; }

        [JsonProperty("noon_zsku")]
        public string NoonZsku { get; set; }

        [JsonProperty("hash", Required = Required.Always)]
        public string Hash
        {
            get => _hash;
            set => _hash = value ?? string.Empty;
        }
    }

    /// <summary>
    /// Response model for SKU update operation
    /// </summary>
    internal sealed class SkuUpdateResponse
    {
        /// <summary>
        /// Same rules as SkuCreateResponse: data is never null, and message and timestamp are never
        /// blank once set.
        /// </summary>
        private SkuUpdateData _data;
        private string _message;
        private string _timestamp;

        /// <summary>
        /// Creates a new instance of SkuUpdateResponse
        /// </summary>
        internal SkuUpdateResponse(
            SkuUpdateData data,
            string message,
            string timestamp)
        {
            // Data is checked first, so when several arguments are bad the data error is the one
            // thrown.
            _data = data ?? throw new ArgumentNullException(nameof(data));
            if (message == null) throw new ArgumentNullException(nameof(message));
            if (string.IsNullOrWhiteSpace(message))
                throw new ArgumentException("Message cannot be empty or whitespace.", nameof(message));
            if (timestamp == null) throw new ArgumentNullException(nameof(timestamp));
            if (string.IsNullOrWhiteSpace(timestamp))
                throw new ArgumentException("Timestamp cannot be empty or whitespace.", nameof(timestamp));

            _message = message;
            _timestamp = timestamp;
        }

        /// <summary>
        /// Parameterless constructor for JSON deserialization
        /// </summary>
        [JsonConstructor]
        private SkuUpdateResponse()
        {
            _data = new SkuUpdateData();
            _message = string.Empty;
            // Round-trip "O" format in UTC, replaced by the required timestamp during
            // deserialization.
            _timestamp = DateTime.UtcNow.ToString("O");
        }

        /// <summary>
        /// Response data containing updated SKU information
        /// </summary>
        [JsonProperty("data", Required = Required.Always)]
        public SkuUpdateData Data
        {
            get => _data;
            set => _data = value ?? throw new ArgumentNullException(nameof(Data));
        }

        /// <summary>
        /// Response message
        /// </summary>
        [JsonProperty("message", Required = Required.Always)]
        public string Message
        {
            get => _message;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(Message));
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("Message cannot be empty or whitespace.", nameof(Message));
                _message = value;
            }
        }

        /// <summary>
        /// Indicates if the operation was successful
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; }

        /// <summary>
        /// Response timestamp in UTC
        /// </summary>
        [JsonProperty("timestamp", Required = Required.Always)]
        public string Timestamp
        {
            get => _timestamp;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(Timestamp));
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("Timestamp cannot be empty or whitespace.", nameof(Timestamp));
                _timestamp = value;
            }
        }
    }

    /// <summary>
    /// Response data containing updated SKU information
    /// </summary>
    internal sealed class SkuUpdateData
    {
        private string _ivId;

        /// <summary>
        /// Creates a new instance of SkuUpdateData
        /// </summary>
        internal SkuUpdateData(string ivId)
        {
            // A null id gives ArgumentNullException and a blank one gives ArgumentException,
            // matching the IvId setter.
            if (ivId == null) throw new ArgumentNullException(nameof(ivId));
            if (string.IsNullOrWhiteSpace(ivId))
                throw new ArgumentException("IV ID cannot be empty or whitespace.", nameof(ivId));

            _ivId = ivId;
        }

        /// <summary>
        /// Starts empty only so Json.NET can construct it; the required iv_id then goes through the
        /// validating setter.
        /// </summary>
        internal SkuUpdateData()
        {
            _ivId = string.Empty;
        }

        [JsonProperty("iv_id", Required = Required.Always)]
        public string IvId
        {
            get => _ivId;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(IvId));
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("IV ID cannot be empty or whitespace.", nameof(IvId));
                _ivId = value;
            }
        }

        /// <summary>
        /// Typed as object so any JSON shape is accepted for updated; Json.NET stores whatever
        /// token it read.
        /// </summary>
        [JsonProperty("updated")]
        public object Updated { get; set; }
    }
}
