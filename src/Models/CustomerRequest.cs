using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// Request model for creating or updating customers.
    public sealed class CustomerRequest
    {
        /// Customer first name (required).
        [JsonProperty("first_name", Required = Required.Always)]
        public string FirstName { get; set; }

        /// Customer last name (required).
        [JsonProperty("last_name", Required = Required.Always)]
        public string LastName { get; set; }

        /// Customer email (required). Empty string when not provided.
        [JsonProperty("email", Required = Required.Always)]
        public string Email { get; set; }

        /// Customer phone number (required). Empty string when not provided.
        [JsonProperty("phone", Required = Required.Always)]
        public string Phone { get; set; }

        /// Date of birth.
        [JsonProperty("birthdate")]
        public string Birthdate { get; set; }

        /// Customer gender.
        /// Enum values: "male", "female", "other".
        [JsonProperty("gender")]
        public string Gender { get; set; }

        /// Customer type.
        /// Enum values: "individual", "corporate", "vip".
        [JsonProperty("type", Required = Required.Always)]
        public string Type { get; set; }

        /// Customer status.
        /// Enum values: "active", "inactive", "pending", "banned".
        [JsonProperty("status", Required = Required.Always)]
        public string Status { get; set; }

        /// Group IDs customer belongs to.
        [JsonProperty("group_ids")]
        public List<string> GroupIds { get; set; }

        /// Initializes a new instance of <see cref="CustomerRequest"/> with default values.
        /// This constructor sets the properties to their default values:
        /// - Email: empty string
        /// - Phone: empty string
        /// - Birthdate: empty string (optional field)
        /// - Gender: "other" (default gender value)
        /// - Type: "individual" (default customer type)
        /// - Status: "active" (default customer status)
        /// - GroupIds: Empty list (no initial group membership)
        /// Required fields (FirstName, LastName) must be set after construction.
        public CustomerRequest()
        {
            // Email and Phone are required in JSON, so they default to empty rather than null to
            // avoid a serialization error.
            Email = string.Empty;
            Phone = string.Empty;
            // Birthdate is optional but is still sent as an empty string unless it is changed.
            Birthdate = string.Empty;
            Gender = "other";
            Type = "individual";
            Status = "active";
            // Starting with an empty list means group IDs can be added without a null check first.
            GroupIds = new List<string>();
        }

        /// Initializes a new instance of <see cref="CustomerRequest"/> with required fields set.
        /// Customer first name. Must not be null.
        /// Customer last name. Must not be null.
        public CustomerRequest(string firstName, string lastName)
        {
            // FirstName and LastName are required in JSON, so null is rejected up front.
            FirstName = firstName ?? throw new ArgumentNullException(nameof(firstName));
            LastName = lastName ?? throw new ArgumentNullException(nameof(lastName));
            // Unlike the parameterless constructor, this one leaves Birthdate null.
            Email = string.Empty;
            Phone = string.Empty;
            Gender = "other";
            Type = "individual";
            Status = "active";
            GroupIds = new List<string>();
        }
    }
}
