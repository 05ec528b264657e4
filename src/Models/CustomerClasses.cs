/*
 * Models customer groups and addresses as objects mapped to JSON names through Newtonsoft.Json and
 * checked with data-annotation rules. The address setters normalize every assignment: text is
 * trimmed, null becomes empty, city and state are title-cased and country is upper-cased, so
 * stored values and equality see only the normalized form. TryValidate runs the attribute rules
 * and, only when they all pass, the address's own Validate, then reports through an out list that
 * is null on success. Both types compare by value, and each hashes a subset of the fields it
 * compares, so equal objects always hash alike.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Customer Group response model
    /// </summary>
    public sealed class CustomerGroup : IEquatable<CustomerGroup>
    {
        /// <summary>
        /// An Id is "r" plus exactly 14 lowercase hex digits; RegularExpressionAttribute accepts
        /// null or empty strings, so the default empty Id passes validation.
        /// </summary>
        [JsonProperty("id")]
        [RegularExpression(@"^r[a-f0-9]{14}$", ErrorMessage = "Invalid group ID format")]
        public string Id { get; private set; } = string.Empty;

        /// <summary>
        /// Required rejects empty and whitespace-only names, so the MinLength(1) rule never fails
        /// on a value that Required has accepted.
        /// </summary>
        [JsonProperty("name")]
        [Required(ErrorMessage = "Group name is required")]
        [MaxLength(200, ErrorMessage = "Name cannot exceed 200 characters")]
        [MinLength(1, ErrorMessage = "Name cannot be empty")]
        public string Name { get; private set; } = string.Empty;

        [JsonProperty("description")]
        [MaxLength(1000, ErrorMessage = "Description cannot exceed 1000 characters")]
        public string Description { get; private set; } = string.Empty;

        [JsonProperty("created")]
        public string Created { get; set; } = string.Empty;

        [JsonProperty("updated")]
        public string Updated { get; set; } = string.Empty;

        /// <summary>
        /// A null count is left out of serialized JSON, and Range treats null as valid, so only a
        /// negative count that is present fails.
        /// </summary>
        [JsonProperty("customer_count", NullValueHandling = NullValueHandling.Ignore)]
        [Range(0, int.MaxValue, ErrorMessage = "Customer count cannot be negative")]
        public int? CustomerCount { get; set; }

        /// <summary>
        /// Determines whether the specified CustomerGroup is equal to the current CustomerGroup
        /// </summary>
        public bool Equals(CustomerGroup other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            
            // String comparisons use ordinal ==, so "Retail" and "retail" make two groups unequal,
            // and differing timestamps also do.
            return Id == other.Id &&
                   Name == other.Name &&
                   Description == other.Description &&
                   Created == other.Created &&
                   Updated == other.Updated &&
                   CustomerCount == other.CustomerCount;
        }

        /// <inheritdoc />
        public override bool Equals(object obj) => Equals(obj as CustomerGroup);

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                // Only Id, Name and Description are hashed, a subset of what Equals compares, so
                // equal groups hash alike. Groups that differ only in timestamps or count share a
                // hash, and unchecked lets the multiply-add wrap instead of throwing.
                int hash = 17;
                hash = hash * 23 + (Id?.GetHashCode() ?? 0);
                hash = hash * 23 + (Name?.GetHashCode() ?? 0);
                hash = hash * 23 + (Description?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }

    /// <summary>
    /// Customer Address response model
    /// </summary>
    public sealed class CustomerAddress : IEquatable<CustomerAddress>, IValidatableObject
    {
        /// <summary>
        /// The backing fields start empty and every normalizing setter maps null to empty, so these
        /// getters never return null.
        /// </summary>
        private string _addressLine1 = string.Empty;
        private string _addressLine2 = string.Empty;
        private string _city = string.Empty;
        private string _state = string.Empty;
        private string _country = string.Empty;

        [JsonProperty("id")]
        [RegularExpression(@"^r[a-f0-9]{14}$", ErrorMessage = "Invalid address ID format")]
        public string Id { get; private set; } = string.Empty;

        [JsonProperty("customer_id")]
        [Required(ErrorMessage = "Customer ID is required")]
        [RegularExpression(@"^r[a-f0-9]{14}$", ErrorMessage = "Invalid customer ID format")]
        public string CustomerId { get; private set; } = string.Empty;

        [JsonProperty("label")]
        [Required(ErrorMessage = "Address label is required")]
        [MaxLength(100, ErrorMessage = "Label cannot exceed 100 characters")]
        [MinLength(1, ErrorMessage = "Label cannot be empty")]
        public string Label { get; private set; } = string.Empty;

        [JsonProperty("address_line1")]
        [Required(ErrorMessage = "Address line 1 is required")]
        [MaxLength(500, ErrorMessage = "Address line 1 cannot exceed 500 characters")]
        [MinLength(1, ErrorMessage = "Address line 1 cannot be empty")]
        public string AddressLine1
        {
            get => _addressLine1;
            // Trims only the outer whitespace, so " 12 Main St " is stored as "12 Main St" and
            // null as "", while case and inner spacing are kept.
            set => _addressLine1 = NormalizeAddressLine(value);
        }

        [JsonProperty("address_line2")]
        [MaxLength(500, ErrorMessage = "Address line 2 cannot exceed 500 characters")]
        public string AddressLine2
        {
            get => _addressLine2;
            set => _addressLine2 = NormalizeAddressLine(value);
        }

        [JsonProperty("city")]
        [Required(ErrorMessage = "City is required")]
        [MaxLength(200, ErrorMessage = "City cannot exceed 200 characters")]
        [MinLength(1, ErrorMessage = "City cannot be empty")]
        public string City
        {
            get => _city;
            // City and State are stored in title case, so "  new YORK " is stored as "New York".
            set => _city = NormalizeLocationName(value);
        }

        [JsonProperty("state")]
        [MaxLength(200, ErrorMessage = "State cannot exceed 200 characters")]
        public string State
        {
            get => _state;
            // State follows the City rule, so whitespace-only input becomes "" and is not
            // title-cased.
            set => _state = NormalizeLocationName(value);
        }

        [JsonProperty("country")]
        [Required(ErrorMessage = "Country is required")]
        [MaxLength(200, ErrorMessage = "Country cannot exceed 200 characters")]
        [MinLength(1, ErrorMessage = "Country cannot be empty")]
        public string Country
        {
            get => _country;
            // The ISO 3166-1 alpha-2 code is kept in upper case, so "sa" is stored as "SA".
            set => _country = NormalizeAddressLine(value).ToUpperInvariant();
        }

        [JsonProperty("is_default")]
        public bool IsDefault { get; private set; }

        [JsonProperty("created")]
        public string Created { get; set; } = string.Empty;

        [JsonProperty("updated")]
        public string Updated { get; set; } = string.Empty;

        /// <summary>
        /// Gets the formatted full address as a single string
        /// </summary>
        [JsonIgnore]
        public string FullAddress => string.Join(", ", new[] { AddressLine1, AddressLine2, City, State, Country }
            .Where(s => !string.IsNullOrWhiteSpace(s)));

        /// <summary>
        /// Validates the address using data annotations
        /// </summary>
        public bool TryValidate(out IList<ValidationResult> validationResults)
        {
            // The list is created first so that a failed run hands back every attribute or
            // Validate error collected in it.
            validationResults = new List<ValidationResult>();
            var context = new ValidationContext(this);
            
            // With validateAllProperties set, every property attribute runs, and Validate is
            // called only if all of them pass. A failing attribute therefore returns false here
            // with only attribute errors listed.
            if (!Validator.TryValidateObject(this, context, validationResults, validateAllProperties: true))
            {
                return false;
            }

            // Additional custom validation
            if (string.IsNullOrWhiteSpace(AddressLine1) && string.IsNullOrWhiteSpace(AddressLine2))
            {
                validationResults.Add(new ValidationResult("At least one address line must be provided", new[] { nameof(AddressLine1), nameof(AddressLine2) }));
            }

            // On success the out list is replaced with null rather than left empty, so callers
            // must test the return value before reading the list.
            if (validationResults.Count == 0)
                validationResults = null;
                
            return validationResults == null;
        }

        /// <summary>
        /// Custom validation implementation
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Each check yields on its own, so one call can report up to four results. When
            // Validate is called directly, no attributes run, and these are the only blank-value
            // checks that apply.
            if (string.IsNullOrWhiteSpace(AddressLine1) && string.IsNullOrWhiteSpace(AddressLine2))
            {
                yield return new ValidationResult("At least one address line must be provided", new[] { nameof(AddressLine1), nameof(AddressLine2) });
            }

            if (string.IsNullOrWhiteSpace(Label))
            {
                yield return new ValidationResult("Address label is required", new[] { nameof(Label) });
            }

            if (string.IsNullOrWhiteSpace(City))
            {
                yield return new ValidationResult("City is required", new[] { nameof(City) });
            }

            if (string.IsNullOrWhiteSpace(Country))
            {
                yield return new ValidationResult("Country is required", new[] { nameof(Country) });
            }
        }

        /// <summary>
        /// Also feeds Country, which upper-cases the trimmed result, so null or "  " there is
        /// stored as "".
        /// </summary>
        private static string NormalizeAddressLine(string value)
        {
            if (value is null) return string.Empty;
            return value.Trim();
        }

        private static string NormalizeLocationName(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return string.Empty;
            // Lowering first is required because ToTitleCase leaves all-upper words unchanged, so
            // "NEW YORK" would otherwise stay "NEW YORK". The casing rules come from the current
            // culture's TextInfo, so the result can depend on the thread's culture.
            return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(value.Trim().ToLowerInvariant());
        }

        /// <summary>
        /// Determines whether the specified CustomerAddress is equal to the current CustomerAddress
        /// </summary>
        public bool Equals(CustomerAddress other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            
            // Values are compared after setter normalization, so addresses assigned " new york "
            // and "New York" as City are equal. Created and Updated are not compared.
            return Id == other.Id &&
                   CustomerId == other.CustomerId &&
                   Label == other.Label &&
                   AddressLine1 == other.AddressLine1 &&
                   AddressLine2 == other.AddressLine2 &&
                   City == other.City &&
                   State == other.State &&
                   Country == other.Country &&
                   IsDefault == other.IsDefault;
        }

        /// <inheritdoc />
        public override bool Equals(object obj) => Equals(obj as CustomerAddress);

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                // AddressLine2 and State are left out of the hash, but every hashed field is one
                // that Equals compares, so equal addresses still share a hash.
                int hash = 17;
                hash = hash * 23 + (Id?.GetHashCode() ?? 0);
                hash = hash * 23 + (CustomerId?.GetHashCode() ?? 0);
                hash = hash * 23 + (Label?.GetHashCode() ?? 0);
                hash = hash * 23 + (AddressLine1?.GetHashCode() ?? 0);
                hash = hash * 23 + (City?.GetHashCode() ?? 0);
                hash = hash * 23 + (Country?.GetHashCode() ?? 0);
                hash = hash * 23 + IsDefault.GetHashCode();
                return hash;
            }
        }
    }
}
