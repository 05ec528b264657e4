using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BridaRio.Models
{
    /// Request body for creating or updating a customer address.
    public sealed class AddressRequest
    {
        // Backing fields for validation on set
        private string _label = string.Empty;
        /// <summary>
        /// The backing fields start as empty strings, so the getters never return null, even before
        /// a value is set.
        /// </summary>
        private string _addressLine1 = string.Empty;
        private string _city = string.Empty;
        private string _state = string.Empty;
        private string _country = string.Empty;

        /// Address label/type. Trimmed on set.
        /// Common values: "home", "office", "shipping", "billing".
        /// Must not exceed 50 characters.
        public string Label
        {
            get => _label;
            set
            {
                // Null throws immediately instead of being caught later by IsValid.
                if (value == null) throw new ArgumentNullException(nameof(Label));
                // Trimming happens before the length check in IsValid, so padding does not count
                // toward the 50-character limit.
                _label = value.Trim();
            }
        }

        /// Street address line 1. Trimmed on set.
        /// Must not exceed 200 characters.
        public string AddressLine1
        {
            get => _addressLine1;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(AddressLine1));
                // Trimmed before storage, so the 200-character limit applies to the trimmed text.
                _addressLine1 = value.Trim();
            }
        }

        /// Street address line 2 (optional).
        /// Must not exceed 200 characters if provided.
        public string AddressLine2 { get; set; }

        /// City name. Trimmed on set.
        /// Must not exceed 100 characters.
        public string City
        {
            get => _city;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(City));
                // Trimmed before storage, so the 100-character limit applies to the trimmed text.
                _city = value.Trim();
            }
        }

        /// State or province. Trimmed on set.
        /// Must not exceed 100 characters.
        public string State
        {
            get => _state;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(State));
                // State cannot be null here, but IsValid still rejects an empty or whitespace
                // value as required.
                _state = value.Trim();
            }
        }

        /// ISO 3166-1 alpha-2 country code.
        /// Must be exactly 2 letters; stored in uppercase (e.g., "US", "GB", "MY").
        public string Country
        {
            get => _country;
            // Invalid codes throw right here, so a stored Country is always two characters and
            // uppercase.
            set => _country = NormalizeCountryCode(value);
        }

        /// Whether this address is the default.
        public bool IsDefault { get; set; }

        /// Initializes a new instance of <see cref="AddressRequest"/>.
        public AddressRequest()
        {
        }

        /// Initializes a new instance of <see cref="AddressRequest"/> with required fields.
        /// Address label/type.
        /// Street address line 1.
        /// City name.
        /// State or province.
        /// ISO 3166-1 alpha-2 country code.
        public AddressRequest(string label, string addressLine1, string city, string state, string country)
        {
            // These assignments go through the property setters, so null arguments throw and
            // values are trimmed or normalized.
            Label = label;
            AddressLine1 = addressLine1;
            City = city;
            State = state;
            Country = country;
        }

        /// Validates the address request according to the rules.
        /// Validation errors if any.
        /// True if validation passes; false otherwise.
        public bool IsValid(out IReadOnlyList<string> errors)
        {
            var validationErrors = new List<string>();

            // Validate label
            if (string.IsNullOrWhiteSpace(Label))
            {
                validationErrors.Add("Label is required");
            }
            else if (Label.Length > 50)
            {
                validationErrors.Add("Label must not exceed 50 characters");
            }

            // Validate address line 1
            if (string.IsNullOrWhiteSpace(AddressLine1))
            {
                validationErrors.Add("Address line 1 is required");
            }
            else if (AddressLine1.Length > 200)
            {
                validationErrors.Add("Address line 1 must not exceed 200 characters");
            }

            // Validate address line 2 (optional)
            if (!string.IsNullOrWhiteSpace(AddressLine2) && AddressLine2.Length > 200)
            {
                validationErrors.Add("Address line 2 must not exceed 200 characters");
            }

            // Validate city
            if (string.IsNullOrWhiteSpace(City))
            {
                validationErrors.Add("City is required");
            }
            else if (City.Length > 100)
            {
                validationErrors.Add("City must not exceed 100 characters");
            }

            // Validate state
            if (string.IsNullOrWhiteSpace(State))
            {
                validationErrors.Add("State is required");
            }
            else if (State.Length > 100)
            {
                validationErrors.Add("State must not exceed 100 characters");
            }

            // Validate country
            if (string.IsNullOrWhiteSpace(Country))
            {
                validationErrors.Add("Country is required");
            }
            else if (Country.Length != 2)
            {
                validationErrors.Add("Country must be a 2-letter ISO code");
            }
            else if (!Regex.IsMatch(Country, "^[A-Z]{2}$"))
            {
                validationErrors.Add("Country must contain only uppercase letters");
            }

            errors = validationErrors;
            return validationErrors.Count == 0;
        }

        /// Normalizes the ISO 3166-1 alpha-2 country code to uppercase.
        /// Country code to normalize.
        /// Uppercase country code.
        private static string NormalizeCountryCode(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                // Whitespace counts as missing and throws ArgumentNullException, not
                // ArgumentException.
                throw new ArgumentNullException(nameof(Country), "Country code is required");
            }

            // Trimming comes first, so " us " becomes "US".
            var trimmed = value.Trim();
            if (trimmed.Length != 2)
            {
                throw new ArgumentException("Country code must be exactly 2 characters", nameof(Country));
            }

            // The invariant culture keeps the case mapping the same on every machine.
            return trimmed.ToUpperInvariant();
        }
    }
}
