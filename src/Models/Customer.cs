using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Customer as the API returns it.
    /// </summary>
    public sealed class Customer
    {
        /// <summary>Server-made customer id.</summary>
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        /// <summary>Customer first name.</summary>
        [JsonProperty("first_name")]
        public string FirstName { get; set; } = string.Empty;

        /// <summary>Customer last name.</summary>
        [JsonProperty("last_name")]
        public string LastName { get; set; } = string.Empty;

        /// <summary>Customer email.</summary>
        [JsonProperty("email")]
        public string Email { get; set; } = string.Empty;

        /// <summary>Customer phone number.</summary>
        [JsonProperty("phone")]
        public string Phone { get; set; } = string.Empty;

        /// <summary>Date of birth.</summary>
        [JsonProperty("birthdate")]
        public string? Birthdate { get; set; }

        /// <summary>Customer gender: "male", "female", "other".</summary>
        [JsonProperty("gender")]
        public string? Gender { get; set; }

        /// <summary>Customer type: "individual", "corporate", "vip".</summary>
        [JsonProperty("type")]
        public string Type { get; set; } = string.Empty;

        /// <summary>Customer status: "active", "inactive", "pending", "banned".</summary>
        [JsonProperty("status")]
        public string Status { get; set; } = string.Empty;
    }
}
