using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using BridaRio.Converters;

namespace BridaRio.Models
{
    /// <summary>
    /// Request model for brand operations.
    /// </summary>
    public sealed class BrandRequest : IValidatableObject
    {
        /// <summary>
        /// Holds a non-blank value unless the private constructor left it empty.
        /// </summary>
        private string _brandCode;

        /// <summary>
        /// Parameterized constructor to ensure BrandCode is always valid.
        /// </summary>
        /// <param name="brandCode">The brand code (required).</param>
        public BrandRequest(string brandCode)
        {
            // Null gets ArgumentNullException and blank gets ArgumentException, matching the
            // property setter.
            if (brandCode == null)
                throw new ArgumentNullException(nameof(brandCode));
            if (string.IsNullOrWhiteSpace(brandCode))
                throw new ArgumentException("Brand code cannot be empty or whitespace.", nameof(brandCode));

            _brandCode = brandCode;
        }

        /// <summary>
        /// Default constructor for deserialization (required for JSON/XML).
        /// </summary>
        [JsonConstructor]
        private BrandRequest()
        {
            // Empty stays only until the deserializer assigns brand_code; Required.Always makes
            // deserialization fail when the key is missing.
            _brandCode = string.Empty; // Will be validated by JSON attributes
        }
        /// <summary>
        /// Brand code identifier.
        /// </summary>
        [JsonProperty("brand_code", Required = Required.Always)]
        [Required(ErrorMessage = "Brand code is required")]
        [MaxLength(50)]
        [MinLength(1)]
        public string BrandCode
        {
            // Can return empty only on an instance built by the private constructor whose code was
            // never set.
            get => _brandCode;
            set
            {
                // The setter throws for invalid input, including during deserialization, so a null
                // or blank brand_code in JSON raises an exception instead of producing a
                // validation result.
                if (value == null)
                    throw new ArgumentNullException(nameof(BrandCode));
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("Brand code cannot be empty or whitespace.", nameof(BrandCode));
                // Length limits are not checked here; MaxLength 50 applies only when attribute
                // validation runs.
                _brandCode = value;
            }
        }

        /// <summary>
        /// Brand name in English.
        /// </summary>
        [JsonProperty("name_en")]
        [MaxLength(200)]
        public string NameEn { get; set; }

        /// <summary>
        /// Brand name in Arabic.
        /// </summary>
        [JsonProperty("name_ar")]
        [MaxLength(200)]
        public string NameAr { get; set; }

        /// <summary>
        /// Brand image URL.
        /// </summary>
        [JsonProperty("image")]
        public string Image { get; set; }

        /// <summary>
        /// List of product IV IDs.
        /// </summary>
        [JsonProperty("products")]
        public List<string> Products { get; set; }

        /// <summary>
        /// Validates the brand request.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Because the setter rejects blank values, this can fire only while the field still
            // holds the empty value from the private constructor.
            if (string.IsNullOrWhiteSpace(BrandCode))
            {
                yield return new ValidationResult(
                    "Brand code is required and cannot be empty",
                    new[] { nameof(BrandCode) });
            }

            // One non-blank name is enough; neither name is required on its own.
            if (string.IsNullOrWhiteSpace(NameEn) && string.IsNullOrWhiteSpace(NameAr))
            {
                yield return new ValidationResult(
                    "At least one brand name (English or Arabic) must be provided",
                    new[] { nameof(NameEn), nameof(NameAr) });
            }

            // A blank image is allowed; anything else must be an absolute URI, so a relative path
            // fails.
            if (!string.IsNullOrWhiteSpace(Image) && !Uri.IsWellFormedUriString(Image, UriKind.Absolute))
            {
                yield return new ValidationResult(
                    "Image must be a valid absolute URL",
                    new[] { nameof(Image) });
            }
        }
    }

    /// <summary>
    /// Response model for brand operations.
    /// </summary>
    public sealed class BrandResponse
    {
        private string _id;
        private string _brandCode;

        /// <summary>
        /// Parameterized constructor to ensure required properties are valid.
        /// </summary>
        /// <param name="id">The brand ID (required).</param>
        /// <param name="brandCode">The brand code (required).</param>
        public BrandResponse(string id, string brandCode)
        {
            // Both values are checked before either field is assigned, so a failing call leaves
            // nothing half-set.
            if (id == null)
                throw new ArgumentNullException(nameof(id));
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentException("ID cannot be empty or whitespace.", nameof(id));
            if (brandCode == null)
                throw new ArgumentNullException(nameof(brandCode));
            if (string.IsNullOrWhiteSpace(brandCode))
                throw new ArgumentException("Brand code cannot be empty or whitespace.", nameof(brandCode));

            _id = id;
            _brandCode = brandCode;
        }

        /// <summary>
        /// Default constructor for deserialization (required for JSON/XML).
        /// </summary>
        [JsonConstructor]
        private BrandResponse()
        {
            // Empty until deserialization assigns the values; Required.Always on both properties
            // makes a missing key fail deserialization.
            _id = string.Empty; // Will be populated by JSON deserialization
            _brandCode = string.Empty; // Will be populated by JSON deserialization
        }

        /// <summary>
        /// Brand identifier.
        /// </summary>
        [JsonProperty("id", Required = Required.Always)]
        public string Id
        {
            get => _id;
            set
            {
                // A null or blank "id" in the JSON throws from this setter during deserialization.
                if (value == null)
                    throw new ArgumentNullException(nameof(Id));
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("ID cannot be empty or whitespace.", nameof(Id));
                _id = value;
            }
        }

        /// <summary>
        /// Brand code.
        /// </summary>
        [JsonProperty("brand_code", Required = Required.Always)]
        public string BrandCode
        {
            get => _brandCode;
            set
            {
                // Same rule as BrandRequest.BrandCode: null and blank values throw.
                if (value == null)
                    throw new ArgumentNullException(nameof(BrandCode));
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("Brand code cannot be empty or whitespace.", nameof(BrandCode));
                _brandCode = value;
            }
        }

        /// <summary>
        /// Brand name in English.
        /// </summary>
        [JsonProperty("name_en")]
        public string NameEn { get; set; }

        /// <summary>
        /// Brand name in Arabic.
        /// </summary>
        [JsonProperty("name_ar")]
        public string NameAr { get; set; }

        /// <summary>
        /// Brand image URL.
        /// </summary>
        [JsonProperty("image")]
        public string Image { get; set; }

        /// <summary>
        /// List of product IV IDs.
        /// </summary>
        [JsonProperty("products")]
        public List<string> Products { get; set; }

        /// <summary>
        /// Number of products using this brand.
        /// </summary>
        [JsonProperty("product_count")]
        public int ProductCount { get; set; }

        /// <summary>
        /// Creation timestamp.
        /// </summary>
        [JsonProperty("created")]
        [JsonConverter(typeof(CalrezoDateTimeConverter))]
        public DateTime Created { get; set; }

        /// <summary>
        /// Last update timestamp.
        /// </summary>
        [JsonProperty("updated")]
        [JsonConverter(typeof(CalrezoDateTimeConverter))]
        public DateTime Updated { get; set; }

        /// <summary>
        /// Organization identifier.
        /// </summary>
        [JsonProperty("organization_id")]
        public string OrganizationId { get; set; }
    }
}
