using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using BridaRio.Converters;

namespace BridaRio.Models
{
    /// <summary>
    /// Request model for creating or updating generic medicines
    /// </summary>
    public sealed class GenericRequest : IValidatableObject
    {
        private string _genericCode;

        /// <summary>
        /// Initializes a new instance of the GenericRequest class
        /// </summary>
        /// <param name="genericCode">Unique identifier for the generic medicine</param>
        /// <exception cref="ArgumentNullException">Thrown when genericCode is null</exception>
        /// <exception cref="ArgumentException">Thrown when genericCode is empty or whitespace</exception>
        public GenericRequest(string genericCode)
        {
            // A null code and a blank code throw different exception types so callers can tell
            // them apart.
            if (genericCode == null)
                throw new ArgumentNullException(nameof(genericCode));
            
            if (string.IsNullOrWhiteSpace(genericCode))
                throw new ArgumentException("Generic code cannot be empty or whitespace.", nameof(genericCode));
            
            // Trimmed and upper-cased as the setter does, so "abc" is stored as "ABC" either way.
            _genericCode = genericCode.Trim().ToUpperInvariant();
        }

        /// <summary>
        /// Parameterless constructor for JSON deserialization
        /// </summary>
        [JsonConstructor]
        private GenericRequest()
        {
            // Json.NET uses this constructor, then assigns generic_code through the setter. The
            // empty default stays only until that assignment, and Required.Always makes the
            // property mandatory in the JSON.
            _genericCode = string.Empty;
        }

        /// <summary>
        /// Generic medicine code (required)
        /// </summary>
        [JsonProperty("generic_code", Required = Required.Always)]
        [Required(ErrorMessage = "Generic code is required")]
        [MaxLength(50, ErrorMessage = "Generic code cannot exceed 50 characters")]
        [MinLength(1, ErrorMessage = "Generic code must be at least 1 character")]
        public string GenericCode
        {
            get => _genericCode;
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(GenericCode));

                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("Generic code cannot be empty or whitespace.", nameof(GenericCode));

