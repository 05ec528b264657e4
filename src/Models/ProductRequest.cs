using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Request model for product operations (create/update)
    /// </summary>
    public sealed class ProductRequest : IValidatableObject
    {
        /// <summary>
        /// The ID is trimmed and non-blank once set through the constructor or the setter.
        /// </summary>
        private string _ivId;

        /// <summary>
        /// The constructor trims ivId as the setter does, so " A1 " is stored as "A1".
        /// </summary>
        public ProductRequest(string ivId)
        {
            if (ivId == null)
                throw new ArgumentNullException(nameof(ivId));
            if (string.IsNullOrWhiteSpace(ivId))
                throw new ArgumentException("Internal Vendor ID cannot be empty or whitespace.", nameof(ivId));
            _ivId = ivId.Trim();
        }

        /// <summary>
        /// Public and leaves IvId empty; Validate reports this, and JSON must supply "iv_id" under
        /// Required.Always.
        /// </summary>
        [JsonConstructor]
        public ProductRequest()
        {
            _ivId = string.Empty;
        }

        /// <summary>
        /// Unique identifier assigned by the vendor to the product
        /// </summary>
        [JsonProperty("iv_id", Required = Required.Always)]
        [Required(ErrorMessage = "Internal Vendor ID is required")]
        [MaxLength(100, ErrorMessage = "Internal Vendor ID cannot exceed 100 characters")]
        public string IvId
        {
            // The MaxLength(100) attribute checks the trimmed value.
            get => _ivId;
            set 
            { 
                if (value == null)
                    throw new ArgumentNullException(nameof(IvId));
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("Internal Vendor ID cannot be empty or whitespace.", nameof(IvId));
                // Trimming happens after the blank check, so "  x  " is stored as "x".
                _ivId = value.Trim(); 
            }
        }

        /// <summary>
        /// Product name in English
        /// </summary>
        [JsonProperty("name_en")]
        [MaxLength(500, ErrorMessage = "English name cannot exceed 500 characters")]
        public string NameEn { get; set; }

        /// <summary>
        /// Product name in Arabic
        /// </summary>
        [JsonProperty("name_ar")]
        [MaxLength(500, ErrorMessage = "Arabic name cannot exceed 500 characters")]
        public string NameAr { get; set; }

        /// <summary>
        /// Product description in English
        /// </summary>
        [JsonProperty("desc_en")]
        [MaxLength(2000, ErrorMessage = "English description cannot exceed 2000 characters")]
        public string DescEn { get; set; }

        /// <summary>
        /// Product description in Arabic
        /// </summary>
        [JsonProperty("desc_ar")]
        [MaxLength(2000, ErrorMessage = "Arabic description cannot exceed 2000 characters")]
        public string DescAr { get; set; }

        /// <summary>
        /// Brand identifier
        /// </summary>
        [JsonProperty("brand_id")]
        [MaxLength(50, ErrorMessage = "Brand ID cannot exceed 50 characters")]
        public string BrandId { get; set; }

        /// <summary>
        /// Category identifier
        /// </summary>
        [JsonProperty("category_id")]
        [MaxLength(50, ErrorMessage = "Category ID cannot exceed 50 characters")]
        public string CategoryId { get; set; }

        /// <summary>
        /// Product barcode (EAN/UPC/ISBN)
        /// </summary>
        [JsonProperty("barcode")]
        public string Barcode { get; set; }

        /// <summary>
        /// Global Trade Item Number
        /// </summary>
        [JsonProperty("gtin")]
        public string Gtin { get; set; }

        /// <summary>
        /// Amazon Standard Identification Number
        /// </summary>
        [JsonProperty("asin")]
        public string Asin { get; set; }

        /// <summary>
        /// Average price before VAT
        /// </summary>
        [JsonProperty("average_price")]
        [Range(0.01, double.MaxValue, ErrorMessage = "Average price must be greater than 0")]
        public double? AveragePrice { get; set; }

        /// <summary>
        /// Average price after VAT
        /// </summary>
        [JsonProperty("average_price_after_vat")]
        [Range(0.01, double.MaxValue, ErrorMessage = "Average price after VAT must be greater than 0")]
        public double? AveragePriceAfterVat { get; set; }

        /// <summary>
        /// VAT percentage value
        /// </summary>
        [JsonProperty("vat_value")]
        [Range(0, 100, ErrorMessage = "VAT value must be between 0 and 100")]
        public double? VatValue { get; set; }

        /// <summary>
        /// Whether the product is enabled/active
        /// </summary>
        [JsonProperty("is_enabled")]
        public bool? IsEnabled { get; set; }

        /// <summary>
        /// Prescription-Only Medicine flag
        /// </summary>
        [JsonProperty("is_pom")]
        public bool? IsPom { get; set; }

        /// <summary>
        /// Requires cold-chain storage
        /// </summary>
        [JsonProperty("is_refrigerated")]
        public bool? IsRefrigerated { get; set; }

        /// <summary>
        /// Requires special shipping handling
        /// </summary>
        [JsonProperty("is_breakable")]
        public bool? IsBreakable { get; set; }

        /// <summary>
        /// Not sold online (illegal)
        /// </summary>
        [JsonProperty("is_restricted")]
        public bool? IsRestricted { get; set; }

        /// <summary>
        /// High-demand item for stock monitoring
        /// </summary>
        [JsonProperty("is_fast_moving")]
        public bool? IsFastMoving { get; set; }

        /// <summary>
        /// Available for same day delivery
        /// </summary>
        [JsonProperty("is_quick_commerce")]
        public bool? IsQuickCommerce { get; set; }

        /// <summary>
        /// Item can be shipped
        /// </summary>
        [JsonProperty("is_shippable")]
        public bool? IsShippable { get; set; }

        /// <summary>
        /// Product available on Wasfaty
        /// </summary>
        [JsonProperty("is_wasfaty")]
        public bool? IsWasfaty { get; set; }

        /// <summary>
        /// Main product image URL
        /// </summary>
        [JsonProperty("hero_image_url")]
        public string HeroImageUrl { get; set; }

        /// <summary>
        /// Additional product image URLs
        /// </summary>
        [JsonProperty("secondary_images_urls")]
        public List<string> SecondaryImagesUrls { get; set; }

        /// <summary>
        /// Related product SKUs
        /// </summary>
        [JsonProperty("related_skus")]
        public List<string> RelatedSkus { get; set; }

        /// <summary>
        /// Generic medicines array
        /// </summary>
        [JsonProperty("generics")]
        public List<string> Generics { get; set; }

        /// <summary>
        /// Generic medicine name
        /// </summary>
        [JsonProperty("generic")]
        [MaxLength(200, ErrorMessage = "Generic name cannot exceed 200 characters")]
        public string Generic { get; set; }

        /// <summary>
        /// SFDA regulatory code
        /// </summary>
        [JsonProperty("sfda_code")]
        [MaxLength(50, ErrorMessage = "SFDA code cannot exceed 50 characters")]
        public string SfdaCode { get; set; }

        /// <summary>
        /// Health identifier code
        /// </summary>
        [JsonProperty("hsa_code")]
        [MaxLength(20, ErrorMessage = "HSA code cannot exceed 20 characters")]
        public string HsaCode { get; set; }

        /// <summary>
        /// Pharmacy's internal code
        /// </summary>
        [JsonProperty("nsku")]
        [MaxLength(50, ErrorMessage = "NSKU cannot exceed 50 characters")]
        public string Nsku { get; set; }

        /// <summary>
        /// Overstock threshold percentage
        /// </summary>
        [JsonProperty("buffer")]
        [Range(0, 100, ErrorMessage = "Buffer must be between 0 and 100")]
        public double? Buffer { get; set; }

        /// <summary>
        /// SEO priority ranking
        /// </summary>
        [JsonProperty("sitemap_priority")]
        [Range(0, 1, ErrorMessage = "Sitemap priority must be between 0 and 1")]
        public double? SitemapPriority { get; set; }

        /// <summary>
        /// Runs alongside the attribute checks (Range, MaxLength) and reports every failing rule.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // IV ID validation
            if (string.IsNullOrWhiteSpace(IvId))
            {
                // Catches an IvId left empty by the parameterless constructor, since the setter
                // alone cannot stop that.
                yield return new ValidationResult(
                    "Internal Vendor ID is required and cannot be empty",
                    new[] { nameof(IvId) }
                );
            }

            // At least one name must be provided
            if (string.IsNullOrWhiteSpace(NameEn) && string.IsNullOrWhiteSpace(NameAr))
            {
                // Either language is enough; both may be given.
                yield return new ValidationResult(
                    "At least one product name (English or Arabic) must be provided",
                    new[] { nameof(NameEn), nameof(NameAr) }
                );
            }

            // Price validation - VAT price should match the average price plus VAT
            if (AveragePrice.HasValue && AveragePriceAfterVat.HasValue)
            {
                // The VAT consistency check is skipped when any of the three values is missing.
                if (VatValue.HasValue)
                {
                    // Example: 100 at 15% VAT gives 100 * 1.15 = 115; 115.01 passes, while 115.02
                    // differs by more than 0.01 and fails.
                    var calculatedVatPrice = AveragePrice.Value * (1 + VatValue.Value / 100);
                    // The fixed 0.01 tolerance is absolute, not relative, and also absorbs
                    // floating-point rounding.
                    if (Math.Abs(calculatedVatPrice - AveragePriceAfterVat.Value) > 0.01)
                    {
                        yield return new ValidationResult(
                            "Price after VAT doesn't match the calculated value based on average price and VAT percentage",
                            new[] { nameof(AveragePrice), nameof(AveragePriceAfterVat), nameof(VatValue) }
                        );
                    }
                }
            }

            // Barcode format validation
            if (!string.IsNullOrWhiteSpace(Barcode))
            {
                // Basic EAN/UPC length validation
                if (Barcode.Length != 8 && Barcode.Length != 12 && Barcode.Length != 13 && Barcode.Length != 14)
                {
                    // Only the length is checked; letters and check digits are not.
                    yield return new ValidationResult(
                        "Barcode must be 8, 12, 13, or 14 digits for valid EAN/UPC formats",
                        new[] { nameof(Barcode) }
                    );
                }
            }

            // GTIN format validation
            if (!string.IsNullOrWhiteSpace(Gtin))
            {
                // GTIN can be 8, 12, 13, or 14 digits
                if (Gtin.Length != 8 && Gtin.Length != 12 && Gtin.Length != 13 && Gtin.Length != 14)
                {
                    // Only the length is checked; letters and check digits are not.
                    yield return new ValidationResult(
                        "GTIN must be 8, 12, 13, or 14 digits",
                        new[] { nameof(Gtin) }
                    );
                }
            }

            // URL validation for images
            if (!string.IsNullOrWhiteSpace(HeroImageUrl) && !Uri.IsWellFormedUriString(HeroImageUrl, UriKind.Absolute))
            {
                // Any absolute URI scheme passes IsWellFormedUriString, not only http(s).
                yield return new ValidationResult(
                    "Hero image URL must be a valid absolute URL",
                    new[] { nameof(HeroImageUrl) }
                );
            }

            // Validate secondary image URLs
            if (SecondaryImagesUrls != null)
            {
                // Every bad entry gets its own error, keyed by its index, for example
                // "SecondaryImagesUrls[2]".
                for (int i = 0; i < SecondaryImagesUrls.Count; i++)
                {
                    // A null or empty entry fails this check, so blank items in the list are
                    // reported.
                    if (!Uri.IsWellFormedUriString(SecondaryImagesUrls[i], UriKind.Absolute))
                    {
                        yield return new ValidationResult(
                            $"Secondary image URL at index {i} must be a valid absolute URL",
                            new[] { $"{nameof(SecondaryImagesUrls)}[{i}]" }
                        );
                    }
                }
            }

            // Business logic validation
            if (IsPom == true && IsQuickCommerce == true)
            {
                // Reported as an error even though the message says "typically".
                yield return new ValidationResult(
                    "Prescription-only medicines typically cannot be available for quick commerce",
                    new[] { nameof(IsPom), nameof(IsQuickCommerce) }
                );
            }

            // Related SKUs validation
            if (RelatedSkus?.Count > 0)
            {
                // Duplicates are found by exact, case-sensitive match, so "abc" and "ABC" are not
                // treated as duplicates. Each repeated SKU is listed once.
                var duplicates = RelatedSkus
                    .GroupBy(s => s)
                    .Where(g => g.Count() > 1)
                    .Select(g => g.Key)
                    .ToList();

                // A single result names every duplicated SKU.
                if (duplicates.Any())
                {
                    yield return new ValidationResult(
                        $"Duplicate SKUs found in related products: {string.Join(", ", duplicates)}",
                        new[] { nameof(RelatedSkus) }
                    );
                }
            }
        }
    }
}
