using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Represents a paginated response containing Calrezo Product information.
    /// Contains an array of ProductResponse data along with pagination information.
    /// </summary>
    public sealed class ProductListResponse : IValidatableObject
    {
        /// <summary>
        /// The list reference is stored as passed, not copied, so later changes to the caller's
        /// list show up in Data and in Count validation.
        /// </summary>
        private List<ProductResponse> _data;

        /// <summary>
        /// Initializes a new instance of the ProductListResponse class.
        /// </summary>
        /// <param name="data">The list of products (required).</param>
        /// <exception cref="ArgumentNullException">Thrown when data is null.</exception>
        public ProductListResponse(List<ProductResponse> data)
        {
            _data = data ?? throw new ArgumentNullException(nameof(data));
        }
        
        /// <summary>
        /// Initializes a new instance of the ProductListResponse class for JSON deserialization.
        /// </summary>
        [JsonConstructor]
        private ProductListResponse() 
        {
            // An empty list here lets Data start non-null. A JSON null for "data" still hits the
            // setter and throws.
            _data = new List<ProductResponse>();
        }

        /// <summary>
        /// Product collection. Each item conforms to the product_response schema.
        /// </summary>
        [JsonProperty("data", Required = Required.Always)]
        public List<ProductResponse> Data 
        { 
            get => _data;
            set => _data = value ?? throw new ArgumentNullException(nameof(Data));
        }

        /// <summary>
        /// Page number for pagination (1-based).
        /// </summary>
        [JsonProperty("page")]
        public int Page { get; set; }

        /// <summary>
        /// Maximum number of products per page (max 1000).
        /// </summary>
        [JsonProperty("limit")]
        public int Limit { get; set; }

        /// <summary>
        /// Actual count of products returned in this page.
        /// </summary>
        [JsonProperty("count")]
        public int Count { get; set; }

        /// <summary>
        /// Total count of products matching the filter criteria.
        /// </summary>
        [JsonProperty("total_count")]
        public int TotalCount { get; set; }

        /// <summary>
        /// Whether more pages are available.
        /// </summary>
        [JsonProperty("has_next")]
        public bool HasNext { get; set; }

        /// <summary>
        /// Metadata object (key-value pairs allowed).
        /// </summary>
        [JsonProperty("meta")]
        public Dictionary<string, object> Meta { get; set; }

        /// <summary>
        /// Validates the ProductListResponse object properties.
        /// </summary>
        /// <param name="validationContext">The validation context.</param>
        /// <returns>A collection of validation results.</returns>
        public System.Collections.Generic.IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (Page < 1)
            {
                yield return new ValidationResult("Page must be 1 or greater", new[] { nameof(Page) });
            }
            
            if (Limit < 1 || Limit > 1000)
            {
                yield return new ValidationResult("Limit must be between 1 and 1000", new[] { nameof(Limit) });
            }
            
            // Count must equal the number of items actually present, so a Count filled in by hand
            // that drifts from Data is reported.
            if (Data != null && Count != Data.Count)
            {
                yield return new ValidationResult($"Count ({Count}) does not match actual data count ({Data.Count})", 
                    new[] { nameof(Count), nameof(Data) });
            }
            
            // When Limit is out of range, this check can add a second error for the same response
            // alongside the Limit error.
            if (Count > Limit)
            {
                yield return new ValidationResult($"Count ({Count}) cannot exceed limit ({Limit})", 
                    new[] { nameof(Count), nameof(Limit) });
            }
            
            if (TotalCount < 0)
            {
                yield return new ValidationResult("TotalCount cannot be negative", new[] { nameof(TotalCount) });
            }
            
            // HasNext is true while earlier pages plus this one cover fewer items than the total.
            // Page 2, limit 50, total 120 gives 100 < 120, so true; with total 100 it is false.
            var expectedHasNext = (Page * Limit) < TotalCount;
            if (HasNext != expectedHasNext)
            {
                yield return new ValidationResult($"HasNext value ({HasNext}) is inconsistent with pagination data (should be {expectedHasNext})", 
                    new[] { nameof(HasNext) });
            }
            
            if (Data != null)
            {
                for (int i = 0; i < Data.Count; i++)
                {
                    // Null items can only arrive through JSON or by mutating the list; each one
                    // gets its own indexed member name.
                    if (Data[i] == null)
                    {
                        yield return new ValidationResult($"Data[{i}] cannot be null", 
                            new[] { $"{nameof(Data)}[{i}]" });
                    }
                }
            }
        }
        
        /// <summary>
        /// Creates a new ProductListResponse with validated data.
        /// </summary>
        /// <param name="data">The product data.</param>
        /// <param name="page">The current page.</param>
        /// <param name="limit">The page limit.</param>
        /// <param name="totalCount">The total count of matching products.</param>
        /// <returns>A validated ProductListResponse instance.</returns>
        /// <exception cref="ArgumentException">Thrown when validation fails.</exception>
        public static ProductListResponse Create(
            List<ProductResponse> data,
            int page,
            int limit,
            int totalCount)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            if (page < 1)
                throw new ArgumentException("Page must be 1 or greater", nameof(page));
            if (limit < 1 || limit > 1000)
                throw new ArgumentException("Limit must be between 1 and 1000", nameof(limit));
            if (totalCount < 0)
                throw new ArgumentException("TotalCount cannot be negative", nameof(totalCount));
                
            // Count and HasNext are derived here rather than taken as arguments, so a created
            // response always passes the Count and HasNext checks in Validate.
            return new ProductListResponse(data)
            {
                Page = page,
                Limit = limit,
                Count = data.Count,
                TotalCount = totalCount,
                HasNext = (page * limit) < totalCount,
                Meta = new Dictionary<string, object>
                {
                    ["timestamp"] = DateTime.UtcNow.ToString("O"),
                    ["total_pages"] = (int)Math.Ceiling((double)totalCount / limit)
                }
            };
        }
    }
}
