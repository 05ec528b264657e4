using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using BridaRio.Converters;
using BridaRio.Exceptions;

namespace BridaRio.Models
{
    /// <summary>
    /// Abstract base class for branch models with common properties and validation.
    /// </summary>
    public abstract class BranchRequestBase : IValidatableObject, IDisposable
    {
        /// <summary>
        /// Holds every upload the builder attaches, so disposing the request releases it even after
        /// the property that pointed to it has been replaced.
        /// </summary>
        private readonly List<IDisposable> _disposables = new List<IDisposable>();
        private bool _disposed;

        /// <summary>
        /// Unique branch identifier.
        /// </summary>
        [JsonProperty("iv_id")]
        [Required(ErrorMessage = "Branch IV ID is required")]
        [MaxLength(100)]
        [RegularExpression(@"^[A-Za-z0-9\-_]+$", ErrorMessage = "IV ID can only contain alphanumeric characters, hyphens, and underscores")]
        public string IvId { get; set; } = string.Empty;

        /// <summary>
        /// Branch name in English.
        /// </summary>
        [JsonProperty("name_en")]
        [Required(ErrorMessage = "English name is required")]
        [MaxLength(500)]
        [MinLength(2)]
        public string NameEn { get; set; } = string.Empty;

        /// <summary>
        /// Branch name in Arabic.
        /// </summary>
        [JsonProperty("name_ar")]
        [Required(ErrorMessage = "Arabic name is required")]
        [MaxLength(500)]
        [MinLength(2)]
        public string NameAr { get; set; } = string.Empty;

        /// <summary>
        /// Geographic location of the branch.
        /// </summary>
        [JsonProperty("location")]
        [Required(ErrorMessage = "Location is required")]
        public Location Location { get; set; } = new Location();

        /// <summary>
        /// Whether the branch is currently active.
        /// </summary>
        [JsonProperty("active")]
        public bool Active { get; set; } = true;

        /// <summary>
        /// Branch status.
        /// </summary>
        [JsonProperty("status")]
        [JsonConverter(typeof(StringEnumConverter))]
        public BranchStatus? Status { get; set; }

        /// <summary>
        /// Branch contact email.
        /// </summary>
        [JsonProperty("email")]
        [EmailAddress(ErrorMessage = "Invalid email format")]
        [MaxLength(255)]
        public string Email { get; set; }

        /// <summary>
        /// Google Maps place ID.
        /// </summary>
        [JsonProperty("google_maps_id")]
        [MaxLength(255)]
        public string GoogleMapsId { get; set; }

        /// <summary>
        /// Apple Maps place ID.
        /// </summary>
        [JsonProperty("apple_maps_id")]
        [MaxLength(255)]
        public string AppleMapsId { get; set; }

        /// <summary>
        /// Branch working hours.
        /// </summary>
        [JsonProperty("working_hours")]
        public WorkingHours WorkingHours { get; set; }

        /// <summary>
        /// Validates the branch request.
        /// </summary>
        public virtual IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Validate working hours if present
            if (WorkingHours != null)
            {
                // Working-hours errors come first, ahead of the name rule below.
                foreach (var result in WorkingHours.Validate())
                {
                    yield return result;
                }
            }

            // Validate name requirements
            if (string.IsNullOrWhiteSpace(NameEn) && string.IsNullOrWhiteSpace(NameAr))
            {
                // Fires only when both names are blank; the Required and MinLength attributes on
                // each name are checked separately by the validator.
                yield return new ValidationResult(
                    "At least one name (English or Arabic) must be provided",
                    new[] { nameof(NameEn), nameof(NameAr) });
            }
        }

        /// <summary>
        /// Internal method to track disposable resources.
        /// </summary>
        internal void TrackDisposable(IDisposable disposable)
        {
            // Entries are never removed, so an upload replaced by a later builder call is still
            // disposed with the request.
            _disposables.Add(disposable);
        }
        
        /// <summary>
        /// Dispose pattern implementation.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls a no-op.
            if (_disposed)
                return;

            // With disposing false only the flag is set and tracked uploads are left untouched.
            if (disposing)
            {
                foreach (var disposable in _disposables)
                {
                    disposable.Dispose();
                }
                // Cleared so the list no longer holds references to disposed uploads.
                _disposables.Clear();
            }

