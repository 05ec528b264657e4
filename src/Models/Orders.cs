/*
 * Order line items and order records read from JSON, with validation in two layers. Constructors
 * and property setters throw at once on null or blank identifiers, and Newtonsoft reports such
 * failures as deserialization errors. Data-annotation attributes and each class's Validate method
 * then return rule violations as results instead of throwing. OrderResponse holds a list of
 * OrderProduct items and, in its own Validate, compares their SKU ids against its separate skus
 * list. Validate methods are iterators, so checks run only when the results are enumerated, and
 * one call can yield several results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using BridaRio.Converters;
using Newtonsoft.Json;

namespace BridaRio.Models;



/// <summary>
/// An order line whose identifiers can never be set to null or blank after construction. Its
/// Validate adds range and total-price rules.
/// </summary>
sealed public class OrderProduct: IValidatableObject
{
    /// <summary>
    /// The backing fields let the setters reject bad values. The parameterless constructor fills
    /// them with empty strings, which only the setters or the Validate checks guard against.
    /// </summary>
    private string _name;
    private string _productId;
    private string _skuId;

    [JsonProperty("name", Required = Required.Always)]
    [Required(ErrorMessage = "Product name is required")]
    [MaxLength(255, ErrorMessage = "Product name cannot exceed 255 characters")]
    public string Name 
    { 
        get => _name;
        set
        {
            // Deserialization goes through this setter too, so a JSON "name" of "  " fails the
            // whole read.
            if (value == null) throw new ArgumentNullException(nameof(Name));
            if (string.IsNullOrWhiteSpace(value)) 
                throw new ArgumentException("Product name cannot be empty or whitespace.", nameof(Name));
            _name = value;
        }
    }
    
    /// <summary>
    /// Range starts at 0, so a free item priced 0 passes. The matching negative check in Validate
    /// gives its own message.
    /// </summary>
    [JsonProperty("price")]
    [Required(ErrorMessage = "Price is required")]
    [Range(0, double.MaxValue, ErrorMessage = "Price must be non-negative")]
    public double Price { get; set; }
    
    [JsonProperty("product_id", Required = Required.Always)]
    [Required(ErrorMessage = "Product ID is required")]
    [MaxLength(255, ErrorMessage = "Product ID cannot exceed 255 characters")]
    public string ProductId 
    { 
        get => _productId; 
        set
        {
            if (value == null) throw new ArgumentNullException(nameof(ProductId));
            if (string.IsNullOrWhiteSpace(value)) 
                throw new ArgumentException("Product ID cannot be empty or whitespace.", nameof(ProductId));
            _productId = value;
        }
    }
    
    /// <summary>
    /// A non-nullable int, so an absent "quantity" reads as 0 and fails both this Range and the
    /// Validate rule.
    /// </summary>
    [JsonProperty("quantity")]
    [Required(ErrorMessage = "Quantity is required")]
    [Range(1, int.MaxValue, ErrorMessage = "Quantity must be at least 1")]
    public int Quantity { get; set; }
    
    [JsonProperty("sku_id", Required = Required.Always)]
    [Required(ErrorMessage = "SKU ID is required")]
    [MaxLength(255, ErrorMessage = "SKU ID cannot exceed 255 characters")]
    public string SkuId
    {
        get => _skuId;
        set
        {
            if (value == null) throw new ArgumentNullException(nameof(SkuId));
            if (string.IsNullOrWhiteSpace(value)) 
                throw new ArgumentException("SKU ID cannot be empty or whitespace.", nameof(SkuId));
            _skuId = value;
        }
    }

    /// <summary>
    /// Not sent or read as JSON. For example, Price 19.99 and Quantity 3 give about 59.97, with
    /// float rounding.
    /// </summary>
    [JsonIgnore]
    public double TotalPrice => Price * Quantity;

    // Constructor for required properties
    public OrderProduct(string name, string productId, string skuId)
    {
        // The same null and blank rules as the setters, written again here because the constructor
        // assigns the fields directly and skips the setters.
        if (name == null) throw new ArgumentNullException(nameof(name));
        if (string.IsNullOrWhiteSpace(name)) 
            throw new ArgumentException("Product name cannot be empty or whitespace.", nameof(name));
            
        if (productId == null) throw new ArgumentNullException(nameof(productId));
        if (string.IsNullOrWhiteSpace(productId)) 
            throw new ArgumentException("Product ID cannot be empty or whitespace.", nameof(productId));
            
        if (skuId == null) throw new ArgumentNullException(nameof(skuId));
        if (string.IsNullOrWhiteSpace(skuId)) 
            throw new ArgumentException("SKU ID cannot be empty or whitespace.", nameof(skuId));
            
        _name = name;
        _productId = productId;
        _skuId = skuId;
    }

    // Private constructor for JSON deserialization
    [JsonConstructor]
    private OrderProduct()
    {
        // Newtonsoft builds instances through this constructor and then assigns each JSON member
        // via the setters, so the empty strings last only until those members are set.
        _name = string.Empty;
        _productId = string.Empty;
        _skuId = string.Empty;
    }

    /// <summary>
    /// If Validator runs the attributes first, this method is reached only once they pass, so some
    /// messages here repeat attribute messages. The blank checks catch instances whose fields still
    /// hold the parameterless constructor's empty strings.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Validate required fields
        if (string.IsNullOrWhiteSpace(Name))
            yield return new ValidationResult("Product name is required", new[] { nameof(Name) });
            
        // Each failed rule yields its own result naming the member, so a caller can map messages
        // to fields.
        if (string.IsNullOrWhiteSpace(ProductId))
            yield return new ValidationResult("Product ID is required", new[] { nameof(ProductId) });
            
        if (string.IsNullOrWhiteSpace(SkuId))
            yield return new ValidationResult("SKU ID is required", new[] { nameof(SkuId) });
            
        // Validate business rules
        if (Price < 0)
            yield return new ValidationResult("Price cannot be negative", new[] { nameof(Price) });
            
        // A rule result here does not stop the loop, so a negative price with quantity 0 produces
        // two results.
        if (Quantity < 1)
            yield return new ValidationResult("Quantity must be at least 1", new[] { nameof(Quantity) });
            
        // Validate total price doesn't exceed reasonable limits
        var totalPrice = Price * Quantity;
        // Quantity is widened to double, so the product cannot overflow. For example, 2,000,000 ×
        // 600 = 1.2e9, which exceeds 1e9 and yields one result tied to both Price and Quantity.
        if (totalPrice > 1000000000) // 1 billion limit
            yield return new ValidationResult("Total price for line item exceeds maximum allowed value", new[] { nameof(Price), nameof(Quantity) });
    }
}

public sealed class OrderRequest
{
}

/// <summary>
/// An order as returned by the service. Only the id is guarded in code. The other members are
/// nullable, and their checks live in Validate.
/// </summary>
public sealed class OrderResponse: IValidatableObject
{
    /// <summary>
    /// The parameterless constructor sets this to empty, and the Id setter refuses null or blank
    /// values, so Validate's Id check applies only to instances whose Id was never set.
    /// </summary>
    private string _id;

    [JsonProperty("id", Required = Required.Always)]
    public string Id 
    { 
        get => _id; 
        set
        {
            if (value == null) throw new ArgumentNullException(nameof(Id));
            if (string.IsNullOrWhiteSpace(value)) 
                throw new ArgumentException("Order ID cannot be empty or whitespace.", nameof(Id));
            _id = value;
        }
    }

    [JsonProperty("order_status")]
    public string? OrderStatus { get; set; }

    [JsonProperty("payment_status")]
    public string? PaymentStatus { get; set; }

    [JsonProperty("fulfillment_status")]
    public string? FulfillmentStatus { get; set; }

    [JsonProperty("currency")]
    public string? Currency { get; set; }

    [JsonProperty("customer_name")]
    public string? CustomerName { get; set; }

    [JsonProperty("customer_email")]
    public string? CustomerEmail { get; set; }

    [JsonProperty("customer_phone")]
    public string? CustomerPhone { get; set; }

    [JsonProperty("receiver_name")]
    public string? ReceiverName { get; set; }

    [JsonProperty("receiver_phone")]
    public string? ReceiverPhone { get; set; }

    /// <summary>
    /// Amounts are nullable, so "absent" and 0 stay distinct. Validate checks only values that are
    /// present.
    /// </summary>
    [JsonProperty("total_amount")]
    public double? TotalAmount { get; set; }

    [JsonProperty("vat_amount")]
    public double? VatAmount { get; set; }

    [JsonProperty("discounts_amount")]
    public double? DiscountsAmount { get; set; }

    [JsonProperty("payment_method")]
    public string? PaymentMethod { get; set; }

    [JsonProperty("fulfillment_method")]
    public string? FulfillmentMethod { get; set; }

    [JsonProperty("source")]
    public string? Source { get; set; }

    [JsonProperty("source_reference")]
    public string? SourceReference { get; set; }

    [JsonProperty("source_transaction_id")]
    public string? SourceTransactionId { get; set; }

    [JsonProperty("source_timestamp")]
    public string? SourceTimeStamp { get; set; }

    [JsonProperty("destination")]
    public string? Destination { get; set; }

    [JsonProperty("destination_reference")]
    public string? DestinationReference { get; set; }

    [JsonProperty("products")]
    public List<OrderProduct>? Products { get; set; }

    [JsonProperty("skus")]
    public List<string>? Skus { get; set; }

    /// <summary>
    /// Typed as object, so Newtonsoft keeps whatever JSON shape arrives as its own token objects
    /// and no structure is enforced here.
    /// </summary>
    [JsonProperty("shipping_address")]
    public object? ShippingAddress { get; set; }

    [JsonProperty("raw_payload")]
    public object? RawPayload { get; set; }

    /// <summary>
    /// Non-nullable, so an absent "created" or "updated" leaves DateTime.MinValue, which the
    /// timestamp rule in Validate relies on.
    /// </summary>
    [JsonProperty("created")]
    [JsonConverter(typeof(CalrezoDateTimeConverter))]
    public DateTime Created { get; set; }

    [JsonProperty("updated")]
    [JsonConverter(typeof(CalrezoDateTimeConverter))]
    public DateTime Updated { get; set; }

    [JsonProperty("organization_id")]
    public string? OrganizationId { get; set; }

    // Constructor for required properties
    public OrderResponse(string id)
    {
        // Same null and blank rules as the Id setter, applied directly because the field is
        // assigned without going through the setter.
        if (id == null) throw new ArgumentNullException(nameof(id));
        if (string.IsNullOrWhiteSpace(id)) 
            throw new ArgumentException("Order ID cannot be empty or whitespace.", nameof(id));
        _id = id;
    }

    // Private constructor for JSON deserialization
    [JsonConstructor]
    private OrderResponse()
    {
        // Newtonsoft uses this constructor for reading, and Required.Always on "id" then ensures
        // the setter runs.
        _id = string.Empty;
    }

    /// <summary>
    /// All checks run in order, and each failure yields one result. Optional members are skipped
    /// when null or blank, so an order with only an id yields no results.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Validate required fields
        if (string.IsNullOrWhiteSpace(Id))
            yield return new ValidationResult("Order ID is required", new[] { nameof(Id) });

        // Validate email format if provided
        if (!string.IsNullOrWhiteSpace(CustomerEmail) && !new EmailAddressAttribute().IsValid(CustomerEmail))
            yield return new ValidationResult("Invalid customer email format", new[] { nameof(CustomerEmail) });

        // Validate currency code length (should be 3 letters)
        if (!string.IsNullOrWhiteSpace(Currency) && Currency.Length != 3)
            yield return new ValidationResult("Currency must be a 3-letter ISO code", new[] { nameof(Currency) });

        // Validate amounts are non-negative
        if (TotalAmount.HasValue && TotalAmount.Value < 0)
            yield return new ValidationResult("Total amount cannot be negative", new[] { nameof(TotalAmount) });

        // VAT and discounts follow the same rule: each is checked only when present, and each gets
        // its own message.
        if (VatAmount.HasValue && VatAmount.Value < 0)
            yield return new ValidationResult("VAT amount cannot be negative", new[] { nameof(VatAmount) });

        // No relation between total, VAT and discounts is checked, only that each is non-negative.
        if (DiscountsAmount.HasValue && DiscountsAmount.Value < 0)
            yield return new ValidationResult("Discounts amount cannot be negative", new[] { nameof(DiscountsAmount) });

        // Validate timestamps; an absent update time stays DateTime.MinValue and is skipped
        if (Updated != DateTime.MinValue && Created > Updated)
            yield return new ValidationResult("Creation timestamp cannot be later than update timestamp", new[] { nameof(Created), nameof(Updated) });
            
        // Validate SKUs list consistency
        if (Products != null && Skus != null)
        {
            // Distinct collapses repeated line SKUs. For example, products with SKUs A, B, A give
            // [A, B].
            var productSkus = Products.Select(p => p.SkuId).Distinct().ToList();
            // Except uses default ordinal, case-sensitive string equality and only looks one way.
            // With Skus ["A", "C"], the missing list is [B], and the extra "C" is not reported.
            var missingSkus = productSkus.Except(Skus).ToList();

            // All missing SKUs go into one result, joined with ", ", which gives the message
            // ending "list: B".
            if (missingSkus.Any())
                yield return new ValidationResult($"SKUs from products not found in SKUs list: {string.Join(", ", missingSkus)}", new[] { nameof(Products), nameof(Skus) });
        }
    }
}
