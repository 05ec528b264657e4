using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Exceptions;
using BridaRio.Logging;
using BridaRio.Models;
using BridaRio.Services;

namespace BridaRio.Client
{


    /// <summary>
    /// Builder for product operations with full method chaining support
    /// </summary>
    public sealed class ProductBuilder
    {
        private readonly IProductService _service;
        private readonly ErrorHandler _errorHandler;
        private readonly ICalrezoLogger? _logger;

        internal ProductBuilder(
            IProductService service,
            ErrorHandler errorHandler,
            ICalrezoLogger? logger)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _errorHandler = errorHandler ?? throw new ArgumentNullException(nameof(errorHandler));
            _logger = logger;
        }

        /// <summary>
        /// Create a new product with comprehensive configuration options
        /// </summary>
        public ProductCreateBuilder Create()
        {
            return new ProductCreateBuilder(_service, _errorHandler, _logger);
        }

        /// <summary>
        /// Update an existing product using its ID (ivId)
        /// </summary>
        public ProductUpdateBuilder Update(string ivId)
        {
            return new ProductUpdateBuilder(ivId, _service, _errorHandler, _logger);
        }

        /// <summary>
        /// Query and list products with advanced filtering, sorting, and pagination
        /// </summary>
        public ProductQueryBuilder Query()
        {
            return new ProductQueryBuilder(_service, _errorHandler, _logger);
        }

        /// <summary>
        /// Delete a product by its ID (ivId)
        /// </summary>
        public ProductDeleteBuilder Delete(string ivId)
        {
            return new ProductDeleteBuilder(ivId, _service, _errorHandler, _logger);
        }

