/*
 * Fluent builders for SKU create, update, stock change, list and delete operations against
 * ISkuService. Each setter checks its argument at once, stores it in a field and returns the same
 * builder so calls can be chained. ExecuteInternalAsync, reached through BuilderBase, then copies
 * the collected fields into a request model and makes one service call. Fields the caller never
 * set stay null in that model.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Exceptions;
using BridaRio.Logging;
using BridaRio.Models;
using BridaRio.Services;

namespace BridaRio.Client;

/// <summary>
/// Builder for creating new SKUs
/// </summary>
public sealed class SkuCreateBuilder : BuilderBase<SkuCreateBuilder, SkuResponse>
{
    private readonly ISkuService _service;
    private string? _categoryId;
    private string? _barcode;
    private string? _gtin;
    private double? _price;
    private double? _qty;
    private double? _maxQty;
    private double? _buffer;
    private double? _reorderThreshold;
    private bool? _available;
    private string? _amazonSku;
    private string? _amazonAsin;
    private string? _noonNsku;
    private string? _noonZsku;
    private string? _sallaId;
    private string? _zidId;
    private string? _uId;
    /// <summary>
    /// The three required ids start as empty strings, not null. Their setters refuse blanks, but a
    /// builder whose setters were never called still reaches ValidateRequest, which throws for them
    /// at execution time.
    /// </summary>
    private string _ivId = string.Empty;
    private string _branchIvId = string.Empty;
    private string _productIvId = string.Empty;

    internal SkuCreateBuilder(
        ISkuService service,
        ErrorHandler errorHandler,
        ICalrezoLogger? logger)
        : base(errorHandler, logger)
    {
        // A null service fails here at construction, not later when the request runs.
        _service = service ?? throw new ArgumentNullException(nameof(service));
    }

    /// <summary>
    /// Sets the IVID of the product this SKU belongs to
    /// </summary>
    public SkuCreateBuilder ForProduct(string productIvId)
    {
        // Blank or whitespace-only ids throw at once, so a bad value never replaces an id set
        // earlier.
        if (string.IsNullOrWhiteSpace(productIvId))
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(productIvId));
        _productIvId = productIvId;
        return this;
    }

    /// <summary>
    /// Sets the branch IVID for this SKU
    /// </summary>
    public SkuCreateBuilder InBranch(string branchIvId)
    {
        if (string.IsNullOrWhiteSpace(branchIvId))
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(branchIvId));
        _branchIvId = branchIvId;
        return this;
    }

    /// <summary>
    /// Sets the SKU's unique identifier
    /// </summary>
    public SkuCreateBuilder WithIvId(string ivId)
    {
        if (string.IsNullOrWhiteSpace(ivId))
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(ivId));
        _ivId = ivId;
        return this;
    }

    /// <summary>
    /// Sets the price for this SKU
    /// </summary>
    public SkuCreateBuilder WithPrice(double price)
    {
        // Zero is accepted and only negative prices throw. Calling again replaces the earlier
        // price.
        if (price < 0)
            throw new ArgumentOutOfRangeException(nameof(price), "Value cannot be negative.");
        _price = price;
        return this;
    }

    /// <summary>
    /// Sets the stock quantity and optional maximum quantity
    /// </summary>
    public SkuCreateBuilder WithStock(double quantity, double? maxQuantity = null)
    {
        if (quantity < 0)
            throw new ArgumentOutOfRangeException(nameof(quantity), "Value cannot be negative.");
        // Example: WithStock(5, 3) throws ArgumentException, while WithStock(5, 5) and
        // WithStock(5) pass. The maximum is checked only against the quantity given in this same
        // call.
        if (maxQuantity.HasValue && maxQuantity < quantity)
            throw new ArgumentException("Max quantity cannot be less than current quantity");

        _qty = quantity;
        // Both fields are overwritten together, so a later WithStock without a maximum clears a
        // maximum set before.
        _maxQty = maxQuantity;
        return this;
    }

    /// <summary>
    /// Sets the reorder threshold
    /// </summary>
    public SkuCreateBuilder WithReorderThreshold(double threshold)
    {
        if (threshold < 0)
            throw new ArgumentOutOfRangeException(nameof(threshold), "Value cannot be negative.");
        _reorderThreshold = threshold;
        return this;
    }

    /// <summary>
    /// Sets the availability status
    /// </summary>
    public SkuCreateBuilder AsAvailable(bool available = true)
    {
        // With no argument this sets true; AsAvailable(false) sends false explicitly.
        _available = available;
        return this;
    }

    /// <summary>
    /// Sets the product barcode
    /// </summary>
    public SkuCreateBuilder WithBarcode(string barcode)
    {
        // The barcode, GTIN, category and Amazon SKU setters take any value, null included, and
        // null leaves the field as if it was never set.
        _barcode = barcode;
        return this;
    }

    /// <summary>
    /// Sets the Amazon SKU identifier
    /// </summary>
    public SkuCreateBuilder WithAmazonSku(string amazonSku)
    {
        // MarketplaceIdsBuilder.Amazon writes this same field, so whichever of the two runs last
        // decides the value sent.
        _amazonSku = amazonSku;
        return this;
    }
    /// <summary>
    /// Sets the product's GTIN
    /// </summary>
    public SkuCreateBuilder WithGtin(string gtin)
    {
        _gtin = gtin;
        return this;
    }

    /// <summary>
    /// Sets the category ID for this SKU
    /// </summary>
    public SkuCreateBuilder InCategory(string categoryId)
    {
        _categoryId = categoryId;
        return this;
    }

    /// <summary>
    /// Sets the buffer quantity
    /// </summary>
    public SkuCreateBuilder WithBuffer(double buffer)
    {
        if (buffer < 0)
            throw new ArgumentOutOfRangeException(nameof(buffer), "Value cannot be negative.");
        _buffer = buffer;
        return this;
    }

    /// <summary>
    /// Configures marketplace-specific identifiers
    /// </summary>
    public SkuCreateBuilder WithMarketplaceIds(Action<MarketplaceIdsBuilder> configure)
    {
        // The nested builder writes straight into this builder's private fields, so its settings
        // remain after configure returns. A null configure throws NullReferenceException when it
        // is invoked.
        var builder = new MarketplaceIdsBuilder(this);
        configure(builder);
        return this;
    }

    protected override async Task<SkuResponse> ExecuteInternalAsync(CancellationToken cancellationToken)
    {
        // Required ids are checked here and not in the setters, so the setters may be called in
        // any order before execution.
        ValidateRequest();

        // Every collected field is copied into one request, and unset optional values go across as
        // null.
        var request = new SkuRequest
        {
            IvId = _ivId,
            BranchIvId = _branchIvId,
            ProductIvId = _productIvId,
            CategoryId = _categoryId,
            Barcode = _barcode,
            Gtin = _gtin,
            Price = _price,
            Qty = _qty,
            MaxQty = _maxQty,
            Buffer = _buffer,
            ReorderThreshold = _reorderThreshold,
            Available = _available,
            AmazonSku = _amazonSku,
            AmazonAsin = _amazonAsin,
            NoonNsku = _noonNsku,
            NoonZsku = _noonZsku,
            SallaId = _sallaId,
            ZidId = _zidId,
            UId = _uId
        };

        try
        {
            return await _service.CreateAsync(request, cancellationToken).ConfigureAwait(false);
        }
        catch (CalrezoApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Conflict)
        {
            // A 409 Conflict from the service becomes InvalidOperationException naming the SKU and
            // branch, with the original exception kept as the inner one. Other API errors are not
            // caught here.
            throw new InvalidOperationException($"SKU with ID '{_ivId}' already exists for branch '{_branchIvId}'", ex);
        }
    }

    private void ValidateRequest()
    {
        // The checks run branch, SKU, product in that order, so a builder missing all three
        // reports only the branch.
        if (string.IsNullOrWhiteSpace(_branchIvId))
            throw new InvalidOperationException("Branch ID is required");
        if (string.IsNullOrWhiteSpace(_ivId))
            throw new InvalidOperationException("SKU ID is required");
        if (string.IsNullOrWhiteSpace(_productIvId))
            throw new InvalidOperationException("Product ID is required");
    }

    /// <summary>
    /// Builder for marketplace-specific identifiers
    /// </summary>
    public sealed class MarketplaceIdsBuilder
    {
        private readonly SkuCreateBuilder _parent;

        internal MarketplaceIdsBuilder(SkuCreateBuilder parent)
        {
            _parent = parent ?? throw new ArgumentNullException(nameof(parent));
        }

        /// <summary>
        /// Sets Amazon marketplace identifiers
        /// </summary>
        public MarketplaceIdsBuilder Amazon(string sku, string asin)
        {
            // Both Amazon values are written together, so passing null for either clears a value
            // set earlier.
            _parent._amazonSku = sku;
            _parent._amazonAsin = asin;
            return this;
        }

        /// <summary>
        /// Sets Noon marketplace identifiers
        /// </summary>
        public MarketplaceIdsBuilder Noon(string nsku, string? zsku = null)
        {
            _parent._noonNsku = nsku;
            // Leaving zsku out writes null, which clears any zsku from an earlier Noon call.
            _parent._noonZsku = zsku;
            return this;
        }

        /// <summary>
        /// Sets Salla marketplace identifier
        /// </summary>
        public MarketplaceIdsBuilder Salla(string id)
        {
            // Each of these setters returns the nested builder, so marketplace calls chain inside
            // the configure callback.
            _parent._sallaId = id;
            return this;
        }

        /// <summary>
        /// Sets Zid marketplace identifier
        /// </summary>
        public MarketplaceIdsBuilder Zid(string id)
        {
            _parent._zidId = id;
            return this;
        }

        /// <summary>
        /// Sets unique identifier
        /// </summary>
        public MarketplaceIdsBuilder UniqueId(string uId)
        {
            _parent._uId = uId;
            return this;
        }
    }
}

/// <summary>
/// Builder for updating existing SKUs
/// </summary>
public sealed class SkuUpdateBuilder : BuilderBase<SkuUpdateBuilder, SkuResponse>
{
    /// <summary>
    /// The SKU id and branch are fixed at construction, and no setter changes them.
    /// </summary>
    private readonly string _ivId;
    private readonly string? _branchId;
    private readonly ISkuService _service;
    private string? _categoryId;
    private string? _barcode;
    private string? _gtin;
    private double? _price;
    private double? _qty;
    private double? _maxQty;
    private double? _buffer;
    private double? _reorderThreshold;
    private bool? _available;
    private string? _amazonSku;
    private string? _amazonAsin;
    private string? _noonNsku;
    private string? _noonZsku;
    private string? _sallaId;
    private string? _zidId;
    private string? _uId;

    internal SkuUpdateBuilder(
        string ivId,
        string? branchId,
        ISkuService service,
        ErrorHandler errorHandler,
        ICalrezoLogger? logger)
        : base(errorHandler, logger)
    {
        if (string.IsNullOrWhiteSpace(ivId))
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(ivId));
        _ivId = ivId;
        // The branch is not checked; it may be null or blank and goes to the service as given.
        _branchId = branchId;
        _service = service ?? throw new ArgumentNullException(nameof(service));
    }

    /// <summary>
    /// Updates the price
    /// </summary>
    public SkuUpdateBuilder WithPrice(double price)
    {
        if (price < 0)
            throw new ArgumentOutOfRangeException(nameof(price), "Value cannot be negative.");
        _price = price;
        return this;
    }

    /// <summary>
    /// Updates the stock quantity and max quantity
    /// </summary>
    public SkuUpdateBuilder WithStock(double quantity, double? maxQuantity = null)
    {
        if (quantity < 0)
            throw new ArgumentOutOfRangeException(nameof(quantity), "Value cannot be negative.");
        // The maximum is not compared with the quantity here, so WithStock(5, 3) is accepted. A
        // missing maximum writes null over an earlier one.
        _qty = quantity;
        _maxQty = maxQuantity;
        return this;
    }

    /// <summary>
    /// Updates the availability status
    /// </summary>
    public SkuUpdateBuilder SetAvailability(bool available)
    {
        _available = available;
        return this;
    }

    /// <summary>
    /// Updates the barcode
    /// </summary>
    public SkuUpdateBuilder WithBarcode(string barcode)
    {
        _barcode = barcode;
        return this;
    }

    protected override async Task<SkuResponse> ExecuteInternalAsync(
        CancellationToken cancellationToken)
    {
        var request = new SkuRequest
        {
            // Branch and product ids keep the constructor's empty values (their setters refuse
            // blanks); the path and query name the SKU.
            IvId = _ivId,
            CategoryId = _categoryId,
            Barcode = _barcode,
            Gtin = _gtin,
            Price = _price,
            Qty = _qty,
            MaxQty = _maxQty,
            Buffer = _buffer,
            ReorderThreshold = _reorderThreshold,
            Available = _available,
            AmazonSku = _amazonSku,
            AmazonAsin = _amazonAsin,
            NoonNsku = _noonNsku,
            NoonZsku = _noonZsku,
            SallaId = _sallaId,
            ZidId = _zidId,
            UId = _uId
        };

        // The id goes both in the request body and as its own argument, together with the branch,
        // which may be null.
        return await _service.UpdateAsync(_ivId, request, _branchId, cancellationToken).ConfigureAwait(false);
    }
}

/// <summary>
/// Builder for updating SKU stock levels
/// </summary>
public sealed class SkuStockBuilder : BuilderBase<SkuStockBuilder, SkuResponse>
{
    private readonly string _ivId;
    private readonly string? _branchId;
    private readonly ISkuService _service;
    private double? _qty;
    private bool? _available;
    /// <summary>
    /// MarkAsOutOfStock sets this and nothing clears it. Afterwards SetQuantity always throws, even
    /// for zero, and SetAvailability accepts only false.
    /// </summary>
    private bool _markingOutOfStock;

    internal SkuStockBuilder(
        string ivId,
        string? branchId,
        ISkuService service,
        ErrorHandler errorHandler,
        ICalrezoLogger? logger)
        : base(errorHandler, logger)
    {
        if (string.IsNullOrWhiteSpace(ivId))
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(ivId));
        // Blank ids throw at construction, so the builder always has an id to send.
        _ivId = ivId;
        _branchId = branchId;
        _service = service ?? throw new ArgumentNullException(nameof(service));
    }

    /// <summary>
    /// Sets the current stock quantity
    /// </summary>
    public SkuStockBuilder SetQuantity(double quantity)
    {
        if (quantity < 0)
            throw new ArgumentOutOfRangeException(nameof(quantity), "Value cannot be negative.");
        if (_markingOutOfStock)
            throw new InvalidOperationException("Cannot set quantity after marking as out of stock");

        _qty = quantity;
        return this;
    }

    /// <summary>
    /// Sets the availability status
    /// </summary>
    public SkuStockBuilder SetAvailability(bool available)
    {
        // Setting false is still allowed after marking, because it matches the value marking
        // already set.
        if (_markingOutOfStock && available)
            throw new InvalidOperationException("Cannot set availability to true after marking as out of stock");

        _available = available;
        return this;
    }

    /// <summary>
    /// Marks the SKU as out of stock (sets quantity to 0 and availability to false)
    /// </summary>
    public SkuStockBuilder MarkAsOutOfStock()
    {
        // A null quantity does not compare as greater than zero, so marking works when no quantity
        // was set or when it was 0. SetQuantity(3) followed by MarkAsOutOfStock throws.
        if (_qty > 0)
            throw new InvalidOperationException("Cannot mark as out of stock when quantity is set to a positive value");

        _markingOutOfStock = true;
        _qty = 0;
        // This overrides any availability set earlier, including true.
        _available = false;
        return this;
    }

    protected override async Task<SkuResponse> ExecuteInternalAsync(
        CancellationToken cancellationToken)
    {
        // At least one value must be set. A builder with no calls throws here, while
        // SetAvailability(false) alone is enough.
        if (_qty == null && _available == null)
            throw new InvalidOperationException("No stock updates specified");

        // The branch goes both in the body and as a separate argument, and it may be null.
        var request = new SkuStockUpdateRequest
        {
            IvId = _ivId,
            BranchIvId = _branchId,
            Qty = _qty,
            Available = _available
        };

        return await _service.UpdateStockAsync(_ivId, request, _branchId, cancellationToken).ConfigureAwait(false);
    }
}

/// <summary>
/// Builder for querying SKUs
/// </summary>
public sealed class SkuQueryBuilder : BuilderBase<SkuQueryBuilder, SkuListResponse>
{
    private readonly ISkuService _service;
    private string? _branchId;
    private string? _productId;
    private bool? _available;
    private bool? _lowStock;
    /// <summary>
    /// These defaults apply when Page or Take is never called: the first page with 50 items.
    /// </summary>
    private int _page = 1;
    private int _limit = 50;

    internal SkuQueryBuilder(
        ISkuService service,
        ErrorHandler errorHandler,
        ICalrezoLogger? logger)
        : base(errorHandler, logger)
    {
        _service = service ?? throw new ArgumentNullException(nameof(service));
    }

    /// <summary>
    /// Filters by branch
    /// </summary>
    public SkuQueryBuilder InBranch(string branchId)
    {
        if (string.IsNullOrWhiteSpace(branchId))
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(branchId));
        _branchId = branchId;
        return this;
    }

    /// <summary>
    /// Filters by product
    /// </summary>
    public SkuQueryBuilder ForProduct(string productId)
    {
        if (string.IsNullOrWhiteSpace(productId))
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(productId));
        _productId = productId;
        return this;
    }

    /// <summary>
    /// Shows only available SKUs
    /// </summary>
    public SkuQueryBuilder AvailableOnly()
    {
        // The filter can only be turned on. Without this call it stays null, and no method here
        // sets it to false.
        _available = true;
        return this;
    }

    /// <summary>
    /// Shows only low stock SKUs
    /// </summary>
    public SkuQueryBuilder LowStockOnly()
    {
        _lowStock = true;
        return this;
    }

    /// <summary>
    /// Sets the page number
    /// </summary>
    public SkuQueryBuilder Page(int page)
    {
        if (page < 1)
            throw new ArgumentOutOfRangeException(nameof(page), "Page must be at least 1");
        _page = page;
        return this;
    }

    /// <summary>
    /// Sets the maximum number of items to return
    /// </summary>
    public SkuQueryBuilder Take(int limit)
    {
        // The bounds are inclusive: Take(1) and Take(100) pass, while Take(0) and Take(101) throw.
        if (limit is < 1 or > 100)
            throw new ArgumentOutOfRangeException(nameof(limit), "Limit must be between 1 and 100");

        _limit = limit;
        return this;
    }

    protected override async Task<SkuListResponse> ExecuteInternalAsync(
        CancellationToken cancellationToken)
    {
        var request = new SkuListRequest
        {
            Page = _page,
            Limit = _limit,
            BranchId = _branchId,
            ProductId = _productId,
            Available = _available,
            LowStock = _lowStock
        };

        return await _service.ListAsync(request, cancellationToken).ConfigureAwait(false);
    }
}


/// <summary>
/// Builder for deleting SKUs
/// </summary>
public sealed class SkuDeleteBuilder : BuilderBase<SkuDeleteBuilder, bool>
{
    private readonly string _ivId;
    private readonly string? _branchId;
    private readonly ISkuService _service;

    internal SkuDeleteBuilder(
        string ivId,
        string? branchId,
        ISkuService service,
        ErrorHandler errorHandler,
        ICalrezoLogger? logger)
        : base(errorHandler, logger)
    {
        if (string.IsNullOrWhiteSpace(ivId))
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(ivId));
        _ivId = ivId;
        _branchId = branchId;
        _service = service ?? throw new ArgumentNullException(nameof(service));
    }

    protected override async Task<bool> ExecuteInternalAsync(CancellationToken cancellationToken)
    {
        // The result is true once DeleteAsync completes. A failed delete reaches the caller as the
        // service's exception, so this never returns false.
        await _service.DeleteAsync(_ivId, _branchId, cancellationToken).ConfigureAwait(false);
        return true;
    }
}
