using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using BridaRio.Converters;
using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Represents a product response from the Calrezo product API.
    /// Contains comprehensive product information including names, descriptions, pricing, and metadata.
    /// </summary>
    public sealed class ProductResponse : IValidatableObject
    {
        /// <summary>
        /// Both identifiers are kept in backing fields so the setters can reject null and blank
        /// values; every write path, including JSON, goes through those checks.
        /// </summary>
        private string _id;
        private string _ivId;
        
        /// <summary>
        /// Initializes a new instance of the ProductResponse class.
        /// </summary>
        /// <param name="id">The product ID (required).</param>
        /// <param name="ivId">The internal vendor ID (required).</param>
        /// <exception cref="ArgumentNullException">Thrown when id or ivId is null.</exception>
        /// <exception cref="ArgumentException">Thrown when id or ivId is empty or whitespace.</exception>
        public ProductResponse(string id, string ivId)
        {
            // The null check comes first so a null argument raises ArgumentNullException rather
            // than the ArgumentException from the whitespace test below, which would also match
            // null.
            if (id == null)
                throw new ArgumentNullException(nameof(id));
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentException("Product ID cannot be empty or whitespace.", nameof(id));
            if (ivId == null)
                throw new ArgumentNullException(nameof(ivId));
            if (string.IsNullOrWhiteSpace(ivId))
                throw new ArgumentException("Internal Vendor ID cannot be empty or whitespace.", nameof(ivId));
                
            // Values are stored untrimmed, unlike SkuRequest, so an identifier with surrounding
            // spaces is kept and compared exactly as given.
            _id = id;
            _ivId = ivId;
        }
        
        /// <summary>
        /// Initializes a new instance of the ProductResponse class for JSON deserialization.
        /// </summary>
        [JsonConstructor]
        private ProductResponse() 
        {
            // The empty strings here bypass the property setters, so until the deserializer
            // assigns "id" and "iv_id" the object holds values the public setters would reject.
            _id = string.Empty;
            _ivId = string.Empty;
        }
        
        /// <summary>
        /// Product identifier.
        /// </summary>
        [JsonProperty("id", Required = Required.Always)]
        public string Id 
        { 
            get => _id;
            // A blank "id" in the JSON throws from this setter during deserialization, before
            // Validate is ever reached.
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(Id));
                if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException("Product ID cannot be empty or whitespace.", nameof(Id));
                _id = value;
            }
        }
        
        /// <summary>
        /// Internal Vendor ID provided by the vendor.
        /// </summary>
        [JsonProperty("iv_id", Required = Required.Always)]
        public string IvId 
        { 
            get => _ivId;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(IvId));
                if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException("Internal Vendor ID cannot be empty or whitespace.", nameof(IvId));
                _ivId = value;
            }
        }
        /// <summary>
        /// Product name in English.
        /// </summary>
        [JsonProperty("name_en")]
        public string NameEn { get; set; }
        
        /// <summary>
        /// Product name in Arabic.
        /// </summary>
        [JsonProperty("name_ar")]
        public string NameAr { get; set; }
        
        /// <summary>
        /// Product description in English.
        /// </summary>
        [JsonProperty("desc_en")]
        public string DescEn { get; set; }
        
        /// <summary>
        /// Product description in Arabic.
        /// </summary>
        [JsonProperty("desc_ar")]
        public string DescAr { get; set; }
        
        /// <summary>
        /// Brand identifier.
        /// </summary>
        [JsonProperty("brand_id")]
        public string BrandId { get; set; }
        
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
        /// Amazon ASIN field (Asin type, exactly 10 chars).
        /// </summary>
        [JsonProperty("asin")]
        public string Asin { get; set; }
        
        /// <summary>
        /// Average price before VAT.
        /// </summary>
        [JsonProperty("average_price")]
        public double? AveragePrice { get; set; }
        
        /// <summary>
        /// Average price after VAT.
        /// </summary>
        [JsonProperty("average_price_after_vat")]
        public double? AveragePriceAfterVat { get; set; }
        
        /// <summary>
        /// VAT percentage value.
        /// </summary>
        [JsonProperty("vat_value")]
        public double? VatValue { get; set; }
        
        /// <summary>
        /// Whether the product is enabled.
        /// </summary>
        [JsonProperty("is_enabled")]
        public bool IsEnabled { get; set; }
        
        /// <summary>
        /// Whether this is a prescription-only medicine.
        /// </summary>
        [JsonProperty("is_pom")]
        public bool IsPom { get; set; }
        
        /// <summary>
        /// Whether the product is refrigerated.
        /// </summary>
        [JsonProperty("is_refrigerated")]
        public bool IsRefrigerated { get; set; }
        
        /// <summary>
        /// Whether the product is breakable.
        /// </summary>
        [JsonProperty("is_breakable")]
        public bool IsBreakable { get; set; }
        
        /// <summary>
        /// Whether the product is restricted.
        /// </summary>
        [JsonProperty("is_restricted")]
        public bool IsRestricted { get; set; }
        
        /// <summary>
        /// Whether the product is fast moving.
        /// </summary>
        [JsonProperty("is_fast_moving")]
        public bool IsFastMoving { get; set; }
        
        /// <summary>
        /// Whether the product is available for quick commerce.
        /// </summary>
        [JsonProperty("is_quick_commerce")]
        public bool IsQuickCommerce { get; set; }
        
        /// <summary>
        /// Whether the product is shippable.
        /// </summary>
        [JsonProperty("is_shippable")]
        public bool IsShippable { get; set; }
        
        /// <summary>
        /// Whether the product is available through Wasfaty.
        /// </summary>
        [JsonProperty("is_wasfaty")]
        public bool IsWasfaty { get; set; }
        
        /// <summary>
        /// Primary product image URL.
        /// </summary>
        [JsonProperty("hero_image_url")]
        public string HeroImageUrl { get; set; }
        
        /// <summary>
        /// Primary product image filename.
        /// </summary>
        [JsonProperty("hero_image_file")]
        public string HeroImageFile { get; set; }
        
        /// <summary>
        /// List of secondary product image URLs.
        /// </summary>
        [JsonProperty("secondary_images_urls")]
        public List<string> SecondaryImagesUrls { get; set; }
        
        /// <summary>
        /// List of secondary product image filenames.
        /// </summary>
        [JsonProperty("secondary_images_files")]
        public List<string> SecondaryImagesFiles { get; set; }
        
        /// <summary>
        /// List of related product SKUs.
        /// </summary>
        [JsonProperty("related_skus")]
        public List<string> RelatedSkus { get; set; }
        
        /// <summary>
        /// Generics list (response may emit both generics and generic).
        /// </summary>
        [JsonProperty("generics")]
        public List<string> Generics { get; set; }

        /// <summary>
        /// Singular generic field in product_response contract.
        /// </summary>
        [JsonProperty("generic")]
        public string Generic { get; set; }
        
        /// <summary>
        /// SFDA code.
        /// </summary>
        [JsonProperty("sfda_code")]
        public string SfdaCode { get; set; }
        
        /// <summary>
        /// HSA code.
        /// </summary>
        [JsonProperty("hsa_code")]
        public string HsaCode { get; set; }
        
        /// <summary>
        /// NSKU field (Noon).
        /// </summary>
        [JsonProperty("nsku")]
        public string Nsku { get; set; }

        /// <summary>
        /// Product buffer value.
        /// </summary>
        [JsonProperty("buffer")]
        public double? Buffer { get; set; }

        /// <summary>
        /// Sitemap priority value.
        /// </summary>
        [JsonProperty("sitemap_priority")]
        public double? SitemapPriority { get; set; }

        /// <summary>
        /// Content hash of the product.
        /// </summary>
        [JsonProperty("hash")]
        public string Hash { get; set; }

        /// <summary>
        /// Timestamp when the product was created.
        /// </summary>
        [JsonProperty("created")]
        [JsonConverter(typeof(CalrezoDateTimeConverter))]
        public DateTime Created { get; set; }
        
        /// <summary>
        /// Timestamp when the product was last updated.
        /// </summary>
        [JsonProperty("updated")]
        [JsonConverter(typeof(CalrezoDateTimeConverter))]
        public DateTime Updated { get; set; }

        /// <summary>
        /// Organization identifier.
        /// </summary>
        [JsonProperty("organization_id")]
        public string OrganizationId { get; set; }
        
        /// <summary>
        /// Validates the ProductResponse object properties.
        /// </summary>
        /// <param name="validationContext">The validation context.</param>
        /// <returns>A collection of validation results.</returns>
        public System.Collections.Generic.IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // This check and the IvId one below only fire when the fields still hold the empty
            // strings from the private constructor, because the setters refuse blanks.
            if (string.IsNullOrWhiteSpace(Id))
            {
                yield return new ValidationResult("Product ID is required", new[] { nameof(Id) });
            }
            
            if (string.IsNullOrWhiteSpace(IvId))
            {
                yield return new ValidationResult("Internal Vendor ID is required", new[] { nameof(IvId) });
            }
            
            // Created and Updated are non-nullable, so a missing "created" or "updated" leaves
            // DateTime.MinValue; a missing "updated" is skipped like any absent field.
            if (Updated != DateTime.MinValue && Created > Updated)
            {
                yield return new ValidationResult("Creation timestamp cannot be later than update timestamp", 
                    new[] { nameof(Created), nameof(Updated) });
            }
            
            // Validate VAT calculation
            if (AveragePrice.HasValue && AveragePriceAfterVat.HasValue && VatValue.HasValue)
            {
                // VatValue is a percentage, not a fraction. For example, 100 at 15 gives 100 *
                // 1.15 = 115.
                var expectedPriceAfterVat = AveragePrice.Value * (1 + VatValue.Value / 100.0);
                // The 0.01 tolerance absorbs rounding to whole cents and floating-point error;
                // 115.004 passes against 115, while 115.02 fails.
                if (Math.Abs(expectedPriceAfterVat - AveragePriceAfterVat.Value) > 0.01)
                {
                    yield return new ValidationResult("Price after VAT doesn't match the calculated value", 
                        new[] { nameof(AveragePrice), nameof(AveragePriceAfterVat), nameof(VatValue) });
                }
            }
            
            // Validate image collections consistency
            if (SecondaryImagesUrls != null && SecondaryImagesFiles != null)
            {
                // URLs and filenames are treated as parallel lists, so they must line up by index.
                // The check is skipped when either list is null.
                if (SecondaryImagesUrls.Count != SecondaryImagesFiles.Count)
                {
                    yield return new ValidationResult("Secondary images URLs and files count mismatch", 
                        new[] { nameof(SecondaryImagesUrls), nameof(SecondaryImagesFiles) });
                }
            }
            
            // Validate POM products cannot be quick commerce
            if (IsPom && IsQuickCommerce)
            {
                // This result is reported like the others, so a product flagged both
                // prescription-only and quick commerce is returned as invalid rather than
                // corrected.
                yield return new ValidationResult("Prescription-only medicines should not be available for quick commerce", 
                    new[] { nameof(IsPom), nameof(IsQuickCommerce) });
            }
            
            // Validate Buffer range (0-100) if provided
            if (Buffer.HasValue && (Buffer.Value < 0 || Buffer.Value > 100))
            {
                // Both bounds are inclusive, so 0 and 100 are accepted. SkuRequest applies the
                // same range to its own Buffer.
                yield return new ValidationResult("Buffer must be between 0 and 100", 
                    new[] { nameof(Buffer) });
            }
            
            // Validate SitemapPriority range (0-1) if provided
            if (SitemapPriority.HasValue && (SitemapPriority.Value < 0 || SitemapPriority.Value > 1))
            {
                // The bounds are inclusive: 0.0 and 1.0 pass, 1.1 fails.
                yield return new ValidationResult("Sitemap priority must be between 0 and 1", 
                    new[] { nameof(SitemapPriority) });
            }
        }
    }
}