                // Codes are stored trimmed and in invariant upper case, so " ab1 " is stored as
                // "AB1".
                _genericCode = value.Trim().ToUpperInvariant();
            }
        }

        /// <summary>
        /// English name of the generic medicine
        /// </summary>
        [JsonProperty("name_en")]
        [MaxLength(200, ErrorMessage = "English name cannot exceed 200 characters")]
        public string NameEn { get; set; }

        /// <summary>
        /// Arabic name of the generic medicine
        /// </summary>
        [JsonProperty("name_ar")]
        [MaxLength(200, ErrorMessage = "Arabic name cannot exceed 200 characters")]
        public string NameAr { get; set; }

        /// <summary>
        /// List of product IDs that belong to this generic medicine
        /// </summary>
        [JsonProperty("products")]
        public List<string> Products { get; set; }

        /// <summary>
        /// Validates the generic request according to pharmaceutical compliance rules
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Validate generic code is required and not just whitespace
            if (string.IsNullOrWhiteSpace(GenericCode))
            {
                // The setter and constructors already reject blank codes, so this branch gives a
                // message only if the field somehow stays empty.
                yield return new ValidationResult(
                    "Generic code is required and cannot be empty",
                    new[] { nameof(GenericCode) });
            }
            else if (GenericCode.Length > 50)
            {
                yield return new ValidationResult(
                    $"Generic code '{GenericCode}' exceeds maximum length of 50 characters",
                    new[] { nameof(GenericCode) });
            }

            // Validate at least one name is provided
            if (string.IsNullOrWhiteSpace(NameEn) && string.IsNullOrWhiteSpace(NameAr))
            {
                yield return new ValidationResult(
                    "At least one generic name (English or Arabic) must be provided for pharmaceutical compliance",
                    new[] { nameof(NameEn), nameof(NameAr) });
            }

            // Validate product IDs if provided
            if (Products != null && Products.Count > 0)
            {
                // Check for empty product IDs
                var emptyProductIds = Products.Where(p => string.IsNullOrWhiteSpace(p)).ToList();
                // Null, empty and whitespace entries are counted together in one error.
                if (emptyProductIds.Any())
                {
                    yield return new ValidationResult(
                        $"Product IDs cannot contain empty or null values. Found {emptyProductIds.Count} invalid entries.",
                        new[] { nameof(Products) });
                }

                // Check for duplicate product IDs
                var duplicateIds = Products.GroupBy(p => p)
                    .Where(g => g.Count() > 1)
                    .Select(g => g.Key)
                    .ToList();
                    
                // Duplicates are matched with case-sensitive ordinal comparison, so "p1" and "P1"
                // both pass. Each repeated id is listed once, whatever its count.
                if (duplicateIds.Any())
                {
                    yield return new ValidationResult(
                        $"Duplicate product IDs found: {string.Join(", ", duplicateIds)}",
                        new[] { nameof(Products) });
                }
            }

            // Validate name formats (basic check for common pharmaceutical naming patterns)
            if (!string.IsNullOrWhiteSpace(NameEn))
            {
                // Check for common pharmaceutical naming issues: a number joined to the name, as in
                // "5-Fluorouracil", "1,4-Dioxane" or "Vitamin B12", is chemical nomenclature; only a
                // number standing on its own, such as a strength in "Paracetamol 500", is reported.
                if (Regex.IsMatch(NameEn, @"(?<![\w,'-])\d+(?![\w,'-])"))
                {
                    yield return new ValidationResult(
                        "Generic medicine name (English) should not contain numbers unless part of chemical nomenclature",
                        new[] { nameof(NameEn) });
                }
            }
        }

        /// <summary>
        /// Creates a new GenericRequest instance with proper initialization
        /// </summary>
        /// <param name="genericCode">Unique identifier for the generic medicine</param>
        /// <param name="nameEn">Optional English name</param>
        /// <param name="nameAr">Optional Arabic name</param>
        /// <returns>A new GenericRequest instance</returns>
        /// <exception cref="ArgumentNullException">Thrown when genericCode is null</exception>
        /// <exception cref="ArgumentException">Thrown when genericCode is empty or whitespace</exception>
        public static GenericRequest Create(string genericCode, string nameEn = null, string nameAr = null)
        {
            var request = new GenericRequest(genericCode)
            {
                NameEn = nameEn,
                NameAr = nameAr
            };

            // Validate the request before returning
            var validationResults = new List<ValidationResult>();
            var validationContext = new ValidationContext(request);
            
            // With validateAllProperties the attributes run first, and Validate runs only if they
            // all pass. Any error, including a stand-alone number in NameEn, throws.
            if (!Validator.TryValidateObject(request, validationContext, validationResults, validateAllProperties: true))
            {
                // All messages are joined with "; " into a single exception, so callers get every
                // failure at once.
                var errorMessages = string.Join("; ", validationResults.Select(r => r.ErrorMessage));
                throw new ValidationException($"Generic request validation failed: {errorMessages}");
            }

            return request;
        }
    }

    /// <summary>
    /// Response model for generic medicine operations
    /// </summary>
    public sealed class GenericResponse : IValidatableObject
    {
        private string _id;
        private string _genericCode;

        /// <summary>
        /// Initializes a new instance of the GenericResponse class
        /// </summary>
        /// <param name="id">Unique identifier assigned by the system</param>
        /// <param name="genericCode">Generic medicine code</param>
        /// <exception cref="ArgumentNullException">Thrown when id or genericCode is null</exception>
        /// <exception cref="ArgumentException">Thrown when id or genericCode is empty or whitespace</exception>
        public GenericResponse(string id, string genericCode)
        {
            // Both arguments are checked before either field is set, so a failed call leaves no
            // partly built object.
            if (id == null)
                throw new ArgumentNullException(nameof(id));
            
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentException("ID cannot be empty or whitespace.", nameof(id));
            
            if (genericCode == null)
                throw new ArgumentNullException(nameof(genericCode));
            
            if (string.IsNullOrWhiteSpace(genericCode))
                throw new ArgumentException("Generic code cannot be empty or whitespace.", nameof(genericCode));
            
            _id = id;
            _genericCode = genericCode;
        }

        /// <summary>
        /// Parameterless constructor for JSON deserialization
        /// </summary>
        [JsonConstructor]
        private GenericResponse()
        {
            // These empty values are overwritten through the setters, which reject null and blank
            // values. Both properties are Required.Always, so a missing or blank field fails
            // deserialisation.
            _id = string.Empty;
            _genericCode = string.Empty;
        }

        /// <summary>
        /// Unique identifier assigned by the system (required)
        /// </summary>
        [JsonProperty("id", Required = Required.Always)]
        public string Id
        {
            get => _id;
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(Id));

                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("ID cannot be empty or whitespace.", nameof(Id));

                // Unlike GenericRequest, the response keeps Id and GenericCode exactly as
                // received, with no trimming or case change.
                _id = value;
            }
        }

        /// <summary>
        /// Generic medicine code (required)
        /// </summary>
        [JsonProperty("generic_code", Required = Required.Always)]
        public string GenericCode
        {
            get => _genericCode;
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(GenericCode));

                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("Generic code cannot be empty or whitespace.", nameof(GenericCode));

                _genericCode = value;
            }
        }

        /// <summary>
        /// English name of the generic medicine
        /// </summary>
        [JsonProperty("name_en")]
        public string NameEn { get; set; }

        /// <summary>
        /// Arabic name of the generic medicine
        /// </summary>
        [JsonProperty("name_ar")]
        public string NameAr { get; set; }

        /// <summary>
        /// List of product IDs that belong to this generic medicine
        /// </summary>
        [JsonProperty("products")]
        public List<string> Products { get; set; }

        /// <summary>
        /// List of common brand names associated with this generic medicine
        /// </summary>
        [JsonProperty("common_brands")]
        public List<string> CommonBrands { get; set; }

        /// <summary>
        /// Number of products associated with this generic
        /// </summary>
        [JsonProperty("product_count")]
        public int ProductCount { get; set; }

        /// <summary>
        /// Timestamp when the generic was created
        /// </summary>
        [JsonProperty("created")]
        [JsonConverter(typeof(CalrezoDateTimeConverter))]
        public DateTime Created { get; set; }

        /// <summary>
        /// Timestamp when the generic was last updated
        /// </summary>
        [JsonProperty("updated")]
        [JsonConverter(typeof(CalrezoDateTimeConverter))]
        public DateTime Updated { get; set; }

        /// <summary>
        /// Organization ID this generic belongs to
        /// </summary>
        [JsonProperty("organization_id")]
        public string OrganizationId { get; set; }

        /// <summary>
        /// Validates the generic response for pharmaceutical compliance
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Validate ID and GenericCode consistency
            if (!string.IsNullOrWhiteSpace(Id) && !string.IsNullOrWhiteSpace(GenericCode) && 
                Id.Equals(GenericCode, StringComparison.OrdinalIgnoreCase) == false)
            {
                // When both are present, Id must equal GenericCode ignoring case, so id "ab1" with
                // code "AB1" passes.
                yield return new ValidationResult(
                    "ID and GenericCode must be consistent for generic medicines",
                    new[] { nameof(Id), nameof(GenericCode) });
            }

            // Validate product count consistency
            if (Products != null && ProductCount != Products.Count)
            {
                // The count is checked only when Products was sent. If the list is absent, any
                // ProductCount is accepted.
                yield return new ValidationResult(
                    $"ProductCount ({ProductCount}) does not match actual product count ({Products.Count})",
                    new[] { nameof(ProductCount), nameof(Products) });
            }

            // Validate created is before or equal to updated
            if (Updated != DateTime.MinValue && Created > Updated)
            {
                // Missing timestamps default to DateTime.MinValue; a missing Updated is skipped.
                yield return new ValidationResult(
                    "Creation timestamp cannot be later than update timestamp",
                    new[] { nameof(Created), nameof(Updated) });
            }

            // Validate common brands don't contain duplicates
            if (CommonBrands != null && CommonBrands.Count > 0)
            {
                // Brands are grouped ignoring case, so "Panadol" and "PANADOL" count as
                // duplicates. The reported key is the first spelling seen.
                var duplicateBrands = CommonBrands.GroupBy(b => b, StringComparer.OrdinalIgnoreCase)
                    .Where(g => g.Count() > 1)
                    .Select(g => g.Key)
                    .ToList();
                
                if (duplicateBrands.Any())
                {
                    yield return new ValidationResult(
                        $"Duplicate brand names found: {string.Join(", ", duplicateBrands)}",
                        new[] { nameof(CommonBrands) });
                }
            }
        }
    }

    /// <summary>
    /// Response model for paginated generic medicine lists
    /// </summary>
    public sealed class GenericListResponse : IValidatableObject
    {
        private List<GenericResponse> _data;

        /// <summary>
        /// Initializes a new instance of the GenericListResponse class
        /// </summary>
        /// <param name="data">List of generic medicine responses</param>
        /// <exception cref="ArgumentNullException">Thrown when data is null</exception>
        public GenericListResponse(List<GenericResponse> data)
        {
            // Data is never null after construction. The constructor and the setter both reject
            // null.
            _data = data ?? throw new ArgumentNullException(nameof(data));
        }

        /// <summary>
        /// Parameterless constructor for JSON deserialization
        /// </summary>
        [JsonConstructor]
        private GenericListResponse()
        {
            // Json.NET starts from an empty list, then replaces it with the "data" value. An
            // explicit null in the JSON makes the setter throw.
            _data = new List<GenericResponse>();
        }

        /// <summary>
        /// Array of generic medicines
        /// </summary>
        [JsonProperty("data", Required = Required.Always)]
        public List<GenericResponse> Data
        {
            get => _data;
            set => _data = value ?? throw new ArgumentNullException(nameof(Data));
        }

        /// <summary>
        /// Current page number (1-based)
        /// </summary>
        [JsonProperty("page")]
        public int Page { get; set; }

        /// <summary>
        /// Number of items per page
        /// </summary>
        [JsonProperty("limit")]
        public int Limit { get; set; }

        /// <summary>
        /// Number of items in this page
        /// </summary>
        [JsonProperty("count")]
        public int Count { get; set; }

        /// <summary>
        /// Total count of items available (maps to API total_count)
        /// </summary>
        [JsonProperty("total_count")]
        public int TotalCount { get; set; }

        /// <summary>
        /// Whether there are more pages available
        /// </summary>
        [JsonProperty("has_next")]
        public bool HasNext { get; set; }

        /// <summary>
        /// Additional metadata about the response
        /// </summary>
        [JsonProperty("meta")]
        public Dictionary<string, object> Meta { get; set; }

        /// <summary>
        /// Validates the list response structure
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Validate page number is positive
            if (Page < 1)
            {
                // Page is 1-based. The default 0 fails, so a response without "page" never
                // validates.
                yield return new ValidationResult(
                    "Page number must be 1 or greater",
                    new[] { nameof(Page) });
            }

            // Validate limit is within reasonable bounds
            if (Limit < 1 || Limit > 1000)
            {
                // Limit must be from 1 to 1000 inclusive, the same bounds Create enforces.
                yield return new ValidationResult(
                    "Limit must be between 1 and 1000",
                    new[] { nameof(Limit) });
            }

            // Validate count matches data length
            if (Data != null && Count != Data.Count)
            {
                // Count must equal the number of items on this page, not TotalCount.
                yield return new ValidationResult(
                    $"Count ({Count}) does not match actual data count ({Data.Count})",
                    new[] { nameof(Count), nameof(Data) });
            }

            // Validate count doesn't exceed limit
            if (Count > Limit)
            {
                // A page may hold fewer items than Limit, for example the last page, but never
                // more.
                yield return new ValidationResult(
                    $"Count ({Count}) cannot exceed limit ({Limit})",
                    new[] { nameof(Count), nameof(Limit) });
            }

            // Validate TotalCount is not negative
            if (TotalCount < 0)
            {
                yield return new ValidationResult(
                    "TotalCount cannot be negative",
                    new[] { nameof(TotalCount) });
            }

            // Validate HasNext consistency
            bool expectedHasNext = (Page * Limit) < TotalCount;
            // A next page exists only while items lie beyond this page. With limit 50 and total
            // 120, page 2 covers 100 items, so HasNext is true. With total 100 it is false.
            if (HasNext != expectedHasNext)
            {
                yield return new ValidationResult(
                    $"HasNext value ({HasNext}) is inconsistent with pagination data (should be {expectedHasNext})",
                    new[] { nameof(HasNext) });
            }

            // Validate each generic response
            if (Data != null)
            {
                // Null entries are reported by index. Non-null entries are not validated further
                // here.
                for (int i = 0; i < Data.Count; i++)
                {
                    if (Data[i] == null)
                    {
                        yield return new ValidationResult(
                            $"Data[{i}] cannot be null",
                            new[] { $"{nameof(Data)}[{i}]" });
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new GenericListResponse with pagination metadata validation
        /// </summary>
        /// <param name="data">List of generic responses</param>
        /// <param name="page">Current page number (1-based)</param>
        /// <param name="limit">Items per page</param>
        /// <param name="totalCount">Total items available</param>
        /// <returns>Validated GenericListResponse instance</returns>
        public static GenericListResponse Create(List<GenericResponse> data, int page, int limit, int totalCount)
        {
            // These checks mirror the rules in Validate, so an object built here with a correct
            // data list passes them.
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            
            if (page < 1)
                throw new ArgumentException("Page must be 1 or greater", nameof(page));
            
            if (limit < 1 || limit > 1000)
                throw new ArgumentException("Limit must be between 1 and 1000", nameof(limit));
            
            if (totalCount < 0)
                throw new ArgumentException("TotalCount cannot be negative", nameof(totalCount));

            // This uses the same formula as Validate, so HasNext always agrees with the check
            // there.
            bool hasNext = (page * limit) < totalCount;

            // Count is taken from the list itself, so the Count rule holds by construction.
            return new GenericListResponse(data)
            {
                Page = page,
                Limit = limit,
                Count = data.Count,
                TotalCount = totalCount,
                HasNext = hasNext,
                Meta = new Dictionary<string, object>
                {
                    ["timestamp"] = DateTime.UtcNow.ToString("O"),
                    ["total_pages"] = (int)Math.Ceiling((double)totalCount / limit)
                }
            };
        }
    }
}
