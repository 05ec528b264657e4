using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Exceptions;
using BridaRio.Logging;
using BridaRio.Models;

namespace BridaRio.Client
{
    /// <summary>
    /// Fluent builder for quick setup of the Calrezo API with sample data.
    /// Demonstrates best practices for:
    /// - Parallel operations
    /// - Comprehensive error handling and recovery
    /// - Cancellation support throughout
    /// - Detailed logging and progress reporting
    /// </summary>
    public sealed class QuickSetupBuilder
    {
        private readonly BaseCalrezoClient _client;
        private readonly ErrorHandler _errorHandler;
        private readonly ICalrezoLogger? _logger;
        private readonly ProductSetupConfiguration _productConfig = new();
        private readonly BranchSetupConfiguration _branchConfig = new();
        private static readonly Random RandomInstance = new();
        
        private int _productCount;
        private int _branchCount;
        private bool _createSkusForProducts;
        private TimeSpan _operationTimeout = TimeSpan.FromMinutes(5);

        internal QuickSetupBuilder(BaseCalrezoClient client, ErrorHandler errorHandler, ICalrezoLogger? logger)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
            _errorHandler = errorHandler ?? throw new ArgumentNullException(nameof(errorHandler));
            _logger = logger;
        }

        /// <summary>
        /// Sets the number of sample products to create.
        /// </summary>
        /// <param name="count">Number of products (0-100)</param>
        /// <returns>The builder for fluent chaining</returns>
        public QuickSetupBuilder WithSampleProducts(int count = 5)
        {
            if (count < 0 || count > 100)
                throw new ArgumentOutOfRangeException(nameof(count), "Product count must be between 0 and 100.");

            _productCount = count;
            return this;
        }

        /// <summary>
        /// Sets the number of sample branches to create.
        /// </summary>
        /// <param name="count">Number of branches (0-50)</param>
        /// <returns>The builder for fluent chaining</returns>
        public QuickSetupBuilder WithSampleBranches(int count = 3)
        {
            if (count < 0 || count > 50)
                throw new ArgumentOutOfRangeException(nameof(count), "Branch count must be between 0 and 50.");

            _branchCount = count;
            return this;
        }

        /// <summary>
        /// Enables automatic SKU creation linking products to branches.
        /// </summary>
        /// <param name="create">Whether to create SKUs</param>
        /// <returns>The builder for fluent chaining</returns>
        public QuickSetupBuilder CreateSkusAutomatically(bool create = true)
        {
            _createSkusForProducts = create;
            return this;
        }

        /// <summary>
        /// Sets the timeout for the entire setup operation.
        /// </summary>
        /// <param name="timeout">Maximum duration for setup</param>
        /// <returns>The builder for fluent chaining</returns>
        public QuickSetupBuilder WithTimeout(TimeSpan timeout)
        {
            if (timeout <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(timeout), "Timeout must be positive");

            _operationTimeout = timeout;
            return this;
        }

        /// <summary>
        /// Configures product creation settings.
        /// </summary>
        /// <param name="configure">Configuration action</param>
        /// <returns>The builder for fluent chaining</returns>
        public QuickSetupBuilder ConfigureProducts(Action<ProductSetupConfiguration> configure)
        {
            if (configure == null)
                throw new ArgumentNullException(nameof(configure));

            configure(_productConfig);
            return this;
        }

        /// <summary>
        /// Configures branch creation settings.
        /// </summary>
        /// <param name="configure">Configuration action</param>
        /// <returns>The builder for fluent chaining</returns>
        public QuickSetupBuilder ConfigureBranches(Action<BranchSetupConfiguration> configure)
        {
            if (configure == null)
                throw new ArgumentNullException(nameof(configure));

            configure(_branchConfig);
            return this;
        }