        /// <summary>
        /// Stream products with filtering and transformation
        /// </summary>
        public ProductStreamBuilder Stream()
        {
            return new ProductStreamBuilder(_service, _errorHandler, _logger);
        }
    }

    /// <summary>
    /// Builder for creating products with comprehensive configuration options
    /// </summary>
    public sealed class ProductCreateBuilder : BuilderBase<ProductCreateBuilder, ProductResponse>
    {
        private readonly IProductService _service;
        // Required
        private string _ivId = "";
        // Optional - Basic Info
        private string? _nameEn;
        private string? _nameAr;
        private string? _descEn;
        private string? _descAr;

        // Optional - Pricing (In Sar)  
        private double? _averagePrice;
        /// <summary>
        /// Internal fields are set from outside this class, for example by
        /// ProductAttributesBuilder.
        /// </summary>
        internal double? AveragePriceAfterVat;
        internal double? VatValue;

        // Optional - Categorization  
        private string? _categoryId;
        private string? _brandId;

        // Optional - Identifiers
        private string? _barcode;
        internal string? Gtin;
        internal string? Asin;
        internal List<string>? RelatedSkus;
        internal List<string>? Generics;
        internal string? Generic;
        internal string? SfdaCode;
        internal string? HsaCode;
        internal string? Nsku;

        // Optional - Assets  
        private string? _heroImageUrl;
        private List<string>? _secondaryImagesUrls;

        // Optional - Behavior & Attributes  
        private bool? _isQuickCommerce;
        private bool? _isShippable;
        private bool? _isRefrigerated;
        private bool? _isPom;
        private bool? _isEnabled;
        internal double? Buffer;
        internal double? SitemapPriority;
        internal bool? IsFastMoving;
        internal bool? IsRestricted;
        internal bool? IsBreakable;
        internal bool? IsWasfaty;

        internal ProductCreateBuilder(IProductService service, ErrorHandler errorHandler, ICalrezoLogger? logger)
            : base(errorHandler, logger)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        /// <summary>
        /// Set the product ID (ivId) - REQUIRED
        /// </summary>
        public ProductCreateBuilder WithId(string ivId)
        {
            // WithId and WithIvId are interchangeable; the last call wins.
            if (string.IsNullOrWhiteSpace(ivId)) throw new ArgumentException("Value cannot be null or whitespace.", nameof(ivId));
            _ivId = ivId;
            return this;
        }

        /// <summary>
        /// Set the product ID (ivId) - REQUIRED
        /// </summary>
        public ProductCreateBuilder WithIvId(string ivId)
        {
            if (string.IsNullOrWhiteSpace(ivId)) throw new ArgumentException("Value cannot be null or whitespace.", nameof(ivId));
            _ivId = ivId;
            return this;
        }

        /// <summary>
        /// Set the product name in English and optionally Arabic
        /// </summary>
        public ProductCreateBuilder WithName(string nameEn, string? nameAr = null)
        {
            if (string.IsNullOrWhiteSpace(nameEn)) throw new ArgumentException("Value cannot be null or whitespace.", nameof(nameEn));
            _nameEn = nameEn;
            // Leaving the Arabic name out clears any Arabic name set by an earlier call.
            _nameAr = nameAr;
            return this;
        }

        /// <summary>
        /// Set the product description in English and optionally Arabic
        /// </summary>
        public ProductCreateBuilder WithDescription(string? descEn, string? descAr = null)
        {
            _descEn = descEn;
            _descAr = descAr;
            return this;
        }

        /// <summary>
        /// Set pricing information
        /// </summary>
        /// <param name="price">Base price in SAR (Saudi Riyal)</param>
        /// <param name="vatPercentage">VAT as a percentage (15) or a fraction (0.15), at most 60%</param>
        public ProductCreateBuilder WithPrice(double price, double? vatPercentage = null)
        {
            // Zero is accepted, so a free product is allowed.
            if (price < 0)
                throw new ArgumentOutOfRangeException(nameof(price), "Price cannot be negative");

            _averagePrice = price;

            // Without a VAT argument, any VAT and after-VAT price from an earlier call are kept.
            if (vatPercentage.HasValue)
            {
                // Handle both percentage format (15) and decimal format (0.15)
                VatValue = vatPercentage.Value > 1 ? vatPercentage.Value / 100 : vatPercentage.Value;

                // Validate VAT percentage (0% to 60% reasonable range)
                if (VatValue > 0.60)
                    throw new ArgumentOutOfRangeException(nameof(vatPercentage), $"VAT percentage {vatPercentage}% is too high. Maximum allowed is 60%");

                // Calculate price after VAT
                AveragePriceAfterVat = price * (1 + VatValue.Value);
                // vat_value is sent as a percentage (15), like the request model reads it.
                VatValue *= 100;
            }

            return this;
        }

        /// <summary>
        /// Associate with a category using category ID
        /// </summary>
        public ProductCreateBuilder InCategory(string categoryId)
        {
            // Only set category if it's not empty
            if (!string.IsNullOrWhiteSpace(categoryId))
                _categoryId = categoryId;
            return this;
        }

        /// <summary>
        /// Associate with a brand using brand ID
        /// </summary>
        public ProductCreateBuilder WithBrand(string brandId)
        {
            // Only set brand if it's not empty
            if (!string.IsNullOrWhiteSpace(brandId))
                _brandId = brandId;
            return this;
        }

        /// <summary>
        /// Set product barcode
        /// </summary>
        public ProductCreateBuilder WithBarcode(string? barcode)
        {
            _barcode = barcode;
            return this;
        }





        /// <summary>
        /// Set product images
        /// </summary>
        public ProductCreateBuilder WithImages(string? heroImageUrl, params string[] secondaryImages)
        {
            _heroImageUrl = heroImageUrl;
            // An empty secondary list is stored as null, so the field is sent as null, not as an
            // empty list.
            _secondaryImagesUrls = secondaryImages.Length > 0 ? secondaryImages.ToList() : null;
            return this;
        }

        /// <summary>
        /// Enable quick commerce for this product
        /// </summary>
        public ProductCreateBuilder EnableQuickCommerce()
        {
            _isQuickCommerce = true;
            return this;
        }

        /// <summary>
        /// Enable shipping for this product
        /// </summary>
        public ProductCreateBuilder EnableShipping()
        {
            _isShippable = true;
            return this;
        }

        /// <summary>
        /// Mark product as refrigerated
        /// </summary>
        public ProductCreateBuilder AsRefrigerated()
        {
            _isRefrigerated = true;
            return this;
        }

        /// <summary>
        /// Mark product as prescription only (POM)
        /// </summary>
        public ProductCreateBuilder AsPrescriptionOnly()
        {
            _isPom = true;
            return this;
        }



        /// <summary>
        /// Mark product as enabled/disabled
        /// </summary>
        public ProductCreateBuilder AsEnabled(bool enabled = true)
        {
            _isEnabled = enabled;
            return this;
        }





        /// <summary>
        /// Configure advanced attributes using the attributes builder
        /// </summary>
        public ProductCreateBuilder WithAttributes(Action<ProductAttributesBuilder> configure)
        {
            // The attributes builder writes into this instance's internal fields; a null configure
            // throws NullReferenceException.
            var attributesBuilder = new ProductAttributesBuilder(this);
            configure(attributesBuilder);
            return this;
        }





        /// <summary>
        /// Execute the product creation request.
        /// </summary>
        protected override async Task<ProductResponse> ExecuteInternalAsync(CancellationToken cancellationToken)
        {
            // Validate required fields
            if (string.IsNullOrWhiteSpace(_ivId))
                throw new InvalidOperationException("Product ID is required. Call WithId() before executing.");

            // Lists are copied so later changes to the builder's lists do not change this request.
            var request = new ProductRequest
            {
                // Required
                IvId = _ivId,

                // Optional - Basic Info  
                NameEn = _nameEn,
                NameAr = _nameAr,
                DescEn = _descEn,
                DescAr = _descAr,

                // Optional - Pricing
                AveragePrice = _averagePrice,
                AveragePriceAfterVat = AveragePriceAfterVat,
                VatValue = VatValue,

                // Optional - Categorization
                CategoryId = _categoryId,
                BrandId = _brandId,

                // Optional - Identifiers
                Barcode = _barcode,
                Gtin = Gtin,

                // Optional - Assets
                HeroImageUrl = _heroImageUrl,
                SecondaryImagesUrls = _secondaryImagesUrls?.ToList(),

                // Optional - Behavior & Attributes  
                IsQuickCommerce = _isQuickCommerce,
                IsShippable = _isShippable,
                IsRefrigerated = _isRefrigerated,
                IsPom = _isPom,
                IsEnabled = _isEnabled,

                // Optional - Advanced Legacy Fields
                Asin = Asin,
                RelatedSkus = RelatedSkus?.ToList(),
                Generics = Generics?.ToList(),
                Generic = Generic,
                SfdaCode = SfdaCode,
                HsaCode = HsaCode,
                Nsku = Nsku,
                Buffer = Buffer,
                SitemapPriority = SitemapPriority,
                IsFastMoving = IsFastMoving,
                IsRestricted = IsRestricted,
                IsBreakable = IsBreakable,
                IsWasfaty = IsWasfaty
            };

            return await _service.CreateAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }


}
