/*
 * Wraps the branch HTTP endpoints on top of BaseCalrezoClient. Create and update go out as
 * multipart/form-data POST or PUT, then re-read the branch with a GET so callers get the full
 * stored record. Plain BranchRequest inputs are copied into a BranchMultipartRequest without files
 * before sending. A shared SemaphoreSlim caps create, update, delete and list calls at ten at a
 * time, while single-branch reads bypass it. Public operations start an OperationTracker for trace
 * logging, bump interlocked counters and pass unexpected exceptions through EnhanceException.
 * After Dispose, later operation calls throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Client;
using BridaRio.Converters;
using BridaRio.Exceptions;
using BridaRio.Logging;
using BridaRio.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace BridaRio.Services
{
    /// <summary>
    /// Branch service implementation for .NET Framework 4.8
    /// Create and update operations use multipart/form-data
    /// </summary>
    internal sealed class BranchService : IBranchService, IDisposable
    {
        /// <summary>
        /// Builds and executes every HTTP request this class sends.
        /// </summary>
        private readonly BaseCalrezoClient _client;
        /// <summary>
        /// Optional, and every use goes through ?., so a null logger silences all logging,
        /// including the tracker's trace output.
        /// </summary>
        private readonly ICalrezoLogger<BranchService> _logger;
        /// <summary>
        /// Used only to serialize the location and working_hours form values.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSettings;
        /// <summary>
        /// Shared cap held by create, update, delete and list calls; GetByIvIdAsync takes no slot.
        /// </summary>
        private readonly SemaphoreSlim _operationLimiter;
        /// <summary>
        /// Bumped only with Interlocked.Increment when an operation starts. A create or update adds
        /// one for itself and one for its follow-up GET, and FindNearbyAsync adds one for itself
        /// and one for its inner ListAsync.
        /// </summary>
        private long _totalOperations;
        private long _successfulOperations;
        private long _failedOperations;
        /// <summary>
        /// Volatile so the unlocked checks in ThrowIfDisposed and Dispose see a write made under
        /// _disposeLock by another thread.
        /// </summary>
        private volatile bool _disposed;

        // Constants for API limits
        private const int MaxConcurrentOperations = 10;
        /// <summary>
        /// 10 * 1024 * 1024 = 10,485,760 bytes per file, compared against the stream length in
        /// AddFileField.
        /// </summary>
        private const int MaxFileSize = 10 * 1024 * 1024; // 10MB
        /// <summary>
        /// Checked only by ValidateMultipartRequest, so it limits the WithImages paths; converted
        /// BranchRequests carry no photos at all.
        /// </summary>
        private const int MaxPhotos = 20;

        /// <summary>
        /// Serializes the one-time body of Dispose.
        /// </summary>
        private readonly object _disposeLock = new object();

        /// <summary>
        /// Initializes a new instance of the BranchService class for .NET Framework 4.8
        /// </summary>
        public BranchService(BaseCalrezoClient client, ICalrezoLogger<BranchService> logger = null)
        {
            // The client is mandatory; the logger may stay null.
            _client = client ?? throw new ArgumentNullException(nameof(client));
            _logger = logger;
            // Initial and maximum counts are both 10, so an eleventh concurrent limited call waits
            // in WaitAsync until another call releases its slot.
            _operationLimiter = new SemaphoreSlim(MaxConcurrentOperations, MaxConcurrentOperations);

            // Configure optimized JSON settings matching API expectations
            _jsonSettings = CreateJsonSettings();

            _logger?.LogInformation("BranchService initialized with multipart-only mode");
        }

        /// <summary>
        /// Creates a new branch using multipart/form-data format as required by API
        /// Converts BranchRequest to BranchMultipartRequest automatically for compliance
        /// </summary>
        public async Task<BranchResponse> CreateAsync(BranchRequest request, CancellationToken cancellationToken = default)
        {
            // Disposal is checked before anything else, so a disposed service fails even when the
            // arguments are also invalid.
            ThrowIfDisposed();

            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // Declared before the converted request, so the tracker is disposed last and its
            // timing covers the POST and the read-back.
            using var operation = StartOperation(nameof(CreateAsync));
            operation.SetTag("branch.iv_id", request.IvId);

            _logger?.LogDebug("Creating branch {BranchId}. Converting to multipart format as required by API",
                request.IvId);

            // Convert to multipart as API expects multipart/form-data
            using var multipartRequest = ConvertToMultipartRequest(request);

            // No ValidateMultipartRequest runs on this path. A null required text field instead
            // fails later in AddFormField, because StringContent rejects null, and
            // ConfigureMultipartContent rethrows that as CalrezoOperationException.
            try
            {
                return await ExecuteCreateWithResilienceAsync(multipartRequest, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // If the follow-up GET failed, GetByIvIdAsync has already recorded one failure, so
                // that call adds a second one here.
                RecordFailure();
                operation.SetError(ex);
                _logger?.LogError(ex, "Failed to create branch {BranchId}", request.IvId);
                // CalrezoExceptions and cancellations pass through unchanged. Anything
                // else is wrapped with the operation name and branch id.
                throw EnhanceException(ex, nameof(CreateAsync), request.IvId);
            }
        }

        /// <summary>
        /// Creates a new branch with multipart/form-data including images
        /// </summary>
        public async Task<BranchResponse> CreateWithImagesAsync(BranchMultipartRequest request, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();

            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // Runs before the tracker and outside the try, so a CalrezoValidationException reaches
            // the caller unwrapped and adds no count.
            ValidateMultipartRequest(request);
            using var operation = StartOperation(nameof(CreateWithImagesAsync));
            operation.SetTag("branch.iv_id", request.IvId);
            // True even for a file that AddFileField later skips as empty.
            operation.SetTag("branch.has_images", HasImages(request));

            _logger?.LogDebug("Creating branch {BranchId} with {ImageCount} images using native multipart format",
                request.IvId, CountImages(request));

            try
            {
                return await ExecuteCreateWithResilienceAsync(request, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                RecordFailure();
                operation.SetError(ex);
                _logger?.LogError(ex, "Failed to create branch {BranchId} with images", request.IvId);
                throw EnhanceException(ex, nameof(CreateWithImagesAsync), request.IvId);
            }
        }

        /// <summary>
        /// Gets a branch by its IV ID
        /// </summary>
        public async Task<BranchResponse> GetByIvIdAsync(string ivId, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();
            // Runs before the tracker and the try, so an ArgumentException from here is neither
            // counted nor wrapped.
            ValidateIvId(ivId);

            using var operation = StartOperation(nameof(GetByIvIdAsync));
            operation.SetTag("branch.iv_id", ivId);

            // Reads take no limiter slot, so create and update can read back while holding theirs.
            try
            {
                // Percent-encoding keeps the id in one path segment; for example, "a/b" becomes
                // "a%2Fb".
                string escapedIvId = Uri.EscapeDataString(ivId);
                var httpRequest = _client.CreateRequest(System.Net.Http.HttpMethod.Get, $"/api/v1/branches/{escapedIvId}");
                var result = await _client.ExecuteRequestAsync<BranchResponse>(httpRequest, cancellationToken).ConfigureAwait(false);

                // Also counted when this runs as the read-back of a create or update, which
                // records its own success first.
                RecordSuccess();
                return result;
            }
            catch (Exception ex)
            {
                RecordFailure();
                operation.SetError(ex);
                _logger?.LogError(ex, "Failed to get branch {BranchId}", ivId);
                throw EnhanceException(ex, nameof(GetByIvIdAsync), ivId);
            }
        }

        /// <summary>
        /// Updates an existing branch using multipart/form-data format as required by API
        /// </summary>
        public async Task<BranchResponse> UpdateAsync(string ivId, BranchRequest request, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();
            ValidateIvId(ivId);

            if (request == null)
                throw new ArgumentNullException(nameof(request));

            using var operation = StartOperation(nameof(UpdateAsync));
            operation.SetTag("branch.iv_id", ivId);

            _logger?.LogDebug("Updating branch {BranchId}. Converting to multipart format as required by API", ivId);

            // This writes into the caller's object so that the iv_id form field matches the id in
            // the PUT URL.
            request.IvId = ivId; // Ensure consistency

            // Convert to multipart as API expects multipart/form-data
            using var multipartRequest = ConvertToMultipartRequest(request);

            try
            {
                // The BranchRequest path copies no files, so an update through here sends text
                // fields only.
                return await ExecuteUpdateWithResilienceAsync(ivId, multipartRequest, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                RecordFailure();
                operation.SetError(ex);
                _logger?.LogError(ex, "Failed to update branch {BranchId}", ivId);
                throw EnhanceException(ex, nameof(UpdateAsync), ivId);
            }
        }

        /// <summary>
        /// Updates an existing branch with multipart/form-data including images
        /// </summary>
        public async Task<BranchResponse> UpdateWithImagesAsync(string ivId, BranchMultipartRequest request, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();
            ValidateIvId(ivId);

            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // Runs before IvId is overwritten below, so the request's own IvId must already be
            // non-blank even though the URL id then replaces it.
            ValidateMultipartRequest(request);
            using var operation = StartOperation(nameof(UpdateWithImagesAsync));
            operation.SetTag("branch.iv_id", ivId);
            operation.SetTag("branch.has_images", HasImages(request));

            // Unlike UpdateAsync's converted copy, this request belongs to the caller and is not
            // disposed here.
            request.IvId = ivId; // Ensure consistency

            _logger?.LogDebug("Updating branch {BranchId} with {ImageCount} images using native multipart format",
                ivId, CountImages(request));

            try
            {
                return await ExecuteUpdateWithResilienceAsync(ivId, request, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                RecordFailure();
                operation.SetError(ex);
                _logger?.LogError(ex, "Failed to update branch {BranchId} with images", ivId);
                throw EnhanceException(ex, nameof(UpdateWithImagesAsync), ivId);
            }
        }

        /// <summary>
        /// Deletes a branch by its IV ID
        /// </summary>
        public async Task DeleteAsync(string ivId, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();
            ValidateIvId(ivId);

            using var operation = StartOperation(nameof(DeleteAsync));
            operation.SetTag("branch.iv_id", ivId);

            // The wait sits outside the try. A cancelled wait takes no slot and so never reaches
            // the finally that releases one. The tracker is already running, so its time includes
            // any wait.
            await _operationLimiter.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                string escapedIvId = Uri.EscapeDataString(ivId);
                var httpRequest = _client.CreateRequest(System.Net.Http.HttpMethod.Delete, $"/api/v1/branches/{escapedIvId}");
                // Uses the untyped overload because DeleteAsync returns nothing to its caller.
                await _client.ExecuteRequestAsync(httpRequest, cancellationToken).ConfigureAwait(false);

                RecordSuccess();
                _logger?.LogInformation("Successfully deleted branch {BranchId}", ivId);
            }
            catch (Exception ex)
            {
                RecordFailure();
                operation.SetError(ex);
                _logger?.LogError(ex, "Failed to delete branch {BranchId}", ivId);
                throw EnhanceException(ex, nameof(DeleteAsync), ivId);
            }
            finally
            {
                _operationLimiter.Release();
            }
        }

        /// <summary>
        /// Lists branches with pagination and filtering support
        /// </summary>
        public async Task<BranchListResponse> ListAsync(BranchListRequest request, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();

            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // Page must be at least 1, Limit 1 to 100 and RadiusKm 0 to 100. All failures are
            // reported together, before the tracker starts.
            ValidateListRequest(request);
            using var operation = StartOperation(nameof(ListAsync));
            operation.SetTag("branch.page", request.Page);
            operation.SetTag("branch.limit", request.Limit);

            // Same pattern as DeleteAsync: the slot is taken before the try, so the finally
            // releases only a slot that was actually acquired.
            await _operationLimiter.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                string query = BuildQueryString(request);
                var httpRequest = _client.CreateRequest(System.Net.Http.HttpMethod.Get, $"/api/v1/branches{query}");

                var result = await _client.ExecuteRequestAsync<BranchListResponse>(httpRequest, cancellationToken).ConfigureAwait(false);

                RecordSuccess();
                // This log reads result.Pagination and result.Branches, so a successful reply
                // missing either throws here and is wrapped by the catch.
                _logger?.LogDebug("Listed branches. Page: {Page}/{TotalPages}, Count: {Count}",
                    request.Page, result.Pagination.TotalPages, result.Branches.Count);

                return result;
            }
            catch (Exception ex)
            {
                RecordFailure();
                operation.SetError(ex);
                _logger?.LogError(ex, "Failed to list branches");
                // A null branch id leaves the " for branch" suffix out of the wrapped message.
                throw EnhanceException(ex, nameof(ListAsync), null);
            }
            finally
            {
                _operationLimiter.Release();
            }
        }

        /// <summary>
        /// Lists all branches across all pages automatically
        /// </summary>
        public async Task<IEnumerable<BranchResponse>> ListAllAsync(BranchListRequest request = null, CancellationToken cancellationToken = default)
        {
            // A null request becomes a default BranchListRequest, whose values must still pass
            // ValidateListRequest inside ListAsync.
            request = request ?? new BranchListRequest();
            var allBranches = new List<BranchResponse>();

            // Works on a copy, so the caller's Page is left untouched. Paging always starts at
            // page 1, whatever Page the caller set.
            var currentRequest = CloneBranchListRequest(request);
            var currentPage = 1;
            var totalPages = 1;

            do
            {
                currentRequest.Page = currentPage;
                // Each page is a separate ListAsync call. Each one takes and releases its own
                // limiter slot, counts as its own operation and checks disposal.
                var response = await ListAsync(currentRequest, cancellationToken).ConfigureAwait(false);

                allBranches.AddRange(response.Branches);
                // Re-read from every reply. If pages report 3, pages 1, 2 and 3 are fetched and
                // currentPage 4 ends the loop; a first reply of 0 still gives one fetch and stops
                // with currentPage 2.
                totalPages = response.Pagination.TotalPages;
                currentPage++;

                _logger?.LogDebug("Retrieved page {Page} of {TotalPages}", currentPage - 1, totalPages);

            } while (currentPage <= totalPages && !cancellationToken.IsCancellationRequested);

            // A cancellation before the last page ends the call as cancelled, not with part of the list.
            if (currentPage <= totalPages)
                cancellationToken.ThrowIfCancellationRequested();

            // A cancellation noticed only after the last page leaves currentPage beyond
            // totalPages, so the full list is still returned.
            _logger?.LogInformation("Retrieved all {Total} branches across {Pages} pages",
                allBranches.Count, totalPages);

            // The result is a fully built List, returned as IEnumerable.
            return allBranches;
        }

        /// <summary>
        /// Finds branches near a geographic location
        /// </summary>
        public async Task<List<BranchResponse>> FindNearbyAsync(double lat, double lon, double radiusKm = 10.0, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();
            // Latitude -90..90 and longitude -180..180, both bounds inclusive. An
            // ArgumentOutOfRangeException escapes unwrapped and uncounted.
            ValidateCoordinates(lat, lon);
            // Stricter than ValidateListRequest: 0 is rejected here, while 0.5 and 100 pass.
            ValidateRadius(radiusKm);

            using var operation = StartOperation(nameof(FindNearbyAsync));
            operation.SetTag("geo.lat", lat);
            operation.SetTag("geo.lon", lon);
            operation.SetTag("geo.radius_km", radiusKm);

            // Page is left at the BranchListRequest default, so only that one page of up to 100
            // branches is returned and no further pages are fetched.
            var request = new BranchListRequest
            {
                NearLat = lat,
                NearLon = lon,
                RadiusKm = radiusKm,
                Limit = 100 // Maximum allowed
            };

            // ListAsync starts its own tracker and takes a limiter slot; this method holds none
            // itself.
            var response = await ListAsync(request, cancellationToken).ConfigureAwait(false);

            _logger?.LogInformation("Found {Count} branches within {Radius}km of ({Lat}, {Lon})",
                response.Branches.Count, radiusKm, lat, lon);

            return response.Branches;
        }

        #region Private Methods

        /// <summary>
        /// This holds one limiter slot until the follow-up GetByIvIdAsync, which takes none, finishes.
        /// </summary>
        private async Task<BranchResponse> ExecuteCreateWithResilienceAsync(
            BranchMultipartRequest request,
            CancellationToken cancellationToken)
        {
            // Acquired before the try, so a cancelled wait never releases a slot it did not take.
            await _operationLimiter.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                // Measures only the POST, since the log below runs before the read-back.
                var stopwatch = Stopwatch.StartNew();
                // Taken before sending, as the multipart content closes the image streams.
                var totalSize = CalculateTotalSize(request);

                // Execute multipart POST request
                var createResponse = await _client.ExecuteMultipartRequestAsync<BranchCreateResponse>(
                    System.Net.Http.HttpMethod.Post,
                    "/api/v1/branches",
                    content => ConfigureMultipartContent(content, request),
                    cancellationToken).ConfigureAwait(false);

                // Counted once the POST returns, before the read-back; ConfigureMultipartContent
                // runs inside the client call through the lambda above.
                RecordSuccess();
                // Both the log and the read-back use the id from the create response's Data, not
                // the request's IvId.
                _logger?.LogInformation(
                    "Successfully created branch {BranchId} in {ElapsedMs}ms. Images: {ImageCount}, Size: {TotalSizeKB}KB",
                    createResponse.Data.IvId,
                    stopwatch.ElapsedMilliseconds,
                    CountImages(request),
                    totalSize / 1024);

                // Get created branch with full data after create
                return await GetByIvIdAsync(createResponse.Data.IvId, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                // Released only after the read-back finishes or fails, so a create occupies its
                // slot for both requests.
                _operationLimiter.Release();
            }
        }

        /// <summary>
        /// As with create, the slot is held through the follow-up GetByIvIdAsync, and the follow-up
        /// GET is counted as a separate operation.
        /// </summary>
        private async Task<BranchResponse> ExecuteUpdateWithResilienceAsync(
            string ivId,
            BranchMultipartRequest request,
            CancellationToken cancellationToken)
        {
            // Same acquire-before-try pattern as create, for the same reason.
            await _operationLimiter.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                // Escaped so an id containing "/" or "?" stays a single path segment.
                string escapedIvId = Uri.EscapeDataString(ivId);
                var stopwatch = Stopwatch.StartNew();

                // Execute multipart PUT request
                await _client.ExecuteMultipartRequestAsync<BranchUpdateResponse>(
                    System.Net.Http.HttpMethod.Put,
                    $"/api/v1/branches/{escapedIvId}",
                    content => ConfigureMultipartContent(content, request),
                    cancellationToken).ConfigureAwait(false);

                // The PUT's response body is not used; the returned branch comes entirely from the
                // read-back below.
                RecordSuccess();
                _logger?.LogInformation(
                    "Successfully updated branch {BranchId} in {ElapsedMs}ms",
                    ivId,
                    stopwatch.ElapsedMilliseconds);

                // Get updated branch with full data after update
                return await GetByIvIdAsync(ivId, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _operationLimiter.Release();
            }
        }

        /// <summary>
        /// Text fields are added before files, and photos share the single field name "photos",
        /// giving one part per photo. Any failure, including a size validation failure from
        /// AddFileField, is rethrown wrapped in CalrezoOperationException.
        /// </summary>
        private void ConfigureMultipartContent(MultipartFormDataContent content, BranchMultipartRequest request)
        {
            // Counts parts actually added, for the debug log only; skipped empty files are not
            // counted.
            int fieldCount = 0;

            try
            {
                // Text fields - API specification requires these exact field names
                AddFormField(content, "iv_id", request.IvId, ref fieldCount);
                // NameEn and NameAr are always added, so null values make StringContent throw and
                // land in the catch below.
                AddFormField(content, "name_en", request.NameEn, ref fieldCount);
                AddFormField(content, "name_ar", request.NameAr, ref fieldCount);

                // Location as JSON string - API expects this format
                string locationJson = JsonConvert.SerializeObject(request.Location, _jsonSettings);
                // Serialized with the snake_case naming strategy, with null properties omitted and
                // no indentation.
                AddFormField(content, "location", locationJson, ref fieldCount);

                // bool.ToString gives "True" or "False"; lowering it sends "true" or "false".
                AddFormField(content, "active", request.Active.ToString().ToLowerInvariant(), ref fieldCount);

                // Optional fields
                if (!string.IsNullOrWhiteSpace(request.Email))
                    AddFormField(content, "email", request.Email, ref fieldCount);

                // Sent in its plain ToString form; the StringEnumConverter in _jsonSettings
                // affects only the JSON-serialized fields.
                if (request.Status.HasValue)
                    AddFormField(content, "status", request.Status.Value.ToString(), ref fieldCount);

                // Blank or whitespace optional strings are left out entirely rather than sent as
                // empty parts.
                if (!string.IsNullOrWhiteSpace(request.GoogleMapsId))
                    AddFormField(content, "google_maps_id", request.GoogleMapsId, ref fieldCount);

                if (!string.IsNullOrWhiteSpace(request.AppleMapsId))
                    AddFormField(content, "apple_maps_id", request.AppleMapsId, ref fieldCount);

                // Working hours as JSON string if provided
                if (request.WorkingHours != null)
                {
                    string workingHoursJson = JsonConvert.SerializeObject(request.WorkingHours, _jsonSettings);
                    AddFormField(content, "working_hours", workingHoursJson, ref fieldCount);
                }

                // File attachments - API requires specific field names
                AddFileField(content, "hero_image", request.HeroImage, ref fieldCount);
                AddFileField(content, "banner_image", request.BannerImage, ref fieldCount);

                if (request.Photos != null && request.Photos.Count > 0)
                {
                    foreach (var photo in request.Photos)
                    {
                        // Each photo becomes its own part under the repeated name, in list order;
                        // empty ones are skipped.
                        AddFileField(content, "photos", photo, ref fieldCount);
                    }
                }

                _logger?.LogDebug("Configured multipart content for branch {BranchId} with {FieldCount} fields",
                    request.IvId, fieldCount);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Failed to configure multipart content for branch {BranchId}", request.IvId);
                throw new CalrezoOperationException("Failed to prepare multipart request content", ex)
                {
                    OperationName = nameof(ConfigureMultipartContent)
                };
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void AddFormField(MultipartFormDataContent content, string name, string value, ref int fieldCount)
        {
            // StringContent sets a text/plain; charset=utf-8 header by default. Clearing it leaves
            // the part with only its Content-Disposition name.
            var stringContent = new StringContent(value, Encoding.UTF8);
            stringContent.Headers.ContentType = null; // Remove Content-Type for form fields
            content.Add(stringContent, name);
            fieldCount++;
        }

        private void AddFileField(MultipartFormDataContent content, string name, FileUpload file, ref int fieldCount)
        {
            // A null upload just means that field is absent.
            if (file == null) return;

            var stream = file.GetStream();
            // An empty or missing stream is logged and skipped rather than treated as an error.
            if (stream == null || stream.Length == 0)
            {
                _logger?.LogWarning("File {FileName} has no content, skipping", file.FileName);
                return;
            }

            // A file of exactly 10,485,760 bytes passes, and one byte more throws. The message
            // shows 10485760 / 1048576 = 10, so it reads "10MB".
            if (stream.Length > MaxFileSize)
            {
                throw new CalrezoValidationException($"File {file.FileName} exceeds maximum size of {MaxFileSize / (1024 * 1024)}MB");
            }

            // Wraps the stream with an 81,920-byte copy buffer instead of loading the file into
            // memory.
            var streamContent = new StreamContent(stream, 81920);
            // MediaTypeHeaderValue throws on a null or malformed ContentType; that exception is
            // rethrown by ConfigureMultipartContent.
            streamContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(file.ContentType);
            // The third argument puts the file name into the part's Content-Disposition.
            content.Add(streamContent, name, file.FileName);
            fieldCount++;
        }

        private static BranchMultipartRequest ConvertToMultipartRequest(BranchRequest request)
        {
            // Copies only text, location and flag fields; no HeroImage, BannerImage or Photos are
            // set, so the BranchRequest paths never upload files. Location is shared by reference.
            return new BranchMultipartRequest
            {
                IvId = request.IvId,
                NameEn = request.NameEn,
                NameAr = request.NameAr,
                Location = request.Location,
                Email = request.Email,
                Status = request.Status,
                Active = request.Active,
                WorkingHours = request.WorkingHours,
                GoogleMapsId = request.GoogleMapsId,
                AppleMapsId = request.AppleMapsId
            };
        }

        private static BranchListRequest CloneBranchListRequest(BranchListRequest source)
        {
            // Field-by-field copy; ListAllAsync then changes only Page on it.
            return new BranchListRequest
            {
                Page = source.Page,
                Limit = source.Limit,
                Sort = source.Sort,
                Active = source.Active,
                Status = source.Status,
                Search = source.Search,
                NearLat = source.NearLat,
                NearLon = source.NearLon,
                RadiusKm = source.RadiusKm
            };
        }

        private static void ValidateMultipartRequest(BranchMultipartRequest request)
        {
            // Collects every problem into one message; for example, missing both names gives
            // "Branch validation failed: English name is required; Arabic name is required".
            var errors = new List<string>();

            if (string.IsNullOrWhiteSpace(request.IvId))
                errors.Add("Branch IV ID is required");

            if (string.IsNullOrWhiteSpace(request.NameEn))
                errors.Add("English name is required");

            if (string.IsNullOrWhiteSpace(request.NameAr))
                errors.Add("Arabic name is required");

            try
            {
                // ArgumentNullException and ArgumentOutOfRangeException both derive from
                // ArgumentException, so a null location or bad coordinate becomes a list entry
                // whose text includes the parameter name.
                ValidateLocation(request.Location);
            }
            catch (ArgumentException ex)
            {
                errors.Add(ex.Message);
            }

            // 20 photos pass and 21 fail; a null Photos list passes.
            if (request.Photos != null && request.Photos.Count > MaxPhotos)
                errors.Add($"Cannot upload more than {MaxPhotos} photos");

            if (errors.Count > 0)
                throw new CalrezoValidationException($"Branch validation failed: {string.Join("; ", errors)}");
        }

        private static void ValidateIvId(string ivId)
        {
            // Thrown as ArgumentException, not CalrezoValidationException, unlike the request
            // validators.
            if (string.IsNullOrWhiteSpace(ivId))
                throw new ArgumentException("IV ID cannot be null or empty", nameof(ivId));

            // Counts UTF-16 characters: 100 passes and 101 throws.
            if (ivId.Length > 100)
                throw new ArgumentException("IV ID cannot exceed 100 characters", nameof(ivId));
        }

        private static void ValidateLocation(Location location)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));

            ValidateCoordinates(location.Lat, location.Lon);
        }

        private static void ValidateCoordinates(double lat, double lon)
        {
            // Both range checks are inclusive, so exactly 90 or -180 passes.
            if (lat < -90 || lat > 90)
                throw new ArgumentOutOfRangeException(nameof(lat), $"Latitude must be between -90 and 90, but was {lat}");

            if (lon < -180 || lon > 180)
                throw new ArgumentOutOfRangeException(nameof(lon), $"Longitude must be between -180 and 180, but was {lon}");
        }

        private static void ValidateRadius(double radiusKm)
        {
            // The lower bound is exclusive and the upper inclusive: 0 throws, while 100 passes.
            if (radiusKm <= 0 || radiusKm > 100)
                throw new ArgumentOutOfRangeException(nameof(radiusKm), $"Radius must be between 0 and 100 km, but was {radiusKm}");
        }

        private static void ValidateListRequest(BranchListRequest request)
        {
            var errors = new List<string>();

            // Errors accumulate, so a request with Page 0 and Limit 500 reports both problems in
            // one exception.
            if (request.Page < 1)
                errors.Add("Page must be at least 1");

            if (request.Limit < 1 || request.Limit > 100)
                errors.Add("Limit must be between 1 and 100");

            // Unlike ValidateRadius, a radius of 0 passes here.
            if (request.RadiusKm < 0 || request.RadiusKm > 100)
                errors.Add("Radius must be between 0 and 100 km");

            if (errors.Count > 0)
                throw new CalrezoValidationException($"List request validation failed: {string.Join("; ", errors)}");
        }

        private static string BuildQueryString(BranchListRequest request)
        {
            // Page, limit and sort are always present. For example, page 2, limit 50, sort "name"
            // and Active true give "?page=2&limit=50&sort=name&active=true".
            var queryParams = new List<string>
            {
                $"page={request.Page}",
                $"limit={request.Limit}",
                $"sort={Uri.EscapeDataString(request.Sort)}"
            };

            if (request.Active.HasValue)
                queryParams.Add($"active={request.Active.Value.ToString().ToLowerInvariant()}");

            if (request.Status.HasValue)
                queryParams.Add($"status={request.Status.Value}");

            if (!string.IsNullOrWhiteSpace(request.Search))
                queryParams.Add($"search={Uri.EscapeDataString(request.Search)}");

            // The geo filter is sent only when both coordinates are set, and radius_km goes out
            // only together with them.
            if (request.NearLat.HasValue && request.NearLon.HasValue)
            {
                // Invariant culture keeps "24.7" from becoming "24,7" under cultures that use a
                // comma as the decimal separator.
                queryParams.Add($"near_lat={request.NearLat.Value.ToString(CultureInfo.InvariantCulture)}");
                queryParams.Add($"near_lon={request.NearLon.Value.ToString(CultureInfo.InvariantCulture)}");
                queryParams.Add($"radius_km={request.RadiusKm.ToString(CultureInfo.InvariantCulture)}");
            }

            // Always begins with "?", so callers append the result directly to the path.
            return "?" + string.Join("&", queryParams);
        }

        private static JsonSerializerSettings CreateJsonSettings()
        {
            // Used here only to serialize, so the parse and time-zone settings matter only if
            // these settings are reused elsewhere; StringEnumConverter writes enum values as
            // names.
            return new JsonSerializerSettings
            {
                ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = Formatting.None,
                DateParseHandling = DateParseHandling.None,
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                Converters = { new CalrezoDateTimeConverter(), new StringEnumConverter() }
            };
        }

        private static bool HasImages(BranchMultipartRequest request)
        {
            return request.HeroImage != null ||
                   request.BannerImage != null ||
                   (request.Photos != null && request.Photos.Count > 0);
        }

        private static int CountImages(BranchMultipartRequest request)
        {
            // Counts list entries and references, so a hero image plus three photos gives 4,
            // including files AddFileField later skips as empty.
            int count = 0;
            if (request.HeroImage != null) count++;
            if (request.BannerImage != null) count++;
            if (request.Photos != null) count += request.Photos.Count;
            return count;
        }

        private static long CalculateTotalSize(BranchMultipartRequest request)
        {
            long size = 0;
            // Sums the declared ContentLength values rather than stream lengths. For example, 2048
            // + 1024 = 3072 bytes, which the create log shows as 3072 / 1024 = 3 KB.
            if (request.HeroImage != null) size += request.HeroImage.ContentLength;
            if (request.BannerImage != null) size += request.BannerImage.ContentLength;
            if (request.Photos != null) size += request.Photos.Sum(p => p.ContentLength);
            return size;
        }

        private OperationTracker StartOperation(string operationName)
        {
            // Counted before any work, so the total includes operations that later fail.
            Interlocked.Increment(ref _totalOperations);
            return new OperationTracker(operationName, _logger);
        }

        private static Exception EnhanceException(Exception ex, string operation, string branchId)
        {
            // These pass through unchanged so callers can still catch cancellation and the
            // library's own exception types directly.
            if (ex is CalrezoException or OperationCanceledException)
                return ex;

            // Wraps anything else with the original as InnerException; a failure in GetByIvIdAsync
            // for "b1" reads "Branch service operation 'GetByIvIdAsync' failed for branch b1".
            return new CalrezoOperationException(
                $"Branch service operation '{operation}' failed" +
                (branchId != null ? $" for branch {branchId}" : ""),
                ex)
            {
                OperationName = operation
            };
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RecordSuccess()
        {
            Interlocked.Increment(ref _successfulOperations);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RecordFailure()
        {
            Interlocked.Increment(ref _failedOperations);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ThrowIfDisposed()
        {
            // Read without the lock; the volatile field makes a completed Dispose visible to other
            // threads.
            if (_disposed)
                throw new ObjectDisposedException(nameof(BranchService));
        }

        public void Dispose()
        {
            // Fast path without the lock for repeat calls.
            if (_disposed) return;

            lock (_disposeLock)
            {
                // Second check under the lock, so when two threads race only one disposes the
                // limiter and logs.
                if (_disposed) return;

                // Disposed before the flag is set; later operations throw ObjectDisposedException
                // from ThrowIfDisposed.
                _operationLimiter.Dispose();

                _logger?.LogInformation(
                    "BranchService disposed. Operations - Total: {Total}, Success: {Success}, Failed: {Failed}",
                    _totalOperations, _successfulOperations, _failedOperations);

                // Set last, inside the lock, after the final counters are logged.
                _disposed = true;
            }
        }

        #endregion

        #region Helper Classes

        /// <summary>
        /// Created by StartOperation and disposed by the using in each operation. It times the
        /// operation, collects tags and writes one trace line at the end.
        /// </summary>
        private sealed class OperationTracker : IDisposable
        {
            private readonly string _operationName;
            private readonly ICalrezoLogger _logger;
            private readonly Stopwatch _stopwatch;
            /// <summary>
            /// Starts with service=BranchService; SetTag overwrites an existing key, so the last
            /// value set wins.
            /// </summary>
            private readonly Dictionary<string, object> _tags;
            /// <summary>
            /// Recorded by the catch blocks; it only changes which trace message is written.
            /// </summary>
            private Exception _error;

            public OperationTracker(string operationName, ICalrezoLogger logger)
            {
                _operationName = operationName;
                _logger = logger;
                _stopwatch = Stopwatch.StartNew();
                _tags = new Dictionary<string, object>
                {
                    ["service"] = "BranchService"
                };
            }

            public void SetTag(string key, object value)
            {
                _tags[key] = value;
            }

            public void SetError(Exception error)
            {
                _error = error;
            }

            public void Dispose()
            {
                _stopwatch.Stop();

                // Does nothing unless Trace is enabled, which skips building the tag string; a
                // null logger counts as disabled.
                if (_logger?.IsEnabled(LogLevel.Trace) == true)
                {
                    // For example, "service=BranchService, branch.iv_id=b1,
                    // branch.has_images=True".
                    var tagsString = string.Join(", ",
                        _tags.Select(kvp => $"{kvp.Key}={kvp.Value}"));

                    // Only the error's Message is logged here; the full exception was already
                    // logged at error level by the catching operation.
                    if (_error != null)
                    {
                        _logger.LogTrace(
                            "Operation {OperationName} failed after {ElapsedMs}ms. Tags: {Tags}. Error: {Error}",
                            _operationName, _stopwatch.ElapsedMilliseconds, tagsString, _error.Message);
                    }
                    else
                    {
                        _logger.LogTrace(
                            "Operation {OperationName} completed in {ElapsedMs}ms. Tags: {Tags}",
                            _operationName, _stopwatch.ElapsedMilliseconds, tagsString);
                    }
                }
            }
        }

        #endregion
    }
}