        /// <summary>
        /// Executes the quick setup operation with parallel creation.
        /// </summary>
        /// <param name="jwtToken">JWT token for authentication</param>
        /// <param name="cancellationToken">Cancellation token to abort operation</param>
        /// <returns>Detailed result of the setup operation</returns>
        public async Task<QuickSetupResult> ExecuteAsync(string jwtToken, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(jwtToken))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jwtToken));

            // Create timeout for the entire operation
            using var timeoutCts = new CancellationTokenSource(_operationTimeout);
            // Every step observes the linked token. Either the caller's token or the overall
            // timeout stops the whole run, including calls that are already in flight.
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);

            var result = new QuickSetupResult
            {
                StartedAt = DateTimeOffset.UtcNow
            };

            try
            {
                // Initialize the client
                _logger?.LogDebug("Initializing client with JWT token");
                await _client.InitializeAsync(jwtToken, linkedCts.Token).ConfigureAwait(false);

                // Get initial setup information
                _logger?.LogDebug("Fetching existing setup information");
                // The existing counts are read before anything is created. They therefore show the
                // store as it was at the start of this run.
                var initialSummary = await _client.QuickSetupAsync(jwtToken, linkedCts.Token).ConfigureAwait(false);
                result.ExistingProductCount = initialSummary.ExistingProductCount;
                result.ExistingBranchCount = initialSummary.ExistingBranchCount;

                _logger?.LogInformation("Starting quick setup: {0} products, {1} branches, SKUs: {2}",
                    _productCount, _branchCount, _createSkusForProducts);

                // Execute setup operations in parallel where possible
                await ExecuteSetupOperationsAsync(result, linkedCts.Token).ConfigureAwait(false);

                // Success means no error was recorded by any step. Per-item failures are caught
                // and recorded rather than thrown, so the run can reach this line and still report
                // false.
                result.Success = !result.HasErrors;
            }
            catch (OperationCanceledException ex) when (timeoutCts.IsCancellationRequested)
            {
                result.Success = false;
                var message = $"Quick setup operation timed out after {_operationTimeout}";
                result.RecordError("Setup", message, new TimeoutException(message, ex));
                _logger?.LogError(ex, "Quick setup timed out after {0}", _operationTimeout);
            }
            catch (OperationCanceledException ex) when (cancellationToken.IsCancellationRequested)
            {
                result.Success = false;
                result.RecordError("Setup", "Operation was cancelled by user", ex);
                _logger?.LogInformation("Quick setup was cancelled by user");
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.RecordError("Setup", ex.Message, ex);
                _logger?.LogError(ex, "Quick setup failed with unexpected error");
            }
            finally
            {
                // The finally block always sets the end time and duration, so every return path
                // carries a Duration, including timeouts and failures.
                result.CompletedAt = DateTimeOffset.UtcNow;
                result.Duration = result.CompletedAt - result.StartedAt;
                
                _logger?.LogInformation("Quick setup completed in {0:F2}s. Success: {1}, Products: {2}, Branches: {3}, SKUs: {4}",
                    result.Duration.TotalSeconds, result.Success, result.CreatedProductCount, result.CreatedBranchCount, result.CreatedSkuCount);
            }

            return result;
        }

        /// <summary>
        /// Products are awaited before branches start, and branches are awaited before SKUs start.
        /// The phases run one after another, and items run in parallel only within a phase.
        /// </summary>
        private async Task ExecuteSetupOperationsAsync(QuickSetupResult result, CancellationToken cancellationToken)
        {
            // Create products in parallel (they don't depend on each other)
            var productTasks = new List<Task>();
            var branchTasks = new List<Task>();

            // Start product creation
            if (_productCount > 0)
            {
                _logger?.LogDebug("Creating {0} products in parallel", _productCount);
                
                for (int i = 1; i <= _productCount; i++)
                {
                    productTasks.Add(CreateSampleProductAsync(i, result, cancellationToken));
                }

                // Wait for all products to be created before creating SKUs
                await Task.WhenAll(productTasks).ConfigureAwait(false);
            }

            // Start branch creation
            if (_branchCount > 0)
            {
                _logger?.LogDebug("Creating {0} branches in parallel", _branchCount);

                for (int i = 1; i <= _branchCount; i++)
                {
                    branchTasks.Add(CreateSampleBranchAsync(i, result, cancellationToken));
                }

                // Wait for all branches
                await Task.WhenAll(branchTasks).ConfigureAwait(false);
            }

            // Create SKUs after both products and branches are created; samples that already
            // existed count too, so a second run still gives them SKUs.
            if (_createSkusForProducts && _productCount > 0 && _branchCount > 0)
            {
                _logger?.LogDebug("Creating SKUs for products and branches");
                await CreateSkusAsync(result, cancellationToken).ConfigureAwait(false);
            }
        }

        private async Task CreateSampleProductAsync(int index, QuickSetupResult result, CancellationToken cancellationToken)
        {
            var stopwatch = Stopwatch.StartNew();
            // The ids are fixed by index, for example index 7 gives SAMPLE-PROD-007. Running setup
            // again produces the same ids, and the server answers those with Conflict.
            var productId = $"SAMPLE-PROD-{index:D3}";

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The price rises by 10 per index. For example, index 3 gives a base of 80, and
                // with the default 0.15 VAT the price after VAT is 80 × 1.15 = 92.
                var basePrice = 50 + (index * 10);
                // VatPercentage is seeded with 0.15, so this fallback only matters if the property
                // were null.
                var vatRate = _productConfig.VatPercentage ?? 0.15;
                var priceAfterVat = basePrice * (1 + vatRate);

                var product = new ProductRequest
                {
                    IvId = productId,
                    NameEn = $"Sample Product {index}",
                    NameAr = $"منتج عينة {index}",
                    AveragePrice = basePrice,
                    AveragePriceAfterVat = priceAfterVat,
                    VatValue = vatRate * 100,
                    Barcode = _productConfig.DefaultBarcodeGenerator != null ? _productConfig.DefaultBarcodeGenerator() : $"890000000{index:D4}",
                    SitemapPriority = _productConfig.DefaultSitemapPriority ?? 0.5,
                    IsEnabled = true
                };

                _logger?.LogDebug("Creating product {0}", productId);
                await _client.Products.CreateAsync(product, cancellationToken).ConfigureAwait(false);
                
                result.IncrementCreatedProducts();
                _logger?.LogDebug("Product {0} created successfully in {1}ms", productId, stopwatch.ElapsedMilliseconds);
            }
            catch (OperationCanceledException)
            {
                _logger?.LogWarning("Product creation cancelled for {0}", productId);
                throw;
            }
            catch (CalrezoApiException ex) when (ex.StatusCode == HttpStatusCode.Conflict)
            {
                _logger?.LogWarning("Product {0} already exists, skipping creation", productId);
                // Don't treat as error - just skip
            }
            catch (Exception ex)
            {
                result.RecordError($"CreateProduct-{index}", $"Failed to create product {productId}: {ex.Message}", ex);
                _logger?.LogError(ex, "Failed to create product {0}", productId);
            }
        }

        private async Task CreateSampleBranchAsync(int index, QuickSetupResult result, CancellationToken cancellationToken)
        {
            var stopwatch = Stopwatch.StartNew();
            var branchId = $"SAMPLE-BRANCH-{index:D3}";

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Create slightly different locations for each branch
                var location = new Location
                {
                    Lat = (_branchConfig.Location?.Lat ?? 25.2048) + (index * 0.01),
                    Lon = (_branchConfig.Location?.Lon ?? 55.2708) + (index * 0.01)
                };

                // When no status is configured, this uses the enum's default value.
                var status = _branchConfig.DefaultStatus.GetValueOrDefault();

                // The request is disposable and is disposed when this method exits, whether the
                // call succeeds or throws.
                using var branchRequest = new BranchMultipartRequest
                {
                    IvId = branchId,
                    NameEn = $"Sample Branch {index}",
                    NameAr = $"فرع عينة {index}",
                    Location = location,
                    Status = status,
                    Active = true,
                    Email = $"branch{index}@example.com",
                    WorkingHours = _branchConfig.DefaultWorkingHours,
                    HeroImage = null,
                    BannerImage = null,
                    Photos = null
                };

                _logger?.LogDebug("Creating branch {0} with status {1} at location ({2},{3})", 
                    branchId, status, location.Lat, location.Lon);
                
                await _client.Branches.CreateWithImagesAsync(branchRequest, cancellationToken).ConfigureAwait(false);

                result.IncrementCreatedBranches();
                _logger?.LogDebug("Branch {0} created successfully in {1}ms", branchId, stopwatch.ElapsedMilliseconds);
            }
            catch (OperationCanceledException)
            {
                _logger?.LogWarning("Branch creation cancelled for {0}", branchId);
                throw;
            }
            catch (CalrezoApiException ex) when (ex.StatusCode == HttpStatusCode.Conflict)
            {
                _logger?.LogWarning("Branch {0} already exists, skipping creation", branchId);
                // Don't treat as error - just skip
            }
            catch (CalrezoValidationException valEx)
            {
                result.RecordError($"CreateBranch-{index}", $"Validation failed for branch {branchId}: {valEx.Message}", valEx);
                _logger?.LogError(valEx, "Validation error creating branch {0}. Details: {1}", 
                    branchId, string.Join(", ", valEx.ValidationErrors.Select(e => $"{e.Field}: {e.Message}")));
            }
            catch (Exception ex)
            {
                result.RecordError($"CreateBranch-{index}", $"Failed to create branch {branchId}: {ex.Message}", ex);
                _logger?.LogError(ex, "Failed to create branch {0}", branchId);
            }
        }

        private async Task CreateSkusAsync(QuickSetupResult result, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Get the created products and branches
                var productsResponse = await _client.Products.ListAsync(
                    new ProductListRequest { Limit = Math.Min(_productCount, 10), Search = "Sample Product" }, 
                    cancellationToken
                ).ConfigureAwait(false);

                var branchesResponse = await _client.Branches.ListAsync(
                    new BranchListRequest { Limit = Math.Min(_branchCount, 5), Search = "Sample Branch" }, 
                    cancellationToken
                ).ConfigureAwait(false);

                // Only one page is read, searched for the sample names; the prefix check drops any
                // other record the search matched.
                var sampleProducts = productsResponse.Data
                    .Where(p => p.IvId.StartsWith("SAMPLE-PROD-"))
                    .Take(5)
                    .ToList();

                var sampleBranches = branchesResponse.Branches
                    .Where(b => b.IvId.StartsWith("SAMPLE-BRANCH-"))
                    .Take(3)
                    .ToList();

                // An empty list on either side would give no product-branch pairs, so the method
                // returns early with only a warning and records no error.
                if (sampleProducts.Count == 0 || sampleBranches.Count == 0)
                {
                    _logger?.LogWarning("No sample products or branches found for SKU creation");
                    return;
                }

                // Create SKUs for all product-branch combinations
                var skuTasks = new List<Task>();
                
                foreach (var product in sampleProducts)
                {
                    skuTasks.AddRange(
                        sampleBranches.Select(branch => CreateSkuAsync(product, branch, result, cancellationToken))
                    );
                }

                await Task.WhenAll(skuTasks).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                _logger?.LogWarning("SKU creation was cancelled");
                throw;
            }
            catch (Exception ex)
            {
                result.RecordError("CreateSkus", $"Failed to create SKUs: {ex.Message}", ex);
                _logger?.LogError(ex, "Failed to create SKUs");
            }
        }

        private async Task CreateSkuAsync(ProductResponse product, BranchResponse branch, QuickSetupResult result, CancellationToken cancellationToken)
        {
            // The SKU id joins the two ids. For example, SAMPLE-PROD-001 with SAMPLE-BRANCH-002
            // gives "SAMPLE-PROD-001-SAMPLE-BRANCH-002", which is stable across runs.
            var skuId = $"{product.IvId}-{branch.IvId}";

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                var sku = new SkuRequest
                {
                    IvId = skuId,
                    BranchIvId = branch.IvId,
                    ProductIvId = product.IvId,
                    Price = product.AveragePrice.GetValueOrDefault(),
                    Qty = RandomInstance.Next(50, 200), // 50-199 random qty
                    Available = true,
                    Barcode = product.Barcode
                };

                await _client.SkUs.CreateAsync(sku, cancellationToken).ConfigureAwait(false);
                result.IncrementCreatedSkus();
                _logger?.LogDebug("SKU {0} created successfully", skuId);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (CalrezoApiException ex) when (ex.StatusCode == HttpStatusCode.Conflict)
            {
                _logger?.LogDebug("SKU {0} already exists", skuId);
                // Don't treat as error - just skip
            }
            catch (Exception ex)
            {
                result.RecordError($"CreateSku-{skuId}", $"Failed to create SKU: {ex.Message}", ex);
                _logger?.LogError(ex, "Failed to create SKU {0}", skuId);
            }
        }

        /// <summary>
        /// Configuration for product creation.
        /// </summary>
        public sealed class ProductSetupConfiguration
        {
            /// <summary>
            /// Gets the default barcode generator.
            /// </summary>
            public Func<string>? DefaultBarcodeGenerator { get; private set; }
            
            /// <summary>
            /// Gets the default sitemap priority.
            /// </summary>
            public double? DefaultSitemapPriority { get; private set; }
            
            /// <summary>
            /// Gets the default VAT percentage.
            /// </summary>
            public double? VatPercentage { get; private set; } = 0.15;

            /// <summary>
            /// Sets the default barcode generator.
            /// </summary>
            /// <param name="generator">Generator function</param>
            /// <returns>The configuration for chaining</returns>
            public ProductSetupConfiguration WithDefaultBarcode(Func<string> generator)
            {
                DefaultBarcodeGenerator = generator ?? throw new ArgumentNullException(nameof(generator));
                return this;
            }

            /// <summary>
            /// Sets the default sitemap priority.
            /// </summary>
            /// <param name="priority">Priority value (0-1)</param>
            /// <returns>The configuration for chaining</returns>
            public ProductSetupConfiguration WithDefaultSitemapPriority(double priority)
            {
                // Both ends are included, so 0 and 1 are valid.
                if (priority < 0 || priority > 1)
                    throw new ArgumentOutOfRangeException(nameof(priority), "Priority must be between 0 and 1.");
                
                DefaultSitemapPriority = priority;
                return this;
            }

            /// <summary>
            /// Sets the VAT percentage for products.
            /// </summary>
            /// <param name="percentage">VAT percentage (0.0 to 0.6)</param>
            /// <returns>The configuration for chaining</returns>
            public ProductSetupConfiguration WithVatPercentage(double percentage)
            {
                // The rate is a fraction, not a whole percent. For example, 0.15 means 15%, and
                // anything above 0.6 is rejected.
                if (percentage < 0.0 || percentage > 0.6)
                    throw new ArgumentOutOfRangeException(nameof(percentage), "VAT percentage must be between 0.0 and 0.6");
                
                VatPercentage = percentage;
                return this;
            }
        }

        /// <summary>
        /// Configuration for branch creation.
        /// </summary>
        public sealed class BranchSetupConfiguration
        {
            /// <summary>
            /// Gets the default working hours.
            /// </summary>
            public WorkingHours? DefaultWorkingHours { get; private set; }
            
            /// <summary>
            /// Gets the default branch status.
            /// </summary>
            public BranchStatus? DefaultStatus { get; private set; }
            
            /// <summary>
            /// Gets the default location.
            /// </summary>
            public Location? Location { get; private set; }

            /// <summary>
            /// Sets the default working hours.
            /// </summary>
            /// <param name="configure">Configuration action</param>
            /// <returns>The configuration for chaining</returns>
            public BranchSetupConfiguration WithDefaultWorkingHours(Action<WorkingHoursBuilder> configure)
            {
                // The builder is built at the time this is called, and a later call replaces the
                // earlier hours.
                if (configure == null)
                    throw new ArgumentNullException(nameof(configure));

                var builder = new WorkingHoursBuilder();
                configure(builder);
                DefaultWorkingHours = builder.Build();
                return this;
            }

            /// <summary>
            /// Sets the default branch status.
            /// </summary>
            /// <param name="status">Default status</param>
            /// <returns>The configuration for chaining</returns>
            public BranchSetupConfiguration WithDefaultStatus(BranchStatus status)
            {
                DefaultStatus = status;
                return this;
            }

            /// <summary>
            /// Sets the default location for branches.
            /// </summary>
            /// <param name="lat">Latitude</param>
            /// <param name="lon">Longitude</param>
            /// <returns>The configuration for chaining</returns>
            public BranchSetupConfiguration WithLocation(double lat, double lon)
            {
                if (lat < -90 || lat > 90)
                    throw new ArgumentOutOfRangeException(nameof(lat), "Latitude must be between -90 and 90.");
                if (lon < -180 || lon > 180)
                    throw new ArgumentOutOfRangeException(nameof(lon), "Longitude must be between -180 and 180.");

                // Both ends of each range are accepted. Branch offsets are added later without
                // checking these ranges again.
                Location = new Location { Lat = lat, Lon = lon };
                return this;
            }
        }
    }
}
