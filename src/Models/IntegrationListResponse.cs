using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Response containing a list of integration configurations.
    /// </summary>
    public sealed class IntegrationListResponse
    {
        /// <summary>
        /// Held non-null by both constructors and by the setter.
        /// </summary>
        private List<IntegrationSummary> _integrations;

        /// <summary>
        /// Creates an IntegrationListResponse with the specified integration summaries.
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown when integrations is null</exception>
        public IntegrationListResponse(List<IntegrationSummary> integrations)
        {
            // The caller's list is stored as given, so later changes to that list show up in
            // Integrations.
            _integrations = integrations ?? throw new ArgumentNullException(nameof(integrations));
        }

        /// <summary>
        /// JsonConstructor for deserialization.
        /// </summary>
        [JsonConstructor]
        private IntegrationListResponse()
        {
            // Starts empty, but Required.Always still demands an "integrations" key in the JSON.
            _integrations = new List<IntegrationSummary>();
        }

        /// <summary>
        /// Gets or sets the list of integrations.
        /// </summary>
        [JsonProperty("integrations", Required = Required.Always)]
        public List<IntegrationSummary> Integrations
        {
            // Count is read from the payload and is never checked against this list's size.
            get => _integrations;
            set => _integrations = value ?? throw new ArgumentNullException(nameof(Integrations));
        }

        /// <summary>
        /// Gets or sets the total count of integrations.
        /// </summary>
        [JsonProperty("count")]
        public int Count { get; set; }
    }
}
