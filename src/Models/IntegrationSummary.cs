/*
 * A summary record of one integration (name, slug, type, enabled flag and last sync time) that
 * Newtonsoft.Json maps from snake_case keys. The public constructor and the three property setters
 * reject null with ArgumentNullException and empty or whitespace text with ArgumentException, so
 * code that builds or edits the object cannot leave those fields blank. For deserialization, the
 * private constructor starts the fields as empty strings and the public setters then assign the
 * incoming values, while Required.Always makes a missing key an error. Validate repeats the blank
 * checks for IValidatableObject callers and adds a slug format rule that the setters do not
 * enforce.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Summary information about an integration configuration.
    /// </summary>
    public sealed class IntegrationSummary : IValidatableObject
    {
        /// <summary>
        /// These backing fields are empty only between the private JSON constructor and the setters
        /// that replace them.
        /// </summary>
        private string _name;
        private string _slug;
        private string _type;

        /// <summary>
        /// Creates an IntegrationSummary with required properties.
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown when name, slug, or type is null</exception>
        /// <exception cref="ArgumentException">Thrown when name, slug, or type is empty or whitespace</exception>
        public IntegrationSummary(string name, string slug, string type)
        {
            // Null is tested before whitespace so a missing argument gets ArgumentNullException;
            // IsNullOrWhiteSpace alone would also catch null but raise the other exception type.
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Integration name cannot be empty or whitespace.", nameof(name));
            }

            if (slug == null)
            {
                throw new ArgumentNullException(nameof(slug));
            }

            if (string.IsNullOrWhiteSpace(slug))
            {
                throw new ArgumentException("Integration slug cannot be empty or whitespace.", nameof(slug));
            }

            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (string.IsNullOrWhiteSpace(type))
            {
                throw new ArgumentException("Integration type cannot be empty or whitespace.", nameof(type));
            }

            // The fields are assigned only after all six checks pass, so a bad argument throws
            // before any field is set.
            _name = name;
            _slug = slug;
            _type = type;
        }

        /// <summary>
        /// JsonConstructor for deserialization.
        /// </summary>
        [JsonConstructor]
        private IntegrationSummary()
        {
            // Empty strings rather than null keep the getters non-null until JSON values arrive;
            // Validate reports all three fields if they are never replaced.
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
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(Name));
                }

                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException("Integration name cannot be empty or whitespace.", nameof(Name));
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
                    throw new ArgumentException("Integration slug cannot be empty or whitespace.", nameof(Slug));
                }

                _slug = value;
            }
        }

        /// <summary>
        /// Gets or sets the integration type (api, akeneo, lokalise, sugarcrm, shopify, custom).
        /// </summary>
        [JsonProperty("type", Required = Required.Always)]
        public string Type
        {
            get => _type;
            set
            {
                // Any non-blank text is accepted here; the setter does not restrict Type to the
                // values listed in its summary.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(Type));
                }

                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException("Integration type cannot be empty or whitespace.", nameof(Type));
                }

                _type = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the integration is enabled.
        /// </summary>
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the last execution timestamp.
        /// </summary>
        [JsonProperty("last_sync")]
        public string LastSync { get; set; }

        /// <summary>
        /// Validates the integration summary
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Each check is independent, so one object can yield up to four results. As an
            // iterator, nothing runs until the caller enumerates it.
            if (string.IsNullOrWhiteSpace(Name))
            {
                yield return new ValidationResult("Integration name is required", [nameof(Name)]);
            }

            if (string.IsNullOrWhiteSpace(Slug))
            {
                yield return new ValidationResult("Integration slug is required", [nameof(Slug)]);
            }

            if (string.IsNullOrWhiteSpace(Type))
            {
                yield return new ValidationResult("Integration type is required", [nameof(Type)]);
            }

            // Validate slug format (URL-safe)
            if (!string.IsNullOrWhiteSpace(Slug) && !Regex.IsMatch(Slug, @"^[a-z0-9\-_]+$"))
            {
                // For example, "crm-sync_2" passes, but "CRM-Sync" fails on the uppercase letters
                // and "crm sync" fails on the space, even though the Slug setter accepted both.
                yield return new ValidationResult("Slug must be URL-safe (lowercase letters, numbers, hyphens, underscores)", [nameof(Slug)]);
            }
        }
    }
}