            _disposed = true;
        }
        
        /// <summary>
        /// Disposes tracked file uploads.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Skips finalization for this instance and any derived type that adds a finalizer.
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Request model for creating a new branch.
    /// </summary>
    public sealed class BranchRequest : BranchRequestBase
    {
    }

    /// <summary>
    /// Request model for branch creation with file uploads.
    /// </summary>
    public sealed class BranchMultipartRequest : BranchRequestBase
    {
        /// <summary>
        /// Hero image file.
        /// </summary>
        [JsonIgnore]
        public FileUpload HeroImage { get; set; }

        /// <summary>
        /// Banner image file.
        /// </summary>
        [JsonIgnore]
        public FileUpload BannerImage { get; set; }

        /// <summary>
        /// Branch photo gallery files.
        /// </summary>
        [JsonIgnore]
        public List<FileUpload> Photos { get; set; }

        /// <summary>
        /// Validates the multipart branch request including files.
        /// </summary>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Get base validations
            foreach (var result in base.Validate(validationContext))
            {
                yield return result;
            }

            // Validate file sizes
            if (HeroImage != null && HeroImage.ContentLength > 10L * 1024 * 1024)
            {
                // The limit is 10 * 1024 * 1024 = 10,485,760 bytes; a file of exactly that size
                // passes.
                yield return new ValidationResult(
                    $"Hero image exceeds maximum size of {10L}MB",
                    new[] { nameof(HeroImage) });
            }

            // Same 10,485,760-byte limit as the hero image.
            if (BannerImage != null && BannerImage.ContentLength > 10L * 1024 * 1024)
            {
                yield return new ValidationResult(
                    $"Banner image exceeds maximum size of {10L}MB",
                    new[] { nameof(BannerImage) });
            }

            // A null list and an empty list both pass without errors.
            if (Photos != null)
            {
                // Validate photo count
                if (Photos.Count > 20)
                {
                    // When the count exceeds 20 the per-photo size check is skipped, so oversized
                    // photos go unreported until the count is fixed.
                    yield return new ValidationResult(
                        $"Maximum {20} photos allowed, but {Photos.Count} were provided",
                        new[] { nameof(Photos) });
                }
                else
                {
                    // Validate individual photo sizes
                    for (int i = 0; i < Photos.Count; i++)
                    {
                        // Each photo has the same 10,485,760-byte limit; the message is 1-based
                        // and the member name is 0-based, e.g. "Photo 3" maps to "Photos[2]".
                        if (Photos[i].ContentLength > 10L * 1024 * 1024)
                        {
                            // Each oversized photo yields its own result, so several can be
                            // reported at once.
                            yield return new ValidationResult(
                                $"Photo {i + 1} exceeds maximum size of {10L}MB",
                                new[] { $"{nameof(Photos)}[{i}]" });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disposes file uploads in the multipart request.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the current image and photo objects, including ones assigned directly
                // rather than through the builder.
                HeroImage?.Dispose();
                BannerImage?.Dispose();
                if (Photos != null)
                {
                    foreach (var photo in Photos)
                    {
                        photo.Dispose();
                    }
                }
            }
            // Runs after the uploads above so the tracked list and the disposed flag are handled
            // last.
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Builder for creating validated branch requests.
    /// </summary>
    /// <typeparam name="T">Type of branch request to build.</typeparam>
    public sealed class BranchRequestBuilder<T> where T : BranchRequestBase, new()
    {
        /// <summary>
        /// One instance per builder; Build returns this same object, so further builder calls after
        /// Build change the returned request.
        /// </summary>
        private readonly T _request = new T();
        private readonly List<ValidationResult> _validationErrors = new List<ValidationResult>();

        /// <summary>
        /// Sets the branch IV ID.
        /// </summary>
        public BranchRequestBuilder<T> WithIvId(string ivId)
        {
            // Stricter than validation: a blank value fails here immediately instead of at Build.
            if (string.IsNullOrWhiteSpace(ivId))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(ivId));

            _request.IvId = ivId;
            return this;
        }

        /// <summary>
        /// Sets the branch name in English.
        /// </summary>
        public BranchRequestBuilder<T> WithNameEn(string nameEn)
        {
            // Rejects blank input even though validation would accept a blank English name if the
            // Arabic one is set.
            if (string.IsNullOrWhiteSpace(nameEn))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(nameEn));

            _request.NameEn = nameEn;
            return this;
        }

        /// <summary>
        /// Sets the branch name in Arabic.
        /// </summary>
        public BranchRequestBuilder<T> WithNameAr(string nameAr)
        {
            if (string.IsNullOrWhiteSpace(nameAr))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(nameAr));

            _request.NameAr = nameAr;
            return this;
        }

        /// <summary>
        /// Sets the branch's geographic location.
        /// </summary>
        public BranchRequestBuilder<T> WithLocation(double lat, double lon)
        {
            // No range check happens here; coordinates are checked only by whatever validation
            // Location itself carries.
            _request.Location = new Location { Lat = lat, Lon = lon };
            return this;
        }

        /// <summary>
        /// Sets the branch's geographic location.
        /// </summary>
        public BranchRequestBuilder<T> WithLocation(Location location)
        {
            // A null location fails here rather than as a Required error at Build.
            _request.Location = location ?? throw new ArgumentNullException(nameof(location));
            return this;
        }

        /// <summary>
        /// Sets the branch status.
        /// </summary>
        public BranchRequestBuilder<T> WithStatus(BranchStatus status)
        {
            _request.Status = status;
            return this;
        }

        /// <summary>
        /// Sets whether the branch is active.
        /// </summary>
        public BranchRequestBuilder<T> WithActive(bool active)
        {
            _request.Active = active;
            return this;
        }

        /// <summary>
        /// Sets the branch contact email.
        /// </summary>
        public BranchRequestBuilder<T> WithEmail(string email)
        {
            // Not checked here; the EmailAddress and MaxLength rules apply at Build.
            _request.Email = email;
            return this;
        }

        /// <summary>
        /// Sets the Google Maps place ID.
        /// </summary>
        public BranchRequestBuilder<T> WithGoogleMapsId(string googleMapsId)
        {
            _request.GoogleMapsId = googleMapsId;
            return this;
        }

        /// <summary>
        /// Sets the Apple Maps place ID.
        /// </summary>
        public BranchRequestBuilder<T> WithAppleMapsId(string appleMapsId)
        {
            _request.AppleMapsId = appleMapsId;
            return this;
        }

        /// <summary>
        /// Sets the branch working hours.
        /// </summary>
        public BranchRequestBuilder<T> WithWorkingHours(WorkingHours workingHours)
        {
            _request.WorkingHours = workingHours;
            return this;
        }

        /// <summary>
        /// Sets the hero image file (multipart requests only).
        /// </summary>
        public BranchRequestBuilder<T> WithHeroImage(string filePath)
        {
            // For a non-multipart T the call does nothing, and FromFile is not called, so no file
            // is opened.
            if (_request is BranchMultipartRequest multipartRequest)
            {
                // The file is opened now, so a bad path fails at this call rather than at Build.
                var fileUpload = FileUpload.FromFile(filePath);
                multipartRequest.HeroImage = fileUpload;
                // Tracked so the upload is released with the request even if a later call replaces
                // the hero image.
                _request.TrackDisposable(fileUpload);
            }
            return this;
        }

        /// <summary>
        /// Sets the hero image from a stream (multipart requests only).
        /// </summary>
        public BranchRequestBuilder<T> WithHeroImage(Stream stream, string fileName, string contentType = null)
        {
            if (_request is BranchMultipartRequest multipartRequest)
            {
                // ownsStream is true, so disposing the request also disposes the caller's stream;
                // the caller should not keep using it.
                var fileUpload = new FileUpload(stream, fileName, contentType, ownsStream: true);
                multipartRequest.HeroImage = fileUpload;
                _request.TrackDisposable(fileUpload);
            }
            return this;
        }

        /// <summary>
        /// Sets the banner image file (multipart requests only).
        /// </summary>
        public BranchRequestBuilder<T> WithBannerImage(string filePath)
        {
            if (_request is BranchMultipartRequest multipartRequest)
            {
                // Opened immediately; a bad path fails at this call.
                var fileUpload = FileUpload.FromFile(filePath);
                multipartRequest.BannerImage = fileUpload;
                _request.TrackDisposable(fileUpload);
            }
            return this;
        }

        /// <summary>
        /// Sets the banner image from a stream (multipart requests only).
        /// </summary>
        public BranchRequestBuilder<T> WithBannerImage(Stream stream, string fileName, string contentType = null)
        {
            if (_request is BranchMultipartRequest multipartRequest)
            {
                // The request takes ownership of the stream, as with the hero image.
                var fileUpload = new FileUpload(stream, fileName, contentType, ownsStream: true);
                multipartRequest.BannerImage = fileUpload;
                _request.TrackDisposable(fileUpload);
            }
            return this;
        }

        /// <summary>
        /// Adds a photo file (multipart requests only).
        /// </summary>
        public BranchRequestBuilder<T> AddPhoto(string filePath)
        {
            if (_request is BranchMultipartRequest multipartRequest)
            {
                // The list is created lazily, so Photos stays null when no photo is added.
                if (multipartRequest.Photos == null)
                    multipartRequest.Photos = new List<FileUpload>();
                // Each added photo counts toward the 20-photo limit enforced at Build.
                var fileUpload = FileUpload.FromFile(filePath);
                multipartRequest.Photos.Add(fileUpload);
                _request.TrackDisposable(fileUpload);
            }
            return this;
        }

        /// <summary>
        /// Adds a photo from a stream (multipart requests only).
        /// </summary>
        public BranchRequestBuilder<T> AddPhoto(Stream stream, string fileName, string contentType = null)
        {
            if (_request is BranchMultipartRequest multipartRequest)
            {
                if (multipartRequest.Photos == null)
                    multipartRequest.Photos = new List<FileUpload>();
                // The stream is owned and disposed with the request.
                var fileUpload = new FileUpload(stream, fileName, contentType, ownsStream: true);
                multipartRequest.Photos.Add(fileUpload);
                _request.TrackDisposable(fileUpload);
            }
            return this;
        }

        /// <summary>
        /// Adds multiple photo files (multipart requests only).
        /// </summary>
        public BranchRequestBuilder<T> AddPhotos(params string[] filePaths)
        {
            // A null array throws here. Paths are opened one at a time, so if one fails, the
            // photos already added stay on the request.
            foreach (var filePath in filePaths)
            {
                AddPhoto(filePath);
            }
            return this;
        }

        /// <summary>
        /// Builds and validates the branch request.
        /// </summary>
        public T Build()
        {
            // Each Build reports only the errors of the request as it is now.
            _validationErrors.Clear();

            // Perform validation
            var validationContext = new ValidationContext(_request);
            // Receives attribute results from TryValidateObject, and the custom ones when those pass.
            var results = new List<ValidationResult>();

            // Standard validation
            if (!Validator.TryValidateObject(_request, validationContext, results, validateAllProperties: true))
            {
                // validateAllProperties is true, so MaxLength, MinLength, RegularExpression and
                // EmailAddress are checked as well as Required.
                _validationErrors.AddRange(results);
            }

            // Custom validation
            // The validator runs the custom rules itself only when every attribute passes, so only
            // the custom results it has not already reported are appended.
            var customResults = _request.Validate(validationContext)
                .Where(c => results.All(r => r.ErrorMessage != c.ErrorMessage)).ToList();
            if (customResults.Count > 0)
            {
                _validationErrors.AddRange(customResults);
            }

            if (_validationErrors.Count > 0)
            {
                // All messages are joined with "; " into a single exception message.
                var errors = string.Join("; ", _validationErrors.Select(r => r.ErrorMessage));
                // Each error is keyed by its first member name; a result with no member name gets
                // "Unknown".
                throw new CalrezoValidationException(
                    $"Branch request validation failed: {errors}",
                    validationErrors: null)
                {
                    ValidationErrors = _validationErrors.Select(r => new ValidationError(
                        r.MemberNames.FirstOrDefault() ?? "Unknown",
                        r.ErrorMessage ?? "Unknown error")).ToList().AsReadOnly()
                };
            }

            // The request goes back unwrapped; the caller owns it and must dispose it to release
            // the uploads.
            return _request;
        }
    }

    /// <summary>
    /// Response model for branch creation.
    /// </summary>
    public sealed class BranchCreateResponse
    {
        /// <summary>
        /// Operation success indicator.
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; }

        /// <summary>
        /// Status message.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// Creation response data.
        /// </summary>
        [JsonProperty("data")]
        public BranchCreateData Data { get; set; } = new BranchCreateData();

        /// <summary>
        /// Response timestamp.
        /// </summary>
        [JsonProperty("timestamp")]
        [JsonConverter(typeof(CalrezoDateTimeConverter))]
        public DateTime Timestamp { get; set; }
    }

    /// <summary>
    /// Data container for branch creation response.
    /// </summary>
    public sealed class BranchCreateData
    {
        /// <summary>
        /// CalreZo-generated unique branch identifier.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// Client-provided branch identifier.
        /// </summary>
        [JsonProperty("iv_id")]
        public string IvId { get; set; } = string.Empty;
    }

    /// <summary>
    /// Response model for branch update.
    /// </summary>
    public sealed class BranchUpdateResponse
    {
        /// <summary>
        /// Operation success indicator.
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; }

        /// <summary>
        /// Status message.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// Update response data.
        /// </summary>
        [JsonProperty("data")]
        public BranchUpdateData Data { get; set; } = new BranchUpdateData();

        /// <summary>
        /// Response timestamp.
        /// </summary>
        [JsonProperty("timestamp")]
        [JsonConverter(typeof(CalrezoDateTimeConverter))]
        public DateTime Timestamp { get; set; }
    }

    /// <summary>
    /// Data container for branch update response.
    /// </summary>
    public sealed class BranchUpdateData
    {
        /// <summary>
        /// Client-provided branch identifier.
        /// </summary>
        [JsonProperty("iv_id")]
        public string IvId { get; set; } = string.Empty;
    }

    /// <summary>
    /// Response model representing branch data.
    /// </summary>
    public sealed class BranchResponse
    {
        /// <summary>
        /// CalreZo-generated unique branch identifier.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// Client-provided branch identifier.
        /// </summary>
        [JsonProperty("iv_id")]
        public string IvId { get; set; } = string.Empty;

        /// <summary>
        /// Branch name in English.
        /// </summary>
        [JsonProperty("name_en")]
        public string NameEn { get; set; } = string.Empty;

        /// <summary>
        /// Branch name in Arabic.
        /// </summary>
        [JsonProperty("name_ar")]
        public string NameAr { get; set; } = string.Empty;

        /// <summary>
        /// Geographic location of the branch.
        /// </summary>
        [JsonProperty("location")]
        public Location Location { get; set; } = new Location();

        /// <summary>
        /// Branch latitude coordinate (deprecated - use Location.Lat).
        /// </summary>
        [JsonProperty("latitude")]
        [System.Obsolete("Use Location.Lat instead")]
        public double? Latitude { get; set; }

        /// <summary>
        /// Branch longitude coordinate (deprecated - use Location.Lon).
        /// </summary>
        [JsonProperty("longitude")]
        [System.Obsolete("Use Location.Lon instead")]
        public double? Longitude { get; set; }

        /// <summary>
        /// Whether the branch is currently active.
        /// </summary>
        [JsonProperty("active")]
        public bool Active { get; set; }

        /// <summary>
        /// Branch status.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; } = "New";

        /// <summary>
        /// Branch contact email.
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Banner image URL.
        /// </summary>
        [JsonProperty("banner_image")]
        public string BannerImage { get; set; }

        /// <summary>
        /// Hero image URL.
        /// </summary>
        [JsonProperty("hero_image")]
        public string HeroImage { get; set; }

        /// <summary>
        /// List of photo URLs.
        /// </summary>
        [JsonProperty("photos")]
        public List<string> Photos { get; set; }

        /// <summary>
        /// Google Maps place ID.
        /// </summary>
        [JsonProperty("google_maps_id")]
        public string GoogleMapsId { get; set; }

        /// <summary>
        /// Apple Maps place ID.
        /// </summary>
        [JsonProperty("apple_maps_id")]
        public string AppleMapsId { get; set; }

        /// <summary>
        /// Branch working hours.
        /// </summary>
        [JsonProperty("working_hours")]
        public WorkingHours WorkingHours { get; set; }

        /// <summary>
        /// Change detection hash.
        /// </summary>
        [JsonProperty("hash")]
        public string Hash { get; set; }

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

    /// <summary>
    /// Request model for listing branches with pagination and filtering.
    /// </summary>
    public sealed class BranchListRequest : IValidatableObject
    {
        /// <summary>
        /// Page number (1-based).
        /// </summary>
        [Range(1, int.MaxValue)]
        public int Page { get; set; } = 1;

        /// <summary>
        /// Number of items per page.
        /// </summary>
        [Range(1, 100)]
        public int Limit { get; set; } = 20;

        /// <summary>
        /// Sort field (prefix with - for descending).
        /// </summary>
        public string Sort { get; set; } = "-created";

        /// <summary>
        /// Filter by active status.
        /// </summary>
        public bool? Active { get; set; }

        /// <summary>
        /// Filter by branch status.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public BranchStatus? Status { get; set; }

        /// <summary>
        /// Search term for branch names.
        /// </summary>
        [MaxLength(100)]
        public string Search { get; set; }

        /// <summary>
        /// Filter by latitude (proximity search center).
        /// </summary>
        [Range(-90, 90)]
        public double? NearLat { get; set; }

        /// <summary>
        /// Filter by longitude (proximity search center).
        /// </summary>
        [Range(-180, 180)]
        public double? NearLon { get; set; }

        /// <summary>
        /// Proximity search radius in kilometers.
        /// </summary>
        [Range(0.1, 100)]
        public double RadiusKm { get; set; } = 10.0;

        /// <summary>
        /// Validates the list request parameters.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Validate proximity search parameters
            if ((NearLat.HasValue && !NearLon.HasValue) || (!NearLat.HasValue && NearLon.HasValue))
            {
                // Triggers when exactly one coordinate is set; setting neither disables proximity
                // search.
                yield return new ValidationResult(
                    "Both NearLat and NearLon must be provided for proximity search",
                    new[] { nameof(NearLat), nameof(NearLon) });
            }

            // Validate sort options
            var validSortOptions = new[]
            {
                "created", "-created", "updated", "-updated",
                "name_en", "-name_en", "name_ar", "-name_ar"
            };

            // The match is case-sensitive, and a null or blank Sort skips the check.
            if (!string.IsNullOrWhiteSpace(Sort) && !validSortOptions.Contains(Sort))
            {
                // The message lists every accepted value so a caller can correct the field.
                yield return new ValidationResult(
                    $"Invalid sort field. Valid options: {string.Join(", ", validSortOptions)}",
                    new[] { nameof(Sort) });
            }
        }

        /// <summary>
        /// Indicates whether the specified object is equal to the current object.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Only BranchListRequest instances compare equal; any other type gives false.
            var other = obj as BranchListRequest;
            if (other == null) return false;
            // Every field compares exactly except RadiusKm, which counts as equal within 0.001 km,
            // so 10.0 and 10.0005 match.
            return Page == other.Page &&
                   Limit == other.Limit &&
                   Sort == other.Sort &&
                   Active == other.Active &&
                   Status == other.Status &&
                   Search == other.Search &&
                   NearLat == other.NearLat &&
                   NearLon == other.NearLon &&
                   Math.Abs(RadiusKm - other.RadiusKm) < 0.001;
        }

        /// <summary>
        /// Returns a hash code for this BranchListRequest.
        /// </summary>
        public override int GetHashCode()
        {
            // Overflow from the multiplications wraps instead of throwing.
            unchecked
            {
                // Seed 17 and multiplier 23 fold each field in order, so the order of the lines
                // below changes the result.
                var hash = 17;
                hash = hash * 23 + Page.GetHashCode();
                hash = hash * 23 + Limit.GetHashCode();
                // A null field contributes 0.
                hash = hash * 23 + (Sort?.GetHashCode() ?? 0);
                hash = hash * 23 + (Active?.GetHashCode() ?? 0);
                hash = hash * 23 + (Status?.GetHashCode() ?? 0);
                hash = hash * 23 + (Search?.GetHashCode() ?? 0);
                hash = hash * 23 + (NearLat?.GetHashCode() ?? 0);
                hash = hash * 23 + (NearLon?.GetHashCode() ?? 0);
                // RadiusKm is left out: Equals compares it with a tolerance, so requests it calls
                // equal must hash alike.
                return hash;
            }
        }
    }

    /// <summary>
    /// Response model for branch listing.
    /// </summary>
    public sealed class BranchListResponse
    {
        /// <summary>
        /// List of branches.
        /// </summary>
        [JsonProperty("branches")]
        public List<BranchResponse> Branches { get; set; } = new List<BranchResponse>();

        /// <summary>
        /// Pagination metadata.
        /// </summary>
        [JsonProperty("pagination")]
        public PaginationMeta Pagination { get; set; }

        /// <summary>
        /// Additional metadata.
        /// </summary>
        [JsonProperty("meta")]
        public Dictionary<string, object> Meta { get; set; }
    }
}
