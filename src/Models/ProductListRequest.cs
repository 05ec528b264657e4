using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Represents a request to retrieve a list of products from Calrezo Product Management API.
    /// Supports pagination and filtering by various criteria such as enabled status, category, and brand.
    /// </summary>
    public sealed class ProductListRequest : IEquatable<ProductListRequest>, IValidatableObject
    {
        /// <summary>
        /// Page number for pagination (1-based). Default value is 1.
        /// </summary>
        [JsonProperty("page")]
        public int Page { get; set; } = 1;
        
        /// <summary>
        /// Maximum number of products to return per page. Default value is 50.
        /// </summary>
        [JsonProperty("limit")]
        public int Limit { get; set; } = 50;
        
        /// <summary>
        /// Filter by product enabled status. If null, returns both enabled and disabled products.
        /// </summary>
        [JsonProperty("enabled")]
        public bool? Enabled { get; set; }
        
        /// <summary>
        /// Filter by category ID. Returns products belonging to the specified category.
        /// </summary>
        [JsonProperty("category_id")]
        public string CategoryId { get; set; }

        /// <summary>
        /// Filter by brand ID. Returns products belonging to the specified brand.
        /// </summary>
        [JsonProperty("brand_id")]
        public string BrandId { get; set; }
        
        /// <summary>
        /// Search term to filter products by name or other searchable fields.
        /// </summary>
        [JsonProperty("search")]
        public string Search { get; set; }
        
        /// <summary>
        /// Filter by fast moving products. True for fast moving, false for slow moving, null for all.
        /// </summary>
        [JsonProperty("is_fast_moving")]
        public bool? IsFastMoving { get; set; }
        
        /// <summary>
        /// Filter by refrigerated products. True for refrigerated, false for non-refrigerated, null for all.
        /// </summary>
        [JsonProperty("is_refrigerated")]
        public bool? IsRefrigerated { get; set; }
        
        /// <summary>
        /// Filter by quick commerce availability. True for quick commerce, false for regular, null for all.
        /// </summary>
        [JsonProperty("is_quick_commerce")]
        public bool? IsQuickCommerce { get; set; }

        /// <summary>
        /// Validates the ProductListRequest object properties.
        /// </summary>
        /// <param name="validationContext">The validation context.</param>
        /// <returns>A collection of validation results.</returns>
        public System.Collections.Generic.IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Page is 1-based. Page 0 or a negative value is reported here rather than clamped.
            if (Page < 1)
            {
                yield return new ValidationResult("Page must be 1 or greater", new[] { nameof(Page) });
            }
            
            // Requests cap Limit at 100, while ProductListResponse accepts up to 1000, so a
            // response with a larger limit than any valid request can still validate.
            if (Limit < 1 || Limit > 100)
            {
                yield return new ValidationResult("Limit must be between 1 and 100", new[] { nameof(Limit) });
            }
            
            // The length cap applies only to non-blank values; a null or whitespace-only filter is
            // not checked at all.
            if (!string.IsNullOrWhiteSpace(CategoryId) && CategoryId.Length > 50)
            {
                yield return new ValidationResult("Category ID cannot exceed 50 characters", new[] { nameof(CategoryId) });
            }
            
            if (!string.IsNullOrWhiteSpace(BrandId) && BrandId.Length > 50)
            {
                yield return new ValidationResult("Brand ID cannot exceed 50 characters", new[] { nameof(BrandId) });
            }
            
            if (!string.IsNullOrWhiteSpace(Search) && Search.Length > 100)
            {
                yield return new ValidationResult("Search term cannot exceed 100 characters", new[] { nameof(Search) });
            }
        }
        
        /// <summary>
        /// Determines whether the specified ProductListRequest is equal to the current instance.
        /// </summary>
        /// <param name="other">The ProductListRequest to compare with the current instance.</param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        public bool Equals(ProductListRequest other)
        {
            if (other is null)
                return false;
            
            // String filters use ordinal, case-sensitive equality, so "Abc" and "abc" count as
            // different requests. Null and empty strings also differ.
            return this.Page == other.Page &&
                   this.Limit == other.Limit &&
                   this.Enabled == other.Enabled &&
                   this.CategoryId == other.CategoryId &&
                   this.BrandId == other.BrandId &&
                   this.Search == other.Search &&
                   this.IsFastMoving == other.IsFastMoving &&
                   this.IsRefrigerated == other.IsRefrigerated &&
                   this.IsQuickCommerce == other.IsQuickCommerce;
        }
        
        /// <summary>
        /// Determines whether the specified object is equal to the current ProductListRequest.
        /// </summary>
        /// <param name="obj">The object to compare with the current instance.</param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // A null argument or an object of another type turns into null through "as" and falls
            // into the null branch of the typed Equals.
            return Equals(obj as ProductListRequest);
        }
        
        /// <summary>
        /// Serves as the default hash function.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        public override int GetHashCode()
        {
            // Overflow wraps inside unchecked, so the multiply-and-add mix cannot throw on large
            // hash values.
            unchecked
            {
                // The fields mirror Equals one-for-one. Any new filter has to be added to both, or
                // equal requests could hash differently.
                int hash = 17;
                hash = hash * 23 + this.Page.GetHashCode();
                hash = hash * 23 + this.Limit.GetHashCode();
                // A null optional filter contributes 0, so each position still advances the
                // multiplier and field order stays significant.
                hash = hash * 23 + (this.Enabled?.GetHashCode() ?? 0);
                hash = hash * 23 + (this.CategoryId?.GetHashCode() ?? 0);
                hash = hash * 23 + (this.BrandId?.GetHashCode() ?? 0);
                hash = hash * 23 + (this.Search?.GetHashCode() ?? 0);
                hash = hash * 23 + (this.IsFastMoving?.GetHashCode() ?? 0);
                hash = hash * 23 + (this.IsRefrigerated?.GetHashCode() ?? 0);
                hash = hash * 23 + (this.IsQuickCommerce?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }
}
