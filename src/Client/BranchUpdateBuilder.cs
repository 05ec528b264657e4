/*
 * Collects partial changes to one branch, identified by its IvId, and sends them either as a JSON
 * update or as a multipart update that carries image files. Setters store values, pass field
 * checks to the validation context and record the request property name of each changed field.
 * Image setters also check size and content type and queue the files for Dispose. Execution checks
 * validation, then runs fetch, merge and send inside the resilience policy, and wraps any failure
 * in CalrezoOperationException. Fields that were not changed are filled from the fetched branch,
 * or from fixed defaults when fetching is turned off.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Exceptions;
using BridaRio.Logging;
using BridaRio.Models;
using BridaRio.Services;

namespace BridaRio.Client;

/// <summary>
/// Builder for updating existing branches with validation and resilience
/// </summary>
public sealed class BranchUpdateBuilder : BuilderBase<BranchUpdateBuilder, BranchResponse>, IDisposable
{
    /// <summary>
    /// Branch key, guaranteed non-blank by the constructor; it is used for every fetch and update
    /// and in the resilience operation key.
    /// </summary>
    private readonly string _ivId;
    private readonly IBranchService _service;
    private readonly IResiliencePolicy _resiliencePolicy;
    /// <summary>
    /// Holds every accepted image file, including files that a later call replaced, until Dispose
    /// empties it.
    /// </summary>
    private readonly ConcurrentBag<IDisposable> _disposables = new();
    /// <summary>
    /// Request property names touched by the setters. Only the count and the contents are used, for
    /// the no-op check and the log lines; the values that are sent do not depend on it.
    /// </summary>
    private readonly HashSet<string> _modifiedFields = new();
    private readonly ValidationContext _validationContext = new();
    private readonly bool _autoDisposeFiles = true;
    /// <summary>
    /// Caller-supplied entries, handed as Metadata to the resilience context on each execution.
    /// </summary>
    private readonly Dictionary<string, object> _metadata = new();

    /// <summary>
    /// Null means the value was not set on this builder; at send time the fetched value or a
    /// default is used instead.
    /// </summary>
    private string? _nameEn;
    private string? _nameAr;
    private Location? _location;
    private string? _email;
    private BranchStatus? _status;
    private bool? _active;
    private WorkingHours? _workingHours;
    private string? _googleMapsId;
    private string? _appleMapsId;

    // Image files for multipart upload
    private FileUpload? _heroImageFile;
    private FileUpload? _bannerImageFile;
    private List<FileUpload>? _photoFiles;

    /// <summary>
    /// Set by the file setters and cleared by WithImages. Multipart is used only when this flag is
    /// true and a file is stored.
    /// </summary>
    private bool _useMultipart;
    /// <summary>
    /// Photos are included in a multipart request only after UpdatePhotos has set this flag;
    /// otherwise the Photos property is left null.
    /// </summary>
    private bool _replaceAllPhotos = false;
    /// <summary>
    /// When true, which is the default, each update attempt reads the current branch first to fill
    /// fields that were not set.
    /// </summary>
    private bool _fetchCurrentBeforeUpdate = true;

    internal BranchUpdateBuilder(
        string ivId,
        IBranchService service,
        ErrorHandler errorHandler,
        ICalrezoLogger? logger,
        IResiliencePolicy resiliencePolicy)
        : base(errorHandler, logger)
    {
        // Null, empty and whitespace-only keys are rejected before any field is assigned.
        if (string.IsNullOrWhiteSpace(ivId))
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(ivId));
        _ivId = ivId;
        _service = service ?? throw new ArgumentNullException(nameof(service));
        _resiliencePolicy = resiliencePolicy ?? throw new ArgumentNullException(nameof(resiliencePolicy));
    }

    /// <summary>
    /// Updates branch name in both languages
    /// </summary>
    public BranchUpdateBuilder WithName(string nameEn, string nameAr)
    {
        if (string.IsNullOrWhiteSpace(nameEn))
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(nameEn));
        if (string.IsNullOrWhiteSpace(nameAr))
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(nameAr));


        // The limit is 500 characters, so a 500-character name passes and a 501-character name
        // fails the check.
        _validationContext.ValidateField(nameof(nameEn), nameEn,
            v => v.Length <= 500, "English name cannot exceed 500 characters");
        _validationContext.ValidateField(nameof(nameAr), nameAr,
            v => v.Length <= 500, "Arabic name cannot exceed 500 characters");

        _nameEn = nameEn;
        _nameAr = nameAr;
        _modifiedFields.Add(nameof(BranchRequest.NameEn));
        _modifiedFields.Add(nameof(BranchRequest.NameAr));

        return this;
    }

    /// <summary>
    /// Updates branch location with validation
    /// </summary>
    public BranchUpdateBuilder AtLocation(double lat, double lon)
    {
        // The bounds are inclusive, so latitude 90 and longitude -180 pass, while latitude 90.1
        // fails.
        _validationContext.ValidateField("latitude", lat,
            v => v >= -90 && v <= 90, "Latitude must be between -90 and 90");
        _validationContext.ValidateField("longitude", lon,
            v => v >= -180 && v <= 180, "Longitude must be between -180 and 180");

        _location = new Location { Lat = lat, Lon = lon };
        _modifiedFields.Add(nameof(BranchRequest.Location));
        return this;
    }

    /// <summary>
    /// Sets the branch as active
    /// </summary>
    public BranchUpdateBuilder Activate()
    {
        return SetActive(true);
    }

    /// <summary>
    /// Sets the branch as inactive
    /// </summary>
    public BranchUpdateBuilder Deactivate()
    {
        return SetActive(false);
    }

    /// <summary>
    /// Sets the branch active status
    /// </summary>
    public BranchUpdateBuilder AsActive(bool active)
    {
        return SetActive(active);
    }

    /// <summary>
    /// Activate, Deactivate and AsActive all go through this method, so each one marks Active as
    /// modified in the same way.
    /// </summary>
    private BranchUpdateBuilder SetActive(bool active)
    {
        _active = active;
        _modifiedFields.Add(nameof(BranchRequest.Active));
        return this;
    }

    /// <summary>
    /// Updates email address
    /// </summary>
    public BranchUpdateBuilder WithEmail(string? email)
    {
        // A null, empty or blank email skips the format check but still counts as modified.
        // Because null falls back through ?? at send time, WithEmail(null) ends up sending the
        // fetched email.
        if (!string.IsNullOrWhiteSpace(email))
        {
            _validationContext.ValidateField(nameof(email), email,
                IsValidEmail, "Invalid email format");
        }

        _email = email;
        _modifiedFields.Add(nameof(BranchRequest.Email));
        return this;
    }

    /// <summary>
    /// Updates branch status
    /// </summary>
    public BranchUpdateBuilder WithStatus(BranchStatus status)
    {
        _status = status;
        _modifiedFields.Add(nameof(BranchRequest.Status));
        return this;
    }

    /// <summary>
    /// Updates working hours
    /// </summary>
    public BranchUpdateBuilder WithWorkingHours(Action<WorkingHoursBuilder> configure)
    {
        // configure runs synchronously on a fresh WorkingHoursBuilder, and its Build result
        // replaces any hours set earlier.
        var builder = new WorkingHoursBuilder();
        configure(builder);
        _workingHours = builder.Build();
        _modifiedFields.Add(nameof(BranchRequest.WorkingHours));
        return this;
    }

    /// <summary>
    /// Updates maps IDs
    /// </summary>
    public BranchUpdateBuilder WithMapsIds(string? googleMapsId = null, string? appleMapsId = null)
    {
        // Both IDs are overwritten, but only non-null ones are marked modified; a null ID falls
        // back to the current branch's ID at send time.
        _googleMapsId = googleMapsId;
        _appleMapsId = appleMapsId;

        if (googleMapsId != null)
            _modifiedFields.Add(nameof(BranchRequest.GoogleMapsId));
        if (appleMapsId != null)
            _modifiedFields.Add(nameof(BranchRequest.AppleMapsId));

        return this;
    }


    /// <summary>
    /// Adds custom metadata for operation tracking
    /// </summary>
    public BranchUpdateBuilder WithMetadata(string key, object value)
    {
        if (string.IsNullOrWhiteSpace(key))
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(key));
        // Calling again with the same key replaces the earlier value; null values are refused.
        _metadata[key] = value ?? throw new ArgumentNullException(nameof(value));
        return this;
    }

    /// <summary>
    /// Disables fetching current branch data before update
    /// </summary>
    public BranchUpdateBuilder WithoutFetchingCurrent()
    {
        _fetchCurrentBeforeUpdate = false;
        return this;
    }

    /// <summary>
    /// URL-based images are not supported; logs a warning and disables multipart upload
    /// </summary>
    public BranchUpdateBuilder WithImages(
        string? heroImage = null,
        string? bannerImage = null,
        params string[] photos)
    {
        // The arguments are ignored. Apart from the warning, the only effect is clearing
        // _useMultipart, so calling this after an image setter sends the update as JSON even
        // though files were stored.
        Logger?.LogWarning("WithImages is deprecated for URL-based images. The branch service does not support URL-based images in the request. Use image file methods for uploads.");
        _useMultipart = false;
        return this;
    }

    /// <summary>
    /// Updates hero image with file from memory
    /// </summary>
    public BranchUpdateBuilder UpdateHeroImage(FileUpload heroImage)
    {
        if (heroImage == null)
            throw new ArgumentNullException(nameof(heroImage));

        // The file is checked before it is stored, so an oversized or wrongly typed image throws
        // ArgumentException and leaves the builder unchanged.
        ValidateImageFile(heroImage, "hero image");

        _heroImageFile = heroImage;
        _useMultipart = true;
        _modifiedFields.Add(nameof(BranchMultipartRequest.HeroImage));

        // The file is queued here even if a later call replaces this image, so Dispose still
        // releases replaced files.
        if (_autoDisposeFiles)
        {
            _disposables.Add(heroImage);
        }

        return this;
    }

    /// <summary>
    /// Updates banner image with file from memory
    /// </summary>
    public BranchUpdateBuilder UpdateBannerImage(FileUpload bannerImage)
    {
        if (bannerImage == null)
            throw new ArgumentNullException(nameof(bannerImage));

        ValidateImageFile(bannerImage, "banner image");

        _bannerImageFile = bannerImage;
        _useMultipart = true;
        _modifiedFields.Add(nameof(BranchMultipartRequest.BannerImage));

        if (_autoDisposeFiles)
        {
            _disposables.Add(bannerImage);
        }

        return this;
    }

    /// <summary>
    /// Updates photos with files from memory
    /// </summary>
    public BranchUpdateBuilder UpdatePhotos(params FileUpload[] photos)
    {
        // An empty call throws. The photos given here replace any list from an earlier
        // UpdatePhotos call, while the earlier files stay queued for disposal.
        if (photos.Length == 0)
            throw new ArgumentException("At least one photo is required", nameof(photos));

        _photoFiles = new List<FileUpload>();
        // Each file is checked as it is added. If photo 3 fails, photos 1 and 2 are already in the
        // new list and in the disposal queue, and _photoFiles is left holding only those two.
        for (int i = 0; i < photos.Length; i++)
        {
            ValidateImageFile(photos[i], $"photo {i + 1}");
            _photoFiles.Add(photos[i]);

            if (_autoDisposeFiles)
            {
                _disposables.Add(photos[i]);
            }
        }

        _useMultipart = true;
        _replaceAllPhotos = true;
        _modifiedFields.Add(nameof(BranchMultipartRequest.Photos));

        return this;
    }

    /// <summary>
    /// Updates hero image from file path
    /// </summary>
    public async Task<BranchUpdateBuilder> UpdateHeroImageFromFileAsync(string filePath)
    {
        // The file is loaded and checked by LoadImageFileAsync, then checked again by
        // UpdateHeroImage.
        var file = await LoadImageFileAsync(filePath, "hero").ConfigureAwait(false);
        return UpdateHeroImage(file);
    }

    /// <summary>
    /// Updates banner image from file path
    /// </summary>
    public async Task<BranchUpdateBuilder> UpdateBannerImageFromFileAsync(string filePath)
    {
        var file = await LoadImageFileAsync(filePath, "banner").ConfigureAwait(false);
        return UpdateBannerImage(file);
    }

    /// <summary>
    /// Updates photos from multiple files
    /// </summary>
    public async Task<BranchUpdateBuilder> UpdatePhotosFromFilesAsync(params string[] filePaths)
    {
        if (filePaths.Length == 0)
            throw new ArgumentException("At least one file path is required", nameof(filePaths));

        // All files load at the same time. If any load fails, WhenAll throws, the files that did
        // load are disposed and UpdatePhotos is never reached.
        var tasks = filePaths.Select((path, i) =>
            LoadImageFileAsync(path, $"photo_{i}")).ToList();
        FileUpload[] files;
        try
        {
            files = await Task.WhenAll(tasks).ConfigureAwait(false);
        }
        catch
        {
            // Only completed tasks hold a FileUpload. Faulted tasks either released their file
            // inside LoadImageFileAsync or never had one.
            foreach (var loaded in tasks.Where(t => t.Status == TaskStatus.RanToCompletion))
                loaded.Result.Dispose();
            throw;
        }
        // UpdatePhotos checks each file again and names them photo 1, photo 2 and so on, whereas
        // the loader named them photo_0, photo_1, so error messages differ between the two steps.
        return UpdatePhotos(files);
    }

    /// <inheritdoc/>
    protected override async Task<BranchResponse> ExecuteInternalAsync(CancellationToken cancellationToken)
    {
        // With nothing modified, no update is sent. The current branch is fetched directly,
        // outside the validation check, the resilience policy and the exception wrapping below.
        if (_modifiedFields.Count == 0)
        {
            Logger?.LogWarning("No fields modified for branch update {0}", _ivId);
            return await _service.GetByIvIdAsync(_ivId, cancellationToken).ConfigureAwait(false);
        }

        var stopwatch = Stopwatch.StartNew();
        var operationId = Guid.NewGuid();

        try
        {
            // Throws inside the try, so validation errors also come out wrapped in
            // CalrezoOperationException.
            _validationContext.ThrowIfInvalid();

            Logger?.LogDebug(
                "Starting branch update {0} for {1} with {2} modified fields: {3}",
                operationId, _ivId, _modifiedFields.Count,
                string.Join(", ", _modifiedFields));

            // The delegate covers the fetch of the current branch as well as the update, so
            // whatever the policy repeats includes a fresh read. For IvId BR-7 the operation key
            // is branch_update_BR-7.
            var result = await _resiliencePolicy.ExecuteAsync(
                async ct => await ExecuteUpdateAsync(ct),
                cancellationToken,
                new ResilienceContext
                {
                    OperationKey = $"branch_update_{_ivId}",
                    Metadata = _metadata
                }).ConfigureAwait(false);

            Logger?.LogInformation(
                "Branch update {0} completed successfully in {1}ms. Modified fields: {2}",
                operationId, stopwatch.ElapsedMilliseconds,
                string.Join(", ", _modifiedFields));

            return result;
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex,
                "Branch update {0} failed after {1}ms",
                operationId, stopwatch.ElapsedMilliseconds);

            // Every failure, including cancellation, is rethrown as CalrezoOperationException
            // with the original as inner exception.
            var operationException = new CalrezoOperationException($"Failed to update branch {_ivId}", ex);
            operationException.WithOperationName("UpdateAsync");
            // The duration is measured from just before validation until the failure was caught,
            // including all policy attempts.
            operationException.OperationDuration = stopwatch.Elapsed;
            throw operationException;
        }
    }

    /// <summary>
    /// Both conditions must hold: files stored before WithImages cleared the flag are not sent, and
    /// the JSON path is used instead.
    /// </summary>
    private async Task<BranchResponse> ExecuteUpdateAsync(CancellationToken cancellationToken)
    {
        // Use multipart if any image file is present
        if (_useMultipart && (_heroImageFile != null || _bannerImageFile != null ||
            _photoFiles?.Count > 0))
        {
            return await ExecuteMultipartAsync(cancellationToken).ConfigureAwait(false);
        }

        return await ExecuteJsonAsync(cancellationToken).ConfigureAwait(false);
    }

    private async Task<BranchResponse> ExecuteMultipartAsync(CancellationToken cancellationToken)
    {
        // Get current data if needed to fill in unchanged fields
        BranchResponse? current = null;
        // The read happens inside each attempt, so the merge below uses the branch as it is when
        // that attempt runs.
        if (_fetchCurrentBeforeUpdate)
        {
            current = await _service.GetByIvIdAsync(_ivId, cancellationToken).ConfigureAwait(false);
        }

        // Prepare multipart request
        var request = new BranchMultipartRequest();

        try
        {
            request.IvId = _ivId;
            request.NameEn = _nameEn ?? (current != null ? current.NameEn : "");
            request.NameAr = _nameAr ?? (current != null ? current.NameAr : "");
            request.Location = _location ?? (current != null ? current.Location : new Location());
            request.Email = _email ?? current?.Email;
            // The fetched status is converted by name through Enum.Parse, which throws
            // ArgumentException if that name is not a BranchStatus member.
            request.Status = _status ?? (current?.Status != null ? (BranchStatus?)Enum.Parse(typeof(BranchStatus), current.Status.ToString()) : null);
            request.Active = _active ?? current?.Active ?? true;
            request.WorkingHours = _workingHours ?? current?.WorkingHours;
            request.HeroImage = _heroImageFile;
            request.BannerImage = _bannerImageFile;
            // Photos are sent only after UpdatePhotos. Hero and banner images are sent as stored,
            // or null if never set. ToList gives the request its own list object.
            request.Photos = _replaceAllPhotos ? _photoFiles?.ToList() : null;
            request.GoogleMapsId = _googleMapsId ?? current?.GoogleMapsId;
            request.AppleMapsId = _appleMapsId ?? current?.AppleMapsId;

            return await _service.UpdateWithImagesAsync(_ivId, request, cancellationToken)
                .ConfigureAwait(false);
        }
        finally
        {
            request?.Dispose();
        }
    }

    /// <summary>
    /// Uses the same fetch-and-merge as the multipart path, without image properties, and sends the
    /// result through UpdateAsync.
    /// </summary>
    private async Task<BranchResponse> ExecuteJsonAsync(CancellationToken cancellationToken)
    {
        BranchResponse? current = null;
        if (_fetchCurrentBeforeUpdate)
        {
            current = await _service.GetByIvIdAsync(_ivId, cancellationToken).ConfigureAwait(false);
        }

        var request = new BranchRequest
        {
            IvId = _ivId,
            NameEn = _nameEn ?? (current != null ? current.NameEn : ""),
            NameAr = _nameAr ?? (current != null ? current.NameAr : ""),
            Location = _location ?? (current != null ? current.Location : new Location()),
            Email = _email ?? current?.Email,
            Status = _status ?? (current?.Status != null ? (BranchStatus?)Enum.Parse(typeof(BranchStatus), current.Status.ToString()) : null),
            Active = _active ?? current?.Active ?? true,
            WorkingHours = _workingHours ?? current?.WorkingHours,
            GoogleMapsId = _googleMapsId ?? current?.GoogleMapsId,
            AppleMapsId = _appleMapsId ?? current?.AppleMapsId
        };

        return await _service.UpdateAsync(_ivId, request, cancellationToken).ConfigureAwait(false);
    }

    private static void ValidateImageFile(FileUpload file, string imageName)
    {
        // 10 * 1024 * 1024 = 10,485,760 bytes; a file of exactly that length passes, and one byte
        // more throws.
        const long maxSizeBytes = 10 * 1024 * 1024; // 10MB
        var allowedContentTypes = new[] { "image/jpeg", "image/png", "image/gif", "image/webp" };

        if (file.ContentLength > maxSizeBytes)
            throw new ArgumentException($"{imageName} exceeds maximum size of {maxSizeBytes / (1024 * 1024)}MB");

        // The content type is lowercased first, so IMAGE/PNG is accepted. Any type outside the
        // four listed throws, and the message names the image.
        if (!allowedContentTypes.Contains(file.ContentType.ToLowerInvariant()))
            throw new ArgumentException($"{imageName} has invalid content type. Allowed types: {string.Join(", ", allowedContentTypes)}");
    }

    private static async Task<FileUpload> LoadImageFileAsync(string filePath, string type)
    {
        FileUpload? file = null;
        try
        {
            // Task.Run moves the synchronous FromFile call off the awaiting caller's thread.
            file = await Task.Run(() => FileUpload.FromFile(filePath)).ConfigureAwait(false);
            ValidateImageFile(file, type);
            return file;
        }
        catch (FileNotFoundException)
        {
            // The error is rethrown as ArgumentException without the original as inner exception,
            // unlike the general case below.
            throw new ArgumentException($"Image file not found: {filePath}");
        }
        catch (UnauthorizedAccessException)
        {
            throw new ArgumentException($"Access denied to image file: {filePath}");
        }
        catch (Exception ex)
        {
            // A file that loaded but failed validation is released here.
            file?.Dispose();
            throw new ArgumentException($"Failed to load image file: {filePath}", ex);
        }
    }

    /// <summary>
    /// MailAddress throws on input it cannot parse, which gives false. The Address comparison also
    /// rejects forms with a display name: a name followed by an address in angle brackets parses,
    /// but Address holds only the bracketed part, so the result is false.
    /// </summary>
    private static bool IsValidEmail(string email)
    {
        try
        {
            var addr = new MailAddress(email);
            return addr.Address == email;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Dispose all image file uploads
    /// </summary>
    public void Dispose()
    {
        if (!_autoDisposeFiles) return;

        // Each item is disposed in its own try, so a failing file is logged and the remaining
        // files are still released.
        foreach (var disposable in _disposables)
        {
            try
            {
                disposable.Dispose();
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex, "Error disposing file upload resource");
            }
        }

        // The bag is emptied afterwards, so a second Dispose call finds nothing left to dispose.
        while (_disposables.TryTake(out _)) { }
    }
}
