/*
 * Collects product fields, filters and paging in fluent builders and hands them to an
 * IProductService as ProductRequest or ProductListRequest objects. The update, query and delete
 * builders derive from BuilderBase and each supply ExecuteInternalAsync, which turns their private
 * state into a request and makes one service call. The nested attribute builders hold a reference
 * to a parent and write straight into its members, so anything set inside a configure callback
 * lands on the parent that is later executed. ProductStreamBuilder pulls products through a
 * synchronous iterator over ListAllAsync and applies predicates and a count cap to them. It then
 * runs the registered processors for each product concurrently, up to a semaphore limit, and
 * gathers the outcomes in a StreamProcessingResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BridaRio;
using BridaRio.Exceptions;
using BridaRio.Logging;
using BridaRio.Models;
using BridaRio.Services;

namespace BridaRio.Client
{
    /// <summary>
    /// Builder for product attributes.
    /// </summary>
    public sealed class ProductAttributesBuilder
    {
        /// <summary>
        /// The create builder that every setter writes into. This class keeps no state of its own,
        /// so values set here are read back from the parent.
        /// </summary>
        private readonly ProductCreateBuilder _parent;

        internal ProductAttributesBuilder(ProductCreateBuilder parent)
        {
            _parent = parent ?? throw new ArgumentNullException(nameof(parent));
        }

        public ProductAttributesBuilder Gtin(string gtin)
        {
            _parent.Gtin = gtin;
            return this;
        }

        public ProductAttributesBuilder Asin(string asin)
        {
            _parent.Asin = asin;
            return this;
        }

        /// <summary>
        /// An empty argument list stores null rather than an empty list, so a call with no values
        /// clears any earlier list. ToList copies the array, so later changes to the caller's array
        /// do not reach the parent.
        /// </summary>
        public ProductAttributesBuilder RelatedSkus(params string[] skus)
        {
            _parent.RelatedSkus = skus.Length > 0 ? skus.ToList() : null;
            return this;
        }

        /// <summary>
        /// Same rule as RelatedSkus: no arguments store null, otherwise a copied list.
        /// </summary>
        public ProductAttributesBuilder Generics(params string[] generics)
        {
            _parent.Generics = generics.Length > 0 ? generics.ToList() : null;
            return this;
        }

        public ProductAttributesBuilder Generic(string generic)
        {
            _parent.Generic = generic;
            return this;
        }

        public ProductAttributesBuilder SfdaCode(string code)
        {
            _parent.SfdaCode = code;
            return this;
        }

        public ProductAttributesBuilder HsaCode(string code)
        {
            _parent.HsaCode = code;
            return this;
        }

        public ProductAttributesBuilder Nsku(string nsku)
        {
            _parent.Nsku = nsku;
            return this;
        }

        /// <summary>
        /// Both ends are inclusive, so 0 and 100 pass and 100.5 throws. The check runs before the
        /// parent is touched, so a rejected call leaves any earlier Buffer in place.
        /// </summary>
        public ProductAttributesBuilder Buffer(double buffer)
        {
            if (buffer < 0 || buffer > 100)
                throw new ArgumentOutOfRangeException(nameof(buffer), "Buffer must be between 0 and 100");
            
            _parent.Buffer = buffer;
            return this;
        }

        /// <summary>
        /// Inclusive range 0 to 1: 0.8 is stored and 1.2 throws, leaving the earlier value
        /// unchanged.
        /// </summary>
        public ProductAttributesBuilder SitemapPriority(double priority)
        {
            if (priority < 0 || priority > 1)
                throw new ArgumentOutOfRangeException(nameof(priority), "Sitemap priority must be between 0 and 1");
            
            _parent.SitemapPriority = priority;
            return this;
        }

        /// <summary>
        /// Same inclusive 0 to 100 bounds as Buffer. A rejected value throws before the parent
        /// changes.
        /// </summary>
        public ProductAttributesBuilder VatValue(double vatValue)
        {
            if (vatValue < 0 || vatValue > 100)
                throw new ArgumentOutOfRangeException(nameof(vatValue), "VAT value must be between 0 and 100");
            
            _parent.VatValue = vatValue;
            return this;
        }

        /// <summary>
        /// Only the lower bound is checked, so zero is accepted and there is no upper limit.
        /// </summary>
        public ProductAttributesBuilder AveragePriceAfterVat(double priceAfterVat)
        {
            if (priceAfterVat < 0)
                throw new ArgumentOutOfRangeException(nameof(priceAfterVat), "Average price after VAT cannot be negative");
            
            _parent.AveragePriceAfterVat = priceAfterVat;
            return this;
        }

        /// <summary>
        /// With no argument the flag is set to true. Passing false is the only way here to clear a
        /// flag set earlier. The other three flag setters below follow the same pattern.
        /// </summary>
        public ProductAttributesBuilder IsFastMoving(bool value = true)
        {
            _parent.IsFastMoving = value;
            return this;
        }

        public ProductAttributesBuilder IsRestricted(bool value = true)
        {
            _parent.IsRestricted = value;
            return this;
        }

        public ProductAttributesBuilder IsBreakable(bool value = true)
        {
            _parent.IsBreakable = value;
            return this;
        }

        public ProductAttributesBuilder IsWasfaty(bool value = true)
        {
            _parent.IsWasfaty = value;
            return this;
        }
    }

    /// <summary>
    /// Builder for product update operations.
    /// </summary>
    public sealed class ProductUpdateBuilder : BuilderBase<ProductUpdateBuilder, ProductResponse>
    {
        /// <summary>
        /// The identifier is used both as the update target passed to UpdateAsync and as IvId
        /// inside the request body.
        /// </summary>
        private readonly string _ivId;
        private readonly IProductService _service;
        /// <summary>
        /// Holds the ProductRequest property names touched by setters. It is shared by reference
        /// with every nested attributes builder. Entries are only ever added, and
        /// ExecuteInternalAsync reads its count to warn when no setter ran.
        /// </summary>
        private readonly HashSet<string> _modifiedFields = new();

        // Updated properties - nullable to support partial updates
        private string? _nameEn;
        private string? _nameAr;
        private string? _descEn;
        private string? _descAr;
        private double? _averagePrice;
        private double? _averagePriceAfterVat;
        private double? _vatValue;
        private string? _categoryId;
        private string? _brandId;
        private string? _barcode;
        private string? _heroImageUrl;
        /// <summary>
        /// A null list means the field was never set, or was set with no values.
        /// </summary>
        private List<string>? _secondaryImagesUrls;
        private bool? _isQuickCommerce;
        private bool? _isShippable;
        private bool? _isRefrigerated;
        private bool? _isPom;
        private bool? _isEnabled;
        private string? _gtin;
        private string? _asin;
        private List<string>? _relatedSkus;
        private List<string>? _generics;
        private string? _generic;
        private string? _sfdaCode;
        private string? _hsaCode;
        private string? _nsku;
        private double? _buffer;
        private double? _sitemapPriority;
        private bool? _isFastMoving;
        private bool? _isRestricted;
        private bool? _isBreakable;
        private bool? _isWasfaty;

        internal ProductUpdateBuilder(
            string ivId,
            IProductService service,
            ErrorHandler errorHandler,
            ICalrezoLogger? logger) : base(errorHandler, logger)
        {
            // Null, empty or whitespace-only identifiers throw before the service is stored, so a
            // built instance always has a usable _ivId.
            if (string.IsNullOrWhiteSpace(ivId))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(ivId));
            
            _ivId = ivId;
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        /// <summary>
        /// Updates the product name.
        /// </summary>
        public ProductUpdateBuilder WithName(string nameEn, string? nameAr = null)
        {
            // Both names are overwritten on every call, so omitting nameAr sets _nameAr to null.
            // NameAr is added to the set only when an Arabic name is passed.
            _nameEn = nameEn;
            _nameAr = nameAr;
            _modifiedFields.Add(nameof(ProductRequest.NameEn));
            if (nameAr != null)
                _modifiedFields.Add(nameof(ProductRequest.NameAr));
            return this;
        }

        /// <summary>
        /// Updates the product price.
        /// </summary>
        public ProductUpdateBuilder WithPrice(double price)
        {
            // Zero is allowed. A negative price throws before the field or the modified set
            // changes.
            if (price < 0)
                throw new ArgumentOutOfRangeException(nameof(price), "Price cannot be negative");
            
            _averagePrice = price;
            _modifiedFields.Add(nameof(ProductRequest.AveragePrice));
            return this;
        }

        /// <summary>
        /// Enables the product.
        /// </summary>
        public ProductUpdateBuilder Enable()
        {
            return SetEnabled(true);
        }

        /// <summary>
        /// Disables the product.
        /// </summary>
        public ProductUpdateBuilder Disable()
        {
            return SetEnabled(false);
        }

        /// <summary>
        /// Shared by Enable and Disable. If both are called, the last call wins, and IsEnabled is
        /// recorded once because the HashSet ignores duplicates.
        /// </summary>
        private ProductUpdateBuilder SetEnabled(bool enabled)
        {
            _isEnabled = enabled;
            _modifiedFields.Add(nameof(ProductRequest.IsEnabled));
            return this;
        }

        /// <summary>
        /// Configures additional product attributes.
        /// </summary>
        public ProductUpdateBuilder WithAttributes(Action<ProductUpdateAttributesBuilder> configure)
        {
            // Each call creates a fresh attributes builder bound to the same parent fields and
            // modified set. Repeated WithAttributes calls therefore accumulate, and a later setter
            // overwrites an earlier one for the same field.
            var attributesBuilder = new ProductUpdateAttributesBuilder(this, _modifiedFields);
            // configure runs synchronously before this method returns. If it throws, the exception
            // propagates, and any setters that already ran stay applied.
            configure(attributesBuilder);
            return this;
        }

        protected override async Task<ProductResponse> ExecuteInternalAsync(CancellationToken cancellationToken)
        {
            // An empty set only produces a warning when a logger exists. The request is still
            // built and sent, with every field except IvId null.
            if (_modifiedFields.Count == 0)
            {
                Logger?.LogWarning("No fields modified for product update {0}", _ivId);
            }

            // Every field is copied whether or not it was set, so untouched fields go out as null.
            // Each list is copied, so the request never shares a list instance with the builder.
            var request = new ProductRequest
            {
                IvId = _ivId,
                NameEn = _nameEn,
                NameAr = _nameAr,
                DescEn = _descEn,
                DescAr = _descAr,
                AveragePrice = _averagePrice,
                AveragePriceAfterVat = _averagePriceAfterVat,
                VatValue = _vatValue,
                CategoryId = _categoryId,
                BrandId = _brandId,
                Barcode = _barcode,
                HeroImageUrl = _heroImageUrl,
                SecondaryImagesUrls = _secondaryImagesUrls?.ToList(),
                IsQuickCommerce = _isQuickCommerce,
                IsShippable = _isShippable,
                IsRefrigerated = _isRefrigerated,
                IsPom = _isPom,
                IsEnabled = _isEnabled,
                Gtin = _gtin,
                Asin = _asin,
                RelatedSkus = _relatedSkus?.ToList(),
                Generics = _generics?.ToList(),
                Generic = _generic,
                SfdaCode = _sfdaCode,
                HsaCode = _hsaCode,
                Nsku = _nsku,
                Buffer = _buffer,
                SitemapPriority = _sitemapPriority,
                IsFastMoving = _isFastMoving,
                IsRestricted = _isRestricted,
                IsBreakable = _isBreakable,
                IsWasfaty = _isWasfaty
            };

            // The service's response is returned unchanged. Any exception from UpdateAsync passes
            // out of this method.
            return await _service.UpdateAsync(_ivId, request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Builder for product update attributes.
        /// </summary>
        public sealed class ProductUpdateAttributesBuilder
        {
            private readonly ProductUpdateBuilder _parent;
            /// <summary>
            /// The parent's own set, so additions made here are visible to the parent's
            /// ExecuteInternalAsync.
            /// </summary>
            private readonly HashSet<string> _modifiedFields;

            internal ProductUpdateAttributesBuilder(ProductUpdateBuilder parent, HashSet<string> modifiedFields)
            {
                _parent = parent ?? throw new ArgumentNullException(nameof(parent));
                _modifiedFields = modifiedFields ?? throw new ArgumentNullException(nameof(modifiedFields));
            }

            /// <summary>
            /// Works like WithName. Both descriptions are overwritten, and DescAr is recorded only
            /// when an Arabic description is given.
            /// </summary>
            public ProductUpdateAttributesBuilder Description(string descEn, string? descAr = null)
            {
                _parent._descEn = descEn;
                _parent._descAr = descAr;
                _modifiedFields.Add(nameof(ProductRequest.DescEn));
                if (descAr != null)
                    _modifiedFields.Add(nameof(ProductRequest.DescAr));
                return this;
            }

            public ProductUpdateAttributesBuilder Category(string categoryId)
            {
                _parent._categoryId = categoryId;
                _modifiedFields.Add(nameof(ProductRequest.CategoryId));
                return this;
            }

            public ProductUpdateAttributesBuilder Brand(string brandId)
            {
                _parent._brandId = brandId;
                _modifiedFields.Add(nameof(ProductRequest.BrandId));
                return this;
            }

            public ProductUpdateAttributesBuilder Barcode(string barcode)
            {
                _parent._barcode = barcode;
                _modifiedFields.Add(nameof(ProductRequest.Barcode));
                return this;
            }

            public ProductUpdateAttributesBuilder HeroImage(string heroImageUrl)
            {
                _parent._heroImageUrl = heroImageUrl;
                _modifiedFields.Add(nameof(ProductRequest.HeroImageUrl));
                return this;
            }

            /// <summary>
            /// With no URLs the list becomes null, but SecondaryImagesUrls is still recorded as
            /// modified.
            /// </summary>
            public ProductUpdateAttributesBuilder SecondaryImages(params string[] secondaryImages)
            {
                _parent._secondaryImagesUrls = secondaryImages.Length > 0 ? secondaryImages.ToList() : null;
                _modifiedFields.Add(nameof(ProductRequest.SecondaryImagesUrls));
                return this;
            }

            public ProductUpdateAttributesBuilder QuickCommerce(bool enabled)
            {
                _parent._isQuickCommerce = enabled;
                _modifiedFields.Add(nameof(ProductRequest.IsQuickCommerce));
                return this;
            }

            public ProductUpdateAttributesBuilder Shippable(bool enabled)
            {
                _parent._isShippable = enabled;
                _modifiedFields.Add(nameof(ProductRequest.IsShippable));
                return this;
            }

            public ProductUpdateAttributesBuilder Refrigerated(bool enabled)
            {
                _parent._isRefrigerated = enabled;
                _modifiedFields.Add(nameof(ProductRequest.IsRefrigerated));
                return this;
            }

            /// <summary>
            /// Writes the parent's _isPom field, which goes out as IsPom in the request.
            /// </summary>
            public ProductUpdateAttributesBuilder PrescriptionOnly(bool enabled)
            {
                _parent._isPom = enabled;
                _modifiedFields.Add(nameof(ProductRequest.IsPom));
                return this;
            }

            public ProductUpdateAttributesBuilder Gtin(string gtin)
            {
                _parent._gtin = gtin;
                _modifiedFields.Add(nameof(ProductRequest.Gtin));
                return this;
            }

            public ProductUpdateAttributesBuilder Asin(string asin)
            {
                _parent._asin = asin;
                _modifiedFields.Add(nameof(ProductRequest.Asin));
                return this;
            }

            /// <summary>
            /// No arguments store null while still recording RelatedSkus as modified. Otherwise the
            /// array is copied into a new list.
            /// </summary>
            public ProductUpdateAttributesBuilder RelatedSkus(params string[] skus)
            {
                _parent._relatedSkus = skus.Length > 0 ? skus.ToList() : null;
                _modifiedFields.Add(nameof(ProductRequest.RelatedSkus));
                return this;
            }

            /// <summary>
            /// Same handling as RelatedSkus: an empty call stores null but is still recorded.
            /// </summary>
            public ProductUpdateAttributesBuilder Generics(params string[] generics)
            {
                _parent._generics = generics.Length > 0 ? generics.ToList() : null;
                _modifiedFields.Add(nameof(ProductRequest.Generics));
                return this;
            }

            public ProductUpdateAttributesBuilder Generic(string generic)
            {
                _parent._generic = generic;
                _modifiedFields.Add(nameof(ProductRequest.Generic));
                return this;
            }

            public ProductUpdateAttributesBuilder SfdaCode(string code)
            {
                _parent._sfdaCode = code;
                _modifiedFields.Add(nameof(ProductRequest.SfdaCode));
                return this;
            }

            public ProductUpdateAttributesBuilder HsaCode(string code)
            {
                _parent._hsaCode = code;
                _modifiedFields.Add(nameof(ProductRequest.HsaCode));
                return this;
            }

            public ProductUpdateAttributesBuilder Nsku(string nsku)
            {
                _parent._nsku = nsku;
                _modifiedFields.Add(nameof(ProductRequest.Nsku));
                return this;
            }

            /// <summary>
            /// The same inclusive 0 to 100 bounds as the create-side Buffer. Out-of-range values
            /// throw before anything is recorded.
            /// </summary>
            public ProductUpdateAttributesBuilder Buffer(double buffer)
            {
                if (buffer < 0 || buffer > 100)
                    throw new ArgumentOutOfRangeException(nameof(buffer), "Buffer must be between 0 and 100");
                
                _parent._buffer = buffer;
                _modifiedFields.Add(nameof(ProductRequest.Buffer));
                return this;
            }

            /// <summary>
            /// Inclusive 0 to 1. A rejected value leaves both the field and the modified set
            /// untouched.
            /// </summary>
            public ProductUpdateAttributesBuilder SitemapPriority(double priority)
            {
                if (priority < 0 || priority > 1)
                    throw new ArgumentOutOfRangeException(nameof(priority), "Sitemap priority must be between 0 and 1");
                
                _parent._sitemapPriority = priority;
                _modifiedFields.Add(nameof(ProductRequest.SitemapPriority));
                return this;
            }

            public ProductUpdateAttributesBuilder FastMoving(bool enabled)
            {
                _parent._isFastMoving = enabled;
                _modifiedFields.Add(nameof(ProductRequest.IsFastMoving));
                return this;
            }

            public ProductUpdateAttributesBuilder Restricted(bool enabled)
            {
                _parent._isRestricted = enabled;
                _modifiedFields.Add(nameof(ProductRequest.IsRestricted));
                return this;
            }

            public ProductUpdateAttributesBuilder Breakable(bool enabled)
            {
                _parent._isBreakable = enabled;
                _modifiedFields.Add(nameof(ProductRequest.IsBreakable));
                return this;
            }

            public ProductUpdateAttributesBuilder Wasfaty(bool enabled)
            {
                _parent._isWasfaty = enabled;
                _modifiedFields.Add(nameof(ProductRequest.IsWasfaty));
                return this;
            }

            /// <summary>
            /// price feeds only the after-VAT computation and is not stored as the average price.
            /// Both VatValue and AveragePriceAfterVat are recorded together.
            /// </summary>
            public ProductUpdateAttributesBuilder Vat(double vatValue, double price)
            {
                _parent._vatValue = vatValue;
                // vatValue is a percentage. For example, Vat(15, 200) gives 200 * (1 + 15 / 100.0)
                // = 230, and a vatValue of 0 leaves the price unchanged.
                _parent._averagePriceAfterVat = price * (1 + vatValue / 100);
                _modifiedFields.Add(nameof(ProductRequest.VatValue));
                _modifiedFields.Add(nameof(ProductRequest.AveragePriceAfterVat));
                return this;
            }
        }
    }

    /// <summary>
    /// Builder for listing products with query parameters.
    /// </summary>
    public sealed class ProductQueryBuilder : BuilderBase<ProductQueryBuilder, ProductListResponse>
    {
        private readonly IProductService _service;
        private string? _search;
        private string? _categoryId;
        private string? _brandId;
        private bool? _enabled;
        private bool? _isFastMoving;
        private bool? _isQuickCommerce;
        private bool? _isRefrigerated;
        /// <summary>
        /// Defaults sent when Page or Take is never called: page 1 with 50 results.
        /// </summary>
        private int _page = 1;
        private int _limit = 50;
        private string? _orderBy;

        internal ProductQueryBuilder(IProductService service, ErrorHandler errorHandler, ICalrezoLogger? logger)
            : base(errorHandler, logger)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        /// <summary>
        /// Sets the sort field.
        /// </summary>
        public ProductQueryBuilder OrderBy(string orderBy)
        {
            // Null throws. Any earlier sort field stays in place in that case.
            _orderBy = orderBy ?? throw new ArgumentNullException(nameof(orderBy));
            return this;
        }

        /// <summary>
        /// Searches for products by barcode, Arabic name or English name.
        /// </summary>
        public ProductQueryBuilder SearchFor(string searchTerm)
        {
            // Each call replaces the previous term. Null is accepted and clears the search.
            _search = searchTerm;
            return this;
        }

        /// <summary>
        /// Filters by category ID.
        /// </summary>
        public ProductQueryBuilder InCategory(string categoryId)
        {
            _categoryId = categoryId;
            return this;
        }

        /// <summary>
        /// Filters by brand ID.
        /// </summary>
        public ProductQueryBuilder FromBrand(string brandId)
        {
            _brandId = brandId;
            return this;
        }

        /// <summary>
        /// Filters to show only enabled products.
        /// </summary>
        public ProductQueryBuilder EnabledOnly()
        {
            // Only ever sets true. No method here resets it to null, so once called the filter
            // stays on for this builder.
            _enabled = true;
            return this;
        }

        /// <summary>
        /// Filters to show only fast-moving products.
        /// </summary>
        public ProductQueryBuilder FastMovingOnly()
        {
            _isFastMoving = true;
            return this;
        }

        /// <summary>
        /// Filters to show only quick commerce products.
        /// </summary>
        public ProductQueryBuilder QuickCommerceOnly()
        {
            _isQuickCommerce = true;
            return this;
        }

        /// <summary>
        /// Filters to show only refrigerated products.
        /// </summary>
        public ProductQueryBuilder RefrigeratedOnly()
        {
            _isRefrigerated = true;
            return this;
        }

        /// <summary>
        /// Sets the page number for pagination.
        /// </summary>
        public ProductQueryBuilder Page(int page)
        {
            // Pages are 1-based, so 0 or a negative number throws.
            if (page < 1)
                throw new ArgumentOutOfRangeException(nameof(page), "Page must be at least 1");
            
            _page = page;
            return this;
        }

        /// <summary>
        /// Sets the limit for results per page.
        /// </summary>
        public ProductQueryBuilder Take(int limit)
        {
            // Inclusive 1 to 100. For example, 100 passes and 101 throws, keeping the previous
            // limit.
            if (limit < 1 || limit > 100)
                throw new ArgumentOutOfRangeException(nameof(limit), "Limit must be between 1 and 100");
            
            _limit = limit;
            return this;
        }

        protected override async Task<ProductListResponse> ExecuteInternalAsync(CancellationToken cancellationToken)
        {
            // Unset filters go out as null. Page and Limit always carry a value, either from the
            // defaults or from Page and Take.
            var request = new ProductListRequest
            {
                Page = _page,
                Limit = _limit,
                Search = _search,
                CategoryId = _categoryId,
                BrandId = _brandId,
                Enabled = _enabled,
                IsFastMoving = _isFastMoving,
                IsQuickCommerce = _isQuickCommerce,
                IsRefrigerated = _isRefrigerated
            };

            return await _service.ListAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Builder for deleting a product.
    /// </summary>
    public sealed class ProductDeleteBuilder : BuilderBase<ProductDeleteBuilder, bool>
    {
        private readonly string _ivId;
        private readonly IProductService _service;

        internal ProductDeleteBuilder(
            string ivId,
            IProductService service,
            ErrorHandler errorHandler,
            ICalrezoLogger? logger) : base(errorHandler, logger)
        {
            if (string.IsNullOrWhiteSpace(ivId))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(ivId));
            
            _ivId = ivId;
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        /// <summary>
        /// Returns true once DeleteAsync completes without throwing. Failures surface as
        /// exceptions, so this method never produces false.
        /// </summary>
        protected override async Task<bool> ExecuteInternalAsync(CancellationToken cancellationToken)
        {
            await _service.DeleteAsync(_ivId, cancellationToken).ConfigureAwait(false);
            return true;
        }
    }

    /// <summary>
    /// Builder for streaming products with processing capabilities.
    /// </summary>
    public sealed class ProductStreamBuilder
    {
        private readonly IProductService _service;
        private readonly ErrorHandler _errorHandler;
        private readonly ICalrezoLogger? _logger;
        /// <summary>
        /// Fixed at page 1 and 50 per request. No setter on this builder changes them.
        /// </summary>
        private readonly int _page = 1;
        private readonly int _limit = 50;
        private string? _search;
        private string? _categoryId;
        private string? _brandId;
        private bool? _enabled;
        private bool? _isFastMoving;
        private bool? _isQuickCommerce;
        private bool? _isRefrigerated;
        /// <summary>
        /// Null means no cap. The cap is applied both in StreamAsync and in the ProcessAllAsync
        /// loop.
        /// </summary>
        private int? _takeLimit;
        /// <summary>
        /// Predicates run in the order added. A product is kept only if every predicate passes.
        /// </summary>
        private readonly List<Func<ProductResponse, bool>> _filters = new();
        /// <summary>
        /// For each product, processors run one after another in the order added.
        /// </summary>
        private readonly List<Func<ProductResponse, Task>> _processors = new();
        /// <summary>
        /// Defaults to 5. The value also sets the semaphore size, which caps how many products are
        /// processed at once.
        /// </summary>
        private int _maxConcurrentProcessors = 5;
        /// <summary>
        /// The timeout covers all processors of one product together, not each processor
        /// separately.
        /// </summary>
        private TimeSpan _processTimeout = TimeSpan.FromSeconds(30);

        internal ProductStreamBuilder(
            IProductService service,
            ErrorHandler errorHandler,
            ICalrezoLogger? logger)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _errorHandler = errorHandler ?? throw new ArgumentNullException(nameof(errorHandler));
            _logger = logger;
        }

        /// <summary>
        /// Filters products based on a predicate.
        /// </summary>
        public ProductStreamBuilder Where(Func<ProductResponse, bool> predicate)
        {
            if (predicate == null)
                throw new ArgumentNullException(nameof(predicate));
            
            _filters.Add(predicate);
            return this;
        }

        /// <summary>
        /// Processes each product with the specified processor.
        /// </summary>
        public ProductStreamBuilder Process(Func<ProductResponse, Task> processor)
        {
            if (processor == null)
                throw new ArgumentNullException(nameof(processor));
            
            _processors.Add(processor);
            return this;
        }

        /// <summary>
        /// Sets the maximum number of concurrent processors.
        /// </summary>
        public ProductStreamBuilder WithConcurrency(int maxConcurrent)
        {
            // Inclusive 1 to 100. A rejected value leaves the previous concurrency in place.
            if (maxConcurrent < 1 || maxConcurrent > 100)
                throw new ArgumentOutOfRangeException(nameof(maxConcurrent), "Concurrency must be between 1 and 100");
            
            _maxConcurrentProcessors = maxConcurrent;
            return this;
        }

        /// <summary>
        /// Sets the timeout for processing each product.
        /// </summary>
        public ProductStreamBuilder WithProcessingTimeout(TimeSpan timeout)
        {
            // Zero and negative spans are rejected, so the per-product timer always has a positive
            // duration.
            if (timeout <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(timeout), "Timeout must be positive");
            
            _processTimeout = timeout;
            return this;
        }

        /// <summary>
        /// Limits the total number of products to fetch.
        /// </summary>
        public ProductStreamBuilder Take(int count)
        {
            // Zero or negative counts throw. Take(3) stops the stream after three kept products.
            if (count < 1)
                throw new ArgumentOutOfRangeException(nameof(count), "Count must be at least 1");
            
            _takeLimit = count;
            return this;
        }

        /// <summary>
        /// Searches for products by barcode, Arabic name or English name.
        /// </summary>
        public ProductStreamBuilder SearchFor(string searchTerm)
        {
            _search = searchTerm;
            return this;
        }

        /// <summary>
        /// Filters by category ID.
        /// </summary>
        public ProductStreamBuilder InCategory(string categoryId)
        {
            _categoryId = categoryId;
            return this;
        }

        /// <summary>
        /// Filters by brand ID.
        /// </summary>
        public ProductStreamBuilder FromBrand(string brandId)
        {
            _brandId = brandId;
            return this;
        }

        /// <summary>
        /// Filters to show only enabled products.
        /// </summary>
        public ProductStreamBuilder EnabledOnly()
        {
            _enabled = true;
            return this;
        }

        /// <summary>
        /// Processes all products with the configured filters and processors.
        /// </summary>
        public async Task<StreamProcessingResult<ProductResponse>> ProcessAllAsync(CancellationToken cancellationToken = default)
        {
            // StartedAt is taken before fetching, so ElapsedTime includes the time ListAllAsync
            // takes.
            var result = new StreamProcessingResult<ProductResponse>
            {
                StartedAt = DateTimeOffset.UtcNow
            };

            // Starts with all permits free. Each started product holds one permit until its
            // finally block releases it.
            using var semaphore = new SemaphoreSlim(_maxConcurrentProcessors, _maxConcurrentProcessors);

            try
            {
                var processedCount = 0;
                
                // StreamAsync is synchronous. Its first MoveNext calls ListAllAsync and blocks
                // this thread until it returns. A non-cancellation failure surfaces here as an
                // InvalidOperationException, which leaves this method after finally records the
                // times.
                foreach (var product in StreamAsync(cancellationToken: cancellationToken))
                {
                    // Counts products started, which mirrors the cap inside StreamAsync. With
                    // Take(3), both places stop after three products.
                    if (_takeLimit.HasValue && processedCount >= _takeLimit.Value)
                        break;

                    // Waits while all permits are taken. With a concurrency of 5, the sixth
                    // product waits here until one of the first five finishes.
                    await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
                    
                    // Deliberately not awaited. ProcessItemAsync catches every exception and
                    // releases its permit in finally, so the discarded task ends quietly and the
                    // permit count alone tracks what is still running.
                    _ = ProcessItemAsync(product, result, semaphore, cancellationToken);
                    
                    processedCount++;
                }

                // Wait for all remaining tasks to complete
                while (semaphore.CurrentCount < _maxConcurrentProcessors)
                {
                    // Polls every 50 ms. CurrentCount returns to the maximum only after every
                    // started product has released. Cancellation during this wait jumps to the
                    // catch below.
                    await Task.Delay(50, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                // Reached when the token cancels the fetch, a semaphore wait or the polling delay.
                // Products already finished keep their recorded outcomes.
                result.WasCancelled = true;
                // Started items see the same token and give their permits back at once; waiting
                // for them keeps the result and the semaphore untouched after this method returns.
                while (semaphore.CurrentCount < _maxConcurrentProcessors)
                    await Task.Delay(50).ConfigureAwait(false);
            }
            finally
            {
                // Runs on success, on cancellation, and when an exception leaves the method.
                result.CompletedAt = DateTimeOffset.UtcNow;
                result.ElapsedTime = result.CompletedAt - result.StartedAt;
            }

            return result;
        }

        private async Task ProcessItemAsync(
            ProductResponse product,
            StreamProcessingResult<ProductResponse> result,
            SemaphoreSlim semaphore,
            CancellationToken cancellationToken)
        {
            try
            {
                // The linked source fires on caller cancellation or after _processTimeout,
                // whichever comes first. It is disposed when this product finishes.
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                cts.CancelAfter(_processTimeout);

                // The first processor that throws stops the remaining ones for this product, and
                // its exception reaches the catch below.
                async Task RunProcessorsAsync()
                {
                    foreach (var processor in _processors)
                    {
                        await processor(product).ConfigureAwait(false);
                    }
                }

                // The processors take no token, so running past the timeout records a
                // TimeoutException for this product while they are left to finish.
                await RequestDeadline.WaitAsync(RunProcessorsAsync(), cts.Token, cancellationToken,
                    $"Processing product {product.IvId} timed out after {_processTimeout}").ConfigureAwait(false);

                // Reached only when the wait returned without throwing, meaning all processors
                // finished in time.
                result.RecordSuccess(product);
            }
            catch (Exception ex)
            {
                // Any exception reaching here is recorded against this product rather than
                // rethrown, so one failing product does not stop the others.
                result.RecordError(product, ex);
                _logger?.LogError(ex, "Error processing product " + product.IvId);
            }
            finally
            {
                // Always returns the permit. Both wait loops in ProcessAllAsync depend on this to
                // see CurrentCount reach the maximum.
                semaphore.Release();
            }
        }

        /// <summary>
        /// An iterator: no code here runs until the caller first calls MoveNext, and it then
        /// continues lazily one product at a time.
        /// </summary>
        private IEnumerable<ProductResponse> StreamAsync(CancellationToken cancellationToken = default)
        {
            // Uses the same filter fields as ProductQueryBuilder, but with the fixed page and
            // limit.
            var request = new ProductListRequest
            {
                Page = _page,
                Limit = _limit,
                Search = _search,
                CategoryId = _categoryId,
                BrandId = _brandId,
                Enabled = _enabled,
                IsFastMoving = _isFastMoving,
                IsQuickCommerce = _isQuickCommerce,
                IsRefrigerated = _isRefrigerated
            };

            if (request == null)
            {
                throw new InvalidOperationException("Failed to construct valid ProductListRequest");
            }

            IEnumerable<ProductResponse>? enumerable = null;

            try
            {
                // Blocks on the service task. Cancellation is rethrown unchanged so
                // ProcessAllAsync can mark WasCancelled, while every other failure is logged and
                // wrapped.
                enumerable = _service.ListAllAsync(request, cancellationToken).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger?.LogError("Failed to retrieve products from service", ex);
                throw new InvalidOperationException("Product streaming operation failed during service call", ex);
            }

            // A null result from the service yields nothing, giving an empty run instead of an
            // error.
            if (enumerable == null)
            {
                yield break;
            }

            var itemsYielded = 0;

            foreach (var product in enumerable)
            {
                // Null entries are skipped and do not count toward the take limit.
                if (product == null)
                {
                    continue;
                }

                var shouldYield = true;

                if (_filters?.Count > 0)
                {
                    // All stops at the first false, so later predicates never run for a rejected
                    // product. A null predicate counts as a pass, and a throwing one counts as a
                    // rejection. For example, with [a, throws, b], if a passes, the second rejects
                    // the product and b is never called.
                    shouldYield = _filters.All(f =>
                    {
                        if (f == null) return true;
                        try
                        {
                            return f(product);
                        }
                        catch (Exception ex)
                        {
                            // Logs product.Id, while the processing errors elsewhere log IvId.
                            _logger?.LogWarning("Filter execution failed for product " + product.Id, ex);
                            return false;
                        }
                    });
                }

                if (shouldYield)
                {
                    yield return product;
                    // Incremented only after the consumer asks for the next item. If
                    // ProcessAllAsync breaks first, the iterator simply stops here.
                    itemsYielded++;

                    // A lifted comparison: when _takeLimit is null, _takeLimit > 0 is false, so
                    // there is no cap. With 3, the stream ends right after the third kept product.
                    if (_takeLimit > 0 && itemsYielded >= _takeLimit)
                    {
                        yield break;
                    }
                }
            }
        }
    }
}
