using System;

namespace BridaRio.Models
{
    /// Request model for creating or updating customer addresses.
    public sealed class CustomerAddressRequest
    {
        /// Address label/type (required).
        /// Common values: "home", "office", "shipping", "billing".
        public string Label { get; set; }

        /// Street address line 1 (required).
        public string AddressLine1 { get; set; }

        /// Street address line 2 (optional). Empty string when not provided.
        public string AddressLine2 { get; set; }

        /// City (required).
        public string City { get; set; }

        /// State or province (optional). Empty string when not provided.
        public string State { get; set; }

        /// ISO 3166-1 alpha-2 country code (required).
        public string Country { get; set; }

        /// Whether this address is the default address for the customer.
        public bool IsDefault { get; set; }

        /// Initializes a new instance of <see cref="CustomerAddressRequest"/> with default values.
        /// This constructor sets:
        /// - AddressLine2: empty string (optional field)
        /// - State: empty string (optional field)
        /// Required fields (Label, AddressLine1, City, Country) must be set after construction.
        public CustomerAddressRequest()
        {
            // Optional fields start empty; the required fields stay null until they are set.
            AddressLine2 = string.Empty;
            State = string.Empty;
        }

        /// Initializes a new instance of <see cref="CustomerAddressRequest"/> with required fields set.
        /// Address label/type. Must not be null.
        /// Street address line 1. Must not be null.
        /// City name. Must not be null.
        /// ISO 3166-1 alpha-2 country code. Must not be null.
        public CustomerAddressRequest(string label, string addressLine1, string city, string country)
        {
            // Only null is rejected here; empty strings are accepted.
            Label = label ?? throw new ArgumentNullException(nameof(label));
            AddressLine1 = addressLine1 ?? throw new ArgumentNullException(nameof(addressLine1));
            City = city ?? throw new ArgumentNullException(nameof(city));
            Country = country ?? throw new ArgumentNullException(nameof(country));
            // The optional fields get the same empty defaults as the parameterless constructor.
            AddressLine2 = string.Empty;
            State = string.Empty;
        }
    }
}
