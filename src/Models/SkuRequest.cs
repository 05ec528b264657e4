using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Represents a request to retrieve a specific SKU from Calrezo Product Management API.
    /// Requires the branch ID, SKU ID and product ID to identify the specific SKU in a branch.
    /// </summary>
    public sealed class SkuRequest : IValidatableObject
    {
        /// <summary>
        /// All three identifiers go through trimming setters, so stored values never carry leading
        /// or trailing whitespace.
        /// </summary>
        private string _branchIvId;
        private string _ivId;
        private string _productIvId;
        
        /// <summary>
        /// Initializes a new instance of the SkuRequest class.
        /// </summary>
        /// <param name="branchIvId">The branch ID where the SKU is located.</param>
        /// <param name="ivId">The SKU ID to retrieve.</param>
        /// <param name="productIvId">The product ID this SKU belongs to.</param>
        /// <exception cref="ArgumentNullException">Thrown when any required parameter is null.</exception>
        /// <exception cref="ArgumentException">Thrown when any parameter is empty or whitespace.</exception>
        public SkuRequest(string branchIvId, string ivId, string productIvId)
        {
            // Null is rejected before the whitespace check so callers get ArgumentNullException
            // for null and ArgumentException only for empty or blank values.
            if (branchIvId == null)
                throw new ArgumentNullException(nameof(branchIvId));
            if (string.IsNullOrWhiteSpace(branchIvId))
                throw new ArgumentException("Branch IV ID cannot be empty or whitespace.", nameof(branchIvId));
            if (ivId == null)
                throw new ArgumentNullException(nameof(ivId));
            if (string.IsNullOrWhiteSpace(ivId))
                throw new ArgumentException("SKU IV ID cannot be empty or whitespace.", nameof(ivId));
            if (productIvId == null)
                throw new ArgumentNullException(nameof(productIvId));
            if (string.IsNullOrWhiteSpace(productIvId))
                throw new ArgumentException("Product IV ID cannot be empty or whitespace.", nameof(productIvId));
                
            // Values are trimmed after the checks, so " B1 " is stored as "B1". A value that is
            // all whitespace never gets this far.
            _branchIvId = branchIvId.Trim();
            _ivId = ivId.Trim();
            _productIvId = productIvId.Trim();
        }
        
        /// <summary>
        /// Initializes a new instance of the SkuRequest class for JSON deserialization.
        /// </summary>
        [JsonConstructor]
        public SkuRequest() 
        {
            // The empty defaults skip the setters. Because this constructor is public, a caller
            // who uses it and assigns nothing gets an object that fails all three required-field
            // checks in Validate.
            _branchIvId = string.Empty;
            _ivId = string.Empty;
            _productIvId = string.Empty;
        }

        /// <summary>
        /// Internal Vendor ID for the branch.
        /// </summary>
        [JsonProperty("branch_iv_id", Required = Required.Always)]
        [Required(ErrorMessage = "Branch IV ID is required")]
        public string BranchIvId 
        { 
            get => _branchIvId;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(BranchIvId));
                if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException("Branch IV ID cannot be empty or whitespace.", nameof(BranchIvId));
                // Trimming in the setter matches the constructor, so deserialized and constructed
                // requests store identifiers the same way.
                _branchIvId = value.Trim();
            }
        }
        
        /// <summary>
        /// Internal Vendor ID for the SKU.
        /// </summary>
        [JsonProperty("iv_id", Required = Required.Always)]
        [Required(ErrorMessage = "SKU IV ID is required")]
        public string IvId 
        { 
            get => _ivId;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(IvId));
                if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException("SKU IV ID cannot be empty or whitespace.", nameof(IvId));
                _ivId = value.Trim();
            }
        }
        
        /// <summary>
        /// Internal Vendor ID for the product this SKU belongs to.
        /// </summary>
        [JsonProperty("product_iv_id", Required = Required.Always)]
        [Required(ErrorMessage = "Product IV ID is required")]
        public string ProductIvId 
        { 
            get => _productIvId;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(ProductIvId));
                if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException("Product IV ID cannot be empty or whitespace.", nameof(ProductIvId));
                _productIvId = value.Trim();
            }
        }
        
        /// <summary>
        /// Category identifier.
        /// </summary>
        [JsonProperty("category_id")]
        public string CategoryId { get; set; }
        
        /// <summary>
        /// Barcode (Ean13 preferred).
        /// </summary>
        [JsonProperty("barcode")]
        public string Barcode { get; set; }

        /// <summary>
        /// GTIN (Ean8, Upc12, Ean13, Ean14).
        /// </summary>
        [JsonProperty("gtin")]
        public string Gtin { get; set; }

        /// <summary>
        /// Price of the SKU.
        /// </summary>
        [JsonProperty("price")]
        public double? Price { get; set; }

        /// <summary>
        /// Current quantity available.
        /// </summary>
        [JsonProperty("qty")]
        public double? Qty { get; set; }

        /// <summary>
        /// Maximum quantity limit.
        /// </summary>
        [JsonProperty("max_qty")]
        public double? MaxQty { get; set; }

        /// <summary>
        /// Buffer value.
        /// </summary>
        [JsonProperty("buffer")]
        public double? Buffer { get; set; }

        /// <summary>
        /// Reorder threshold value.
        /// </summary>
        [JsonProperty("reorder_threshold")]
        public double? ReorderThreshold { get; set; }

        /// <summary>
        /// Whether the SKU is available.
        /// </summary>
        [JsonProperty("available")]
        public bool? Available { get; set; }
        
        /// <summary>
        /// Amazon SKU identifier.
        /// </summary>
        [JsonProperty("amazon_sku")]
        public string AmazonSku { get; set; }

        /// <summary>
        /// Amazon ASIN field (Asin type, exactly 10 chars).
        /// </summary>
        [JsonProperty("amazon_asin")]
        public string AmazonAsin { get; set; }

        /// <summary>
        /// Noon NSKU field.
        /// </summary>
        [JsonProperty("noon_nsku")]
        public string NoonNsku { get; set; }

        /// <summary>
        /// Noon ZSKU identifier.
        /// </summary>
        [JsonProperty("noon_zsku")]
        public string NoonZsku { get; set; }
        
        /// <summary>
        /// Salla platform identifier.
        /// </summary>
        [JsonProperty("salla_id")]
        public string SallaId { get; set; }
        
        /// <summary>
        /// Zid platform identifier.
        /// </summary>
        [JsonProperty("zid_id")]
        public string ZidId { get; set; }
        
        /// <summary>
        /// Unique identifier.
        /// </summary>
        [JsonProperty("u_id")]
        public string UId { get; set; }
        
        /// <summary>
        /// Validates the SkuRequest object properties.
        /// </summary>
        /// <param name="validationContext">The validation context.</param>
        /// <returns>A collection of validation results.</returns>
        public System.Collections.Generic.IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // These checks catch only the empty defaults from the parameterless constructor, since
            // the setters and the other constructor refuse blank values.
            if (string.IsNullOrWhiteSpace(BranchIvId))
            {
                yield return new ValidationResult("Branch IV ID is required", new[] { nameof(BranchIvId) });
            }
            
            if (string.IsNullOrWhiteSpace(IvId))
            {
                yield return new ValidationResult("SKU IV ID is required", new[] { nameof(IvId) });
            }
            
            if (string.IsNullOrWhiteSpace(ProductIvId))
            {
                yield return new ValidationResult("Product IV ID is required", new[] { nameof(ProductIvId) });
            }
            
            // Validate numeric values are non-negative where applicable
            if (Price.HasValue && Price.Value < 0)
            {
                yield return new ValidationResult("Price cannot be negative", new[] { nameof(Price) });
            }
            
            if (Qty.HasValue && Qty.Value < 0)
            {
                yield return new ValidationResult("Quantity cannot be negative", new[] { nameof(Qty) });
            }
            
            if (MaxQty.HasValue && MaxQty.Value < 0)
            {
                yield return new ValidationResult("Maximum quantity cannot be negative", new[] { nameof(MaxQty) });
            }
            
            if (ReorderThreshold.HasValue && ReorderThreshold.Value < 0)
            {
                yield return new ValidationResult("Reorder threshold cannot be negative", new[] { nameof(ReorderThreshold) });
            }
            
            // The comparison runs only when both values are present, so a quantity with no maximum
            // is never limited.
            if (Qty.HasValue && MaxQty.HasValue && Qty.Value > MaxQty.Value)
            {
                yield return new ValidationResult("Current quantity cannot exceed maximum quantity", 
                    new[] { nameof(Qty), nameof(MaxQty) });
            }
            
            // Reorder threshold equal to the maximum quantity is allowed; only a strictly larger
            // threshold is reported.
            if (ReorderThreshold.HasValue && MaxQty.HasValue && ReorderThreshold.Value > MaxQty.Value)
            {
                yield return new ValidationResult("Reorder threshold cannot exceed maximum quantity", 
                    new[] { nameof(ReorderThreshold), nameof(MaxQty) });
            }
            
            // Validate Buffer range (0-100)
            if (Buffer.HasValue && (Buffer.Value < 0 || Buffer.Value > 100))
            {
                yield return new ValidationResult("Buffer must be between 0 and 100", new[] { nameof(Buffer) });
            }
            
            // Validate barcode format if provided
            if (!string.IsNullOrWhiteSpace(Barcode) && Barcode.Length != 8 && Barcode.Length != 12 && Barcode.Length != 13 && Barcode.Length != 14)
            {
                yield return new ValidationResult("Barcode must be 8, 12, 13, or 14 digits for valid EAN/UPC formats", new[] { nameof(Barcode) });
            }
            
            // Validate GTIN format if provided
            if (!string.IsNullOrWhiteSpace(Gtin) && Gtin.Length != 8 && Gtin.Length != 12 && Gtin.Length != 13 && Gtin.Length != 14)
            {
                yield return new ValidationResult("GTIN must be 8, 12, 13, or 14 digits", new[] { nameof(Gtin) });
            }
            
            // Validate Amazon ASIN format if provided
            if (!string.IsNullOrWhiteSpace(AmazonAsin) && AmazonAsin.Length != 10)
            {
                yield return new ValidationResult("Amazon ASIN must be exactly 10 characters", new[] { nameof(AmazonAsin) });
            }
        }
        
        /// <summary>
        /// Creates a new SkuRequest with validated input.
        /// </summary>
        /// <param name="branchIvId">The branch ID.</param>
        /// <param name="ivId">The SKU ID.</param>
        /// <param name="productIvId">The product ID.</param>
        /// <returns>A validated SkuRequest instance.</returns>
        /// <exception cref="ValidationException">Thrown when validation fails.</exception>
        public static SkuRequest CreateValidated(string branchIvId, string ivId, string productIvId)
        {
            // The constructor throws on missing identifiers before any validation runs, so those
            // errors surface as argument exceptions, not ValidationException.
            var request = new SkuRequest(branchIvId, ivId, productIvId);
            var validationResults = new System.Collections.Generic.List<ValidationResult>();
            var validationContext = new ValidationContext(request);
            
            // Passing true checks all property attributes, and because no attribute fails, this
            // call also runs the class's own Validate method.
            if (!Validator.TryValidateObject(request, validationContext, validationResults, true))
            {
                // All messages are joined into a single exception, so the caller sees every
                // failure at once rather than only the first.
                var errorMessages = string.Join("; ", validationResults.Select(r => r.ErrorMessage));
                throw new ValidationException($"SKU request validation failed: {errorMessages}");
            }
            return request;
        }
    }
}
