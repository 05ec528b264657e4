using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Response containing detailed information about a specific integration configuration.
    /// </summary>
    public sealed class IntegrationConfigResponse : IValidatableObject
    {
        /// <summary>
        /// Kept non-null and non-blank by the constructor and the setters; the private
        /// constructor's empty values apply only until deserialization sets them.
        /// </summary>
        private string _name;
        private string _slug;
        private string _type;

        /// <summary>
        /// Creates an IntegrationConfigResponse with required properties.
        /// </summary>
        public IntegrationConfigResponse(string name, string slug, string type)
        {
            // The null check comes first so null input raises ArgumentNullException rather than
            // the whitespace ArgumentException.
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Name cannot be empty or whitespace.", nameof(name));
            }

            if (slug == null)
            {
                throw new ArgumentNullException(nameof(slug));
            }

            if (string.IsNullOrWhiteSpace(slug))
            {
                throw new ArgumentException("Slug cannot be empty or whitespace.", nameof(slug));
            }

            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (string.IsNullOrWhiteSpace(type))
            {
                throw new ArgumentException("Type cannot be empty or whitespace.", nameof(type));
            }

            // Assigned only after every check passes.
            _name = name;
            _slug = slug;
            _type = type;
        }

        /// <summary>
        /// JsonConstructor for deserialization.
        /// </summary>
        [JsonConstructor]
        private IntegrationConfigResponse()
        {
            // Placeholders that Json.NET must overwrite, since each of the three properties is
            // marked Required.Always.
            _name = string.Empty;
            _slug = string.Empty;
            _type = string.Empty;
        }

        /// <summary>
        /// Gets or sets the integration name.
        /// </summary>
        [JsonProperty("name", Required = Required.Always)]
        public string Name
        {
            get => _name;
            set
            {
                // Runs during deserialization too, so a blank "name" in the payload throws while
                // reading instead of reaching Validate.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(Name));
                }

                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException("Name cannot be empty or whitespace.", nameof(Name));
                }

                _name = value;
            }
        }

        /// <summary>
        /// Gets or sets the integration slug.
        /// </summary>
        [JsonProperty("slug", Required = Required.Always)]
        public string Slug
        {
            get => _slug;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(Slug));
                }

                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException("Slug cannot be empty or whitespace.", nameof(Slug));
                }

                _slug = value;
            }
        }

        /// <summary>
        /// Gets or sets the integration type.
        /// </summary>
        [JsonProperty("type", Required = Required.Always)]
        public string Type
        {
            get => _type;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(Type));
                }

                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException("Type cannot be empty or whitespace.", nameof(Type));
                }

                _type = value;
            }
        }

        /// <summary>
        /// Gets or sets the integration version.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the base URL for API integrations.
        /// </summary>
        [JsonProperty("base_url")]
        public string BaseUrl { get; set; }

        /// <summary>
        /// Gets or sets whether staging environment is supported.
        /// </summary>
        [JsonProperty("supports_staging")]
        public bool SupportsStaging { get; set; }

        /// <summary>
        /// Gets or sets the number of configured headers.
        /// </summary>
        [JsonProperty("headers_count")]
        public int HeadersCount { get; set; }

        /// <summary>
        /// Gets or sets the number of configured parameters.
        /// </summary>
        [JsonProperty("params_count")]
        public int ParamsCount { get; set; }

        /// <summary>
        /// Gets or sets the configuration timestamp.
        /// </summary>
        [JsonProperty("configured_at")]
        public string ConfiguredAt { get; set; }

        /// <summary>
        /// Gets or sets the owning organization ID.
        /// </summary>
        [JsonProperty("organization_id")]
        public string OrganizationId { get; set; }

        /// <summary>
        /// Gets or sets additional custom configuration.
        /// </summary>
        [JsonProperty("custom_config")]
        public Dictionary<string, object> CustomConfig { get; set; }

        /// <summary>
        /// Validates the integration configuration response
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Only an object built through the private constructor and never set could fail these
            // three checks.
            if (string.IsNullOrWhiteSpace(Name))
            {
                yield return new ValidationResult("Name is required", [nameof(Name)]);
            }

            if (string.IsNullOrWhiteSpace(Slug))
            {
                yield return new ValidationResult("Slug is required", [nameof(Slug)]);
            }

            if (string.IsNullOrWhiteSpace(Type))
            {
                yield return new ValidationResult("Type is required", [nameof(Type)]);
            }

            // Validate URL if provided
            if (!string.IsNullOrWhiteSpace(BaseUrl) && !Uri.IsWellFormedUriString(BaseUrl, UriKind.Absolute))
            {
                yield return new ValidationResult("BaseUrl must be a valid absolute URL", [nameof(BaseUrl)]);
            }

            // Validate counts are non-negative
            if (HeadersCount < 0)
            {
                yield return new ValidationResult("HeadersCount cannot be negative", [nameof(HeadersCount)]);
            }

            if (ParamsCount < 0)
            {
                yield return new ValidationResult("ParamsCount cannot be negative", [nameof(ParamsCount)]);
            }
        }
    }
}
