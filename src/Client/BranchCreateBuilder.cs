/*
 * Builds a branch-creation request step by step and hands it to the branch service, either as a
 * JSON request or as a multipart request carrying image files. Setters check their arguments as
 * they are called: blank values throw at once, and length and range rules go to a shared
 * validation context. ExecuteInternalAsync checks that context and the required fields again, then
 * runs the create call through the resilience policy with the builder's timeout, retry count and
 * metadata. Images come from FileUpload objects, byte arrays or file paths. Those added while
 * auto-disposal is on are collected and released by Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Exceptions;
using BridaRio.Logging;
using BridaRio.Models;
using BridaRio.Services;

namespace BridaRio.Client
{
    /// <summary>
    /// Modern, fluent builder for creating Calrezo branches with enhanced multipart image upload support
    /// </summary>
    public sealed class BranchCreateBuilder : BuilderBase<BranchCreateBuilder, BranchResponse>, IDisposable
    {
        /// <summary>
        /// Service that performs the actual create call. ExecuteJsonAsync uses CreateAsync and
        /// ExecuteMultipartAsync uses CreateWithImagesAsync.
        /// </summary>
        private readonly IBranchService _service;
        /// <summary>
        /// Wraps the create call in ExecuteInternalAsync and receives the builder's timeout, retry
        /// count and metadata through a ResilienceContext.
        /// </summary>
        private readonly IResiliencePolicy _resiliencePolicy;
        /// <summary>
        /// Uploads registered for release by Dispose. An upload is added only if auto-disposal is
        /// on at the moment it is attached, so WithAutoDisposeFiles must be called before the image
        /// methods to affect them.
        /// </summary>
        private readonly ConcurrentBag<IDisposable> _disposables = new ConcurrentBag<IDisposable>();
        /// <summary>
        /// Collects the per-field rules from WithId, WithName, AtLocation and WithEmail.
        /// ExecuteInternalAsync calls ThrowIfInvalid on it before building any request.
        /// </summary>
        private readonly ValidationContext _validationContext = new ValidationContext();

        // Core branch properties
        private string _ivId = "";
        /// <summary>
        /// The names start empty like the ID, so a builder that never calls WithName fails the
        /// required-field checks.
        /// </summary>
        private string _nameEn = "";
        private string _nameAr = "";
        /// <summary>
        /// Null until AtLocation is called. Null and the point (0, 0) are both treated as missing.
        /// </summary>
        private Location _location;
        private string _email;
        /// <summary>
        /// Nullable so an unset status is passed on as null. It is sent alongside _active, not in
        /// place of it.
        /// </summary>
        private BranchStatus? _status;
        private bool _active = true;
        private WorkingHours _workingHours;
        private string _googleMapsId;
        private string _appleMapsId;

        // Image files for multipart upload
        private FileUpload _heroImageFile;
        private FileUpload _bannerImageFile;
        /// <summary>
        /// Null until photos are attached. WithImageFiles and WithImageBytes replace the whole
        /// list, while WithImageFilesAsync appends to it.
        /// </summary>
        private List<FileUpload> _photoFiles;

        // Configuration
        private bool _autoDisposeFiles = true;
        /// <summary>
        /// Handed to the resilience policy, not to the HTTP layer directly. WithUploadConfiguration
        /// keeps it above zero and at most one hour.
        /// </summary>
        private TimeSpan _uploadTimeout = TimeSpan.FromMinutes(5);
        private int _maxRetries = 3;
        private bool _validateImageContent = true;
        /// <summary>
        /// Set by the image-file methods and cleared by the URL methods. It is only a request:
        /// ExecuteCreateAsync also needs at least one image to go multipart.
        /// </summary>
        private bool _useMultipart = false;

        // Metadata for business rules
        private readonly Dictionary<string, object> _metadata = new Dictionary<string, object>();

        /// <summary>
        /// Internal, so callers get builders from inside the assembly. The error handler and the
        /// optional logger go to the base class, which is why logging is always written as Logger?.
        /// </summary>
        internal BranchCreateBuilder(
            IBranchService service,
            ErrorHandler errorHandler,
            ICalrezoLogger? logger,
            IResiliencePolicy resiliencePolicy)
            : base(errorHandler, logger)
        {
            // Both dependencies are required up front, so a builder is never created that could
            // fail later for lack of a service or policy.
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _resiliencePolicy = resiliencePolicy ?? throw new ArgumentNullException(nameof(resiliencePolicy));

            // Set up default validations
            RegisterCoreValidations();
        }

        /// <summary>
        /// Sets the unique branch identifier
        /// </summary>
        public BranchCreateBuilder WithId(string ivId)
        {
            if (string.IsNullOrWhiteSpace(ivId))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(ivId));

            // A blank ID has already thrown above, so this rule only sees non-blank values. A
            // 101-character ID fails here.
            _validationContext.ValidateField(nameof(ivId), ivId, id => id.Length <= 100,
                "Branch ID cannot exceed 100 characters");

            _ivId = ivId;
            return this;
        }

        /// <summary>
        /// Sets the branch name in both English and Arabic
        /// </summary>
        public BranchCreateBuilder WithName(string nameEn, string nameAr)
        {
            if (string.IsNullOrWhiteSpace(nameEn))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(nameEn));
            if (string.IsNullOrWhiteSpace(nameAr))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(nameAr));

            // Both names must be present together. Each is limited to 500 characters
            // independently, so a 500-character English name with a short Arabic name passes.
            _validationContext.ValidateField(nameof(nameEn), nameEn, n => n.Length <= 500,
                "English name cannot exceed 500 characters");
            _validationContext.ValidateField(nameof(nameAr), nameAr, n => n.Length <= 500,
                "Arabic name cannot exceed 500 characters");

            _nameEn = nameEn;
            _nameAr = nameAr;
            return this;
        }

        /// <summary>
        /// Sets the branch location coordinates
        /// </summary>
        public BranchCreateBuilder AtLocation(double lat, double lon)
        {
            // Bounds are inclusive: 90 and -180 pass, while 90.5 fails.
            _validationContext.ValidateField("latitude", lat, v => v >= -90 && v <= 90,
                "Latitude must be between -90 and 90");
            _validationContext.ValidateField("longitude", lon, v => v >= -180 && v <= 180,
                "Longitude must be between -180 and 180");

            // The Location is built from the values as given. The separate (0, 0) rule is applied
            // only at execution time.
            _location = new Location { Lat = lat, Lon = lon };
            return this;
        }

        /// <summary>
        /// Sets the branch contact email
        /// </summary>
        public BranchCreateBuilder WithEmail(string email)
        {
            // Null or blank email skips the format check and is stored as given, so the email
            // stays optional.
            if (!string.IsNullOrWhiteSpace(email))
            {
                _validationContext.ValidateField(nameof(email), email, IsValidEmail,
                    "Invalid email format");
            }

            _email = email;
            return this;
        }

        /// <summary>
        /// Sets the branch status explicitly
        /// </summary>
        public BranchCreateBuilder WithStatus(BranchStatus status)
        {
            _status = status;
            return this;
        }

        /// <summary>
        /// Sets whether the branch is active (legacy support)
        /// </summary>
        public BranchCreateBuilder AsActive(bool active = true)
        {
            // Defaults to true. It is sent in both request kinds even when WithStatus has also
            // been called.
            _active = active;
            return this;
        }

        /// <summary>
        /// Sets the branch working hours
        /// </summary>
        public BranchCreateBuilder WithWorkingHours(Action<WorkingHoursBuilder> configure)
        {
            // The configure callback runs at once on a fresh builder, so each call replaces any
            // earlier working hours instead of merging with them.
            var builder = new WorkingHoursBuilder();
            configure(builder);
            _workingHours = builder.Build();
            return this;
        }

        /// <summary>
        /// Sets maps integration IDs
        /// </summary>
        public BranchCreateBuilder WithMapsIds(string? googleMapsId = null, string? appleMapsId = null)
        {
            // Calling with no arguments clears both IDs back to null.
            _googleMapsId = googleMapsId;
            _appleMapsId = appleMapsId;
            return this;
        }

        /// <summary>
        /// Adds custom metadata for business rules and validation
        /// </summary>
        public BranchCreateBuilder WithMetadata(string key, object value)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(key));
            // A repeated key overwrites the earlier value. The same dictionary instance becomes
            // the resilience context's Metadata during execution.
            _metadata[key] = value ?? throw new ArgumentNullException(nameof(value));
            return this;
        }

        /// <summary>
        /// Sets branch image URLs (deprecated for JSON approach since branch service doesn't support URL-based images)
        /// </summary>
        [Obsolete("Branch service does not accept URL-based images in JSON format. Use WithImageFiles instead for image uploads.")]
        public BranchCreateBuilder WithImages(string? heroImage = null, string? bannerImage = null, params string[] photos)
        {
            // The image arguments are not stored. Only this warning and the mode change below
            // happen.
            Logger?.LogWarning("WithImages is deprecated for URL-based images. The branch service does not support URL-based images in the request. Use WithImageFiles for image uploads.");
            // Calling this after an image-file method turns multipart off again, so the attached
            // files would not be sent.
            _useMultipart = false; // URL-based images don't warrant multipart
            return this;
        }

        /// <summary>
        /// Sets branch image URLs using modern naming convention (deprecated for the same reason as WithImages)
        /// </summary>
        [Obsolete("Branch service does not accept URL-based images in JSON format. Use WithImageFiles instead for image uploads.")]
        public BranchCreateBuilder WithImageUrls(string? heroImage = null, string? bannerImage = null, params string[] photos)
        {
            // Passes its arguments through unchanged, so it behaves exactly like WithImages.
            return WithImages(heroImage, bannerImage, photos); // Delegate to deprecated method
        }

        /// <summary>
        /// Sets image files directly for multipart upload
        /// </summary>
        public BranchCreateBuilder WithImageFiles(
            FileUpload? heroImage = null,
            FileUpload? bannerImage = null,
            params FileUpload[] photos)
        {
            // Each file is size- and type-checked before it is stored. A failing file throws
            // before it is assigned or registered for disposal.
            if (heroImage != null)
            {
                ValidateImageFile(heroImage, "hero image");
                _heroImageFile = heroImage;
                if (_autoDisposeFiles)
                    _disposables.Add(heroImage);
            }

            if (bannerImage != null)
            {
                ValidateImageFile(bannerImage, "banner image");
                _bannerImageFile = bannerImage;
                if (_autoDisposeFiles)
                    _disposables.Add(bannerImage);
            }

            // Photos given in a later call replace the earlier photo list. The earlier files stay
            // in _disposables.
            if (photos.Length > 0)
            {
                _photoFiles = new List<FileUpload>();
                for (int i = 0; i < photos.Length; i++)
                {
                    // Photo labels in messages are one-based, so the first photo is reported as
                    // "photo 1".
                    ValidateImageFile(photos[i], $"photo {i + 1}");
                    _photoFiles.Add(photos[i]);
                    if (_autoDisposeFiles)
                        _disposables.Add(photos[i]);
                }
            }

            // Set even when no argument is given. ExecuteCreateAsync then still falls back to JSON
            // because there is no image.
            _useMultipart = true;
            return this;
        }

        /// <summary>
        /// Sets image files from file paths for multipart upload
        /// </summary>
        public async Task<BranchCreateBuilder> WithImageFilesAsync(
            string? heroImagePath = null,
            string? bannerImagePath = null,
            params string[] photoPaths)
        {
            // Every path is loaded concurrently. The tag in each tuple tells the loop below where
            // its file belongs.
            var tasks = new List<Task<Tuple<string, FileUpload>>>();

            if (!string.IsNullOrWhiteSpace(heroImagePath))
                tasks.Add(LoadImageFileAsync(heroImagePath!, "hero"));

            if (!string.IsNullOrWhiteSpace(bannerImagePath))
                tasks.Add(LoadImageFileAsync(bannerImagePath!, "banner"));

            if (photoPaths.Length > 0)
                tasks.AddRange(photoPaths.Select((path, i) => LoadImageFileAsync(path, $"photo_{i}")));

            Tuple<string, FileUpload>[] results;
            try
            {
                results = await Task.WhenAll(tasks).ConfigureAwait(false);
            }
            catch
            {
                // Only tasks that completed hold an upload. Faulted ones released theirs inside
                // LoadImageFileAsync.
                foreach (var loaded in tasks.Where(t => t.Status == TaskStatus.RanToCompletion))
                    loaded.Result.Item2.Dispose();
                throw;
            }

            // Results come back in the order the tasks were added, so photos keep the order of
            // photoPaths. A file that fails to load makes WhenAll throw, and the files that did
            // load are disposed above, since none of them is stored.
            foreach (var (type, file) in results)
            {
                switch (type)
                {
                    case "hero":
                        _heroImageFile = file;
                        break;
                    case "banner":
                        _bannerImageFile = file;
                        break;
                    default:
                        // Unlike the synchronous methods, this appends, so photos from several
                        // calls accumulate.
                        _photoFiles ??= new List<FileUpload>();
                        _photoFiles.Add(file);
                        break;
                }

                if (_autoDisposeFiles)
                    _disposables.Add(file);
            }

            _useMultipart = true;
            return this;
        }

        /// <summary>
        /// Creates image files from byte arrays for multipart upload
        /// </summary>
        public BranchCreateBuilder WithImageBytes(
            Tuple<byte[], string>? heroImage = null,
            Tuple<byte[], string>? bannerImage = null,
            params Tuple<byte[], string>[] photos)
        {
            // Byte images get only the emptiness, size and file-name checks, not the content-type
            // check that FileUpload inputs get.
            if (heroImage != null)
            {
                ValidateImageData(heroImage.Item1, heroImage.Item2, "hero image");
                // The tuple's second item is used as the file name.
                _heroImageFile = FileUpload.FromBytes(heroImage.Item1, heroImage.Item2);
                if (_autoDisposeFiles)
                    _disposables.Add(_heroImageFile);
            }

            if (bannerImage != null)
            {
                ValidateImageData(bannerImage.Item1, bannerImage.Item2, "banner image");
                _bannerImageFile = FileUpload.FromBytes(bannerImage.Item1, bannerImage.Item2);
                if (_autoDisposeFiles)
                    _disposables.Add(_bannerImageFile);
            }

            if (photos.Length > 0)
            {
                _photoFiles = new List<FileUpload>();
                for (int i = 0; i < photos.Length; i++)
                {
                    ValidateImageData(photos[i].Item1, photos[i].Item2, $"photo {i + 1}");
                    var file = FileUpload.FromBytes(photos[i].Item1, photos[i].Item2);
                    _photoFiles.Add(file);
                    if (_autoDisposeFiles)
                        _disposables.Add(file);
                }
            }

            _useMultipart = true;
            return this;
        }

        /// <summary>
        /// Configures automatic disposal of file uploads
        /// </summary>
        public BranchCreateBuilder WithAutoDisposeFiles(bool autoDispose = true)
        {
            _autoDisposeFiles = autoDispose;
            return this;
        }

        /// <summary>
        /// Configures upload timeout and retry behavior
        /// </summary>
        public BranchCreateBuilder WithUploadConfiguration(
            TimeSpan? timeout = null,
            int? maxRetries = null,
            bool? validateContent = null)
        {
            if (timeout.HasValue)
            {
                // Zero is rejected and exactly one hour is accepted, despite what the message
                // says.
                if (timeout.Value <= TimeSpan.Zero || timeout.Value > TimeSpan.FromHours(1))
                    throw new ArgumentOutOfRangeException(nameof(timeout), "Timeout must be between 0 and 1 hour");
                _uploadTimeout = timeout.Value;
            }

            if (maxRetries.HasValue)
            {
                // Both ends are inclusive: 0 and 10 pass, while 11 throws. A null argument leaves
                // the current value unchanged.
                if (maxRetries.Value < 0 || maxRetries.Value > 10)
                    throw new ArgumentOutOfRangeException(nameof(maxRetries), "Max retries must be between 0 and 10");
                _maxRetries = maxRetries.Value;
            }

            if (validateContent.HasValue)
                _validateImageContent = validateContent.Value;

            return this;
        }

        protected override async Task<BranchResponse> ExecuteInternalAsync(CancellationToken cancellationToken)
        {
            // The stopwatch times the whole attempt, including validation and every retry, for the
            // log lines and the exception's OperationDuration.
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            // A fresh ID per execution ties the start, success and failure log entries together.
            var operationId = Guid.NewGuid();

            try
            {
                // Validate all inputs
                _validationContext.ThrowIfInvalid();
                // ValidateRequest repeats the required-field checks also registered in
                // RegisterCoreValidations, and throws a validation exception listing every missing
                // field.
                ValidateRequest();

                // Determine if we should use multipart
                var uploadMethod = _useMultipart ? "multipart" : "JSON";

                Logger?.LogDebug("Starting branch creation {0} for {1} using {2} method",
                    operationId, _ivId, uploadMethod);

                // Create branch using resilience policy and capture result so our return is bound to policy completion
                var result = await _resiliencePolicy.ExecuteAsync(async ct =>
                {
                    // This runs once per attempt the policy makes, so every retry rebuilds its
                    // request from the builder's current fields.
                    return await ExecuteCreateAsync(ct);
                }, cancellationToken, new ResilienceContext
                {
                    OperationKey = $"branch_create_{_ivId}",
                    Metadata = _metadata,
                    Timeout = _uploadTimeout,
                    MaxRetries = _maxRetries
                }).ConfigureAwait(false);

                Logger?.LogInformation("Branch creation {0} completed successfully in {1}ms",
                    operationId, stopwatch.ElapsedMilliseconds);

                return result;
            }
            catch (Exception ex)
            {
                // Every failure, including validation and cancellation, ends up here and is
                // rethrown as an operation exception whose inner exception is the original.
                Logger?.LogError(ex, "Branch creation {0} failed after {1}ms", operationId, stopwatch.ElapsedMilliseconds);
                var operationException = new CalrezoOperationException($"Failed to create branch {_ivId}", ex);
                operationException.WithOperationName("CreateAsync");
                operationException.OperationDuration = stopwatch.Elapsed;
                throw operationException;
            }
        }

        private async Task<BranchResponse> ExecuteCreateAsync(CancellationToken cancellationToken)
        {
            // Multipart needs both the flag and an image. For example, WithImageFiles() with no
            // arguments leaves zero images, so the JSON path runs.
            if (_useMultipart && (_heroImageFile != null || _bannerImageFile != null || (_photoFiles?.Count > 0)))
            {
                return await ExecuteMultipartAsync(cancellationToken).ConfigureAwait(false);
            }

            return await ExecuteJsonAsync(cancellationToken).ConfigureAwait(false);
        }

        private async Task<BranchResponse> ExecuteMultipartAsync(CancellationToken cancellationToken)
        {
            // The request is disposed when this method returns, after the service call has
            // completed.
            using var request = new BranchMultipartRequest
            {
                IvId = _ivId,
                NameEn = _nameEn,
                NameAr = _nameAr,
                Location = _location,
                Email = _email,
                Status = _status,
                Active = _active,
                WorkingHours = _workingHours,
                HeroImage = _heroImageFile,
                BannerImage = _bannerImageFile,
                Photos = _photoFiles?.ToList(),
                GoogleMapsId = _googleMapsId,
                AppleMapsId = _appleMapsId
            };

            Logger?.LogInformation("Creating branch {0} with multipart request containing {1} images",
                _ivId, CountImages(request));

            return await _service.CreateWithImagesAsync(request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Image fields are left out here, because the JSON request type carries no images.
        /// </summary>
        private async Task<BranchResponse> ExecuteJsonAsync(CancellationToken cancellationToken)
        {
            // Fallback to JSON method when no file uploads
            var request = new BranchRequest
            {
                IvId = _ivId,
                NameEn = _nameEn,
                NameAr = _nameAr,
                Location = _location,
                Email = _email,
                Status = _status,
                Active = _active,
                WorkingHours = _workingHours,
                GoogleMapsId = _googleMapsId,
                AppleMapsId = _appleMapsId
            };

            Logger?.LogInformation("Creating branch {0} with JSON request", _ivId);

            return await _service.CreateAsync(request, cancellationToken).ConfigureAwait(false);
        }

        private void RegisterCoreValidations()
        {
            // The lambdas read the fields when they are evaluated, not when registered, so values
            // set after construction are seen.
            Validate(() => Task.FromResult(!string.IsNullOrWhiteSpace(_ivId)),
                    "Branch ID is required")
                .Validate(() => Task.FromResult(!string.IsNullOrWhiteSpace(_nameEn)),
                    "English name is required")
                .Validate(() => Task.FromResult(!string.IsNullOrWhiteSpace(_nameAr)),
                    "Arabic name is required")
                .Validate(() => Task.FromResult(_location != null && (_location.Lat != 0 || _location.Lon != 0)),
                    "Valid location is required");
        }

        private void ValidateRequest()
        {
            // All failures are gathered before throwing. Missing ID and Arabic name give "Branch
            // validation failed: Branch ID is required, Arabic name is required".
            var errors = new List<string>();

            if (string.IsNullOrWhiteSpace(_ivId))
                errors.Add("Branch ID is required");

            if (string.IsNullOrWhiteSpace(_nameEn))
                errors.Add("English name is required");

            if (string.IsNullOrWhiteSpace(_nameAr))
                errors.Add("Arabic name is required");

            if (_location == null || (_location.Lat == 0 && _location.Lon == 0))
                errors.Add("Valid location is required");

            if (errors.Count > 0)
            {
                throw new CalrezoValidationException(
                    $"Branch validation failed: {string.Join(", ", errors)}",
                    errors.ToDictionary(e => e, e => (object)e));
            }
        }

        private static void ValidateImageFile(FileUpload file, string imageName)
        {
            var allowedTypes = new[] { "image/jpeg", "image/png", "image/gif", "image/webp" };

            // Size validation (10MB max)
            if (file.ContentLength > 10 * 1024 * 1024)
                throw new ArgumentException($"{imageName} exceeds maximum size of {10}MB");

            // Content type validation
            if (!allowedTypes.Contains(file.ContentType.ToLowerInvariant()))
                throw new ArgumentException($"{imageName} has invalid content type. Allowed types: {string.Join(", ", allowedTypes)}");
        }

        private static void ValidateImageData(byte[] data, string fileName, string imageName)
        {
            // Empty data is rejected before the size check, so a zero-length array gets the
            // "cannot be empty" message.
            if (data == null || data.Length == 0)
                throw new ArgumentException($"{imageName} data cannot be empty");

            if (data.Length > 10 * 1024 * 1024)
                throw new ArgumentException($"{imageName} exceeds maximum size of {10}MB");

            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentException($"{imageName} filename cannot be empty");
        }

        private static async Task<Tuple<string, FileUpload>> LoadImageFileAsync(string filePath, string type)
        {
            FileUpload? fileUpload = null;
            try
            {
                // The file is loaded on a thread-pool thread, so WhenAll in WithImageFilesAsync
                // can load several paths at once.
                fileUpload = await Task.Run(() => FileUpload.FromFile(filePath)).ConfigureAwait(false);
                // The type tag serves as the image name, so errors read like "hero exceeds maximum
                // size".
                ValidateImageFile(fileUpload, type);
                return Tuple.Create(type, fileUpload);
            }
            catch (FileNotFoundException)
            {
                // No upload exists yet when the file is missing or unreadable, so nothing needs
                // disposing in these two branches.
                throw new ArgumentException($"Image file not found: {filePath}");
            }
            catch (UnauthorizedAccessException)
            {
                throw new ArgumentException($"Access denied to image file: {filePath}");
            }
            catch (Exception ex)
            {
                // A file that loaded but failed validation is released here.
                fileUpload?.Dispose();
                // This branch also catches the ArgumentException from ValidateImageFile and wraps
                // it with the path.
                throw new ArgumentException($"Failed to load image file: {filePath}", ex);
            }
        }

        private static bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        private static int CountImages(BranchMultipartRequest request)
        {
            int count = 0;
            if (request.HeroImage != null) count++;
            if (request.BannerImage != null) count++;
            // Counts photos from the request's own copied list, which ExecuteMultipartAsync logs.
            if (request.Photos != null) count += request.Photos.Count;
            return count;
        }

        /// <summary>
        /// Disposes all file uploads and resources
        /// </summary>
        public void Dispose()
        {
            // If auto-disposal is off when Dispose runs, uploads registered earlier stay open and
            // remain in the bag.
            if (!_autoDisposeFiles)
                return;

            foreach (var disposable in _disposables)
            {
                try
                {
                    disposable.Dispose();
                }
                catch (Exception ex)
                {
                    // A failing upload is logged and skipped, so one bad Dispose does not stop the
                    // rest from being released.
                    Logger?.LogError(ex, "Error disposing file upload resource");
                }
            }

            // The bag is emptied after the loop, so a second Dispose call does not dispose the
            // same uploads again.
            while (_disposables.TryTake(out _)) { }
        }
    }
}
