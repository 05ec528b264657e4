/*
 * Carries a requested change to an order's order, payment and fulfillment statuses, with optional
 * notes, and checks it through IValidatableObject. At least one status must be given, each given
 * status must appear in its own allowed list, and notes are capped in length. The checks only read
 * the values, so the stored strings keep the casing the caller sent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Request model for updating order status
    /// </summary>
    public sealed class OrderStatusUpdate : IValidatableObject
    {
        /// <summary>
        /// Order status
        /// </summary>
        [JsonProperty("order_status")]
        public string OrderStatus { get; set; }

        /// <summary>
        /// Payment status
        /// </summary>
        [JsonProperty("payment_status")]
        public string PaymentStatus { get; set; }

        /// <summary>
        /// Fulfillment status
        /// </summary>
        [JsonProperty("fulfillment_status")]
        public string FulfillmentStatus { get; set; }

        /// <summary>
        /// Additional notes about the status change
        /// </summary>
        [JsonProperty("notes")]
        public string Notes { get; set; }

        /// <summary>
        /// An iterator that reports each broken rule separately, so one request can receive several
        /// results, such as no statuses at all plus over-long notes.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // At least one status must be provided
            if (string.IsNullOrWhiteSpace(OrderStatus) && 
                string.IsNullOrWhiteSpace(PaymentStatus) && 
                string.IsNullOrWhiteSpace(FulfillmentStatus))
            {
                // Lists all three status fields as members, because the error belongs to none of
                // them alone.
                yield return new ValidationResult(
                    "At least one status field must be provided for update",
                    new[] { nameof(OrderStatus), nameof(PaymentStatus), nameof(FulfillmentStatus) });
            }

            // Validate order status format
            var validOrderStatuses = new[] { "pending", "confirmed", "processing", "completed", "cancelled" };
            // Matching lowercases with the invariant culture first, so "Confirmed" or "CONFIRMED"
            // passes while the property itself stays as sent. The three lists differ: "cancelled"
            // is allowed for order and fulfillment status but not payment. "refunded" is allowed
            // only for payment, and "shipped" and "delivered" only for fulfillment.
            if (!string.IsNullOrWhiteSpace(OrderStatus) && !validOrderStatuses.Contains(OrderStatus.ToLowerInvariant()))
            {
                yield return new ValidationResult(
                    $"Invalid order status. Valid values: {string.Join(", ", validOrderStatuses)}",
                    new[] { nameof(OrderStatus) });
            }

            // Validate payment status format
            var validPaymentStatuses = new[] { "pending", "processing", "completed", "failed", "refunded" };
            if (!string.IsNullOrWhiteSpace(PaymentStatus) && !validPaymentStatuses.Contains(PaymentStatus.ToLowerInvariant()))
            {
                yield return new ValidationResult(
                    $"Invalid payment status. Valid values: {string.Join(", ", validPaymentStatuses)}",
                    new[] { nameof(PaymentStatus) });
            }

            // Validate fulfillment status format
            var validFulfillmentStatuses = new[] { "pending", "processing", "shipped", "delivered", "cancelled" };
            if (!string.IsNullOrWhiteSpace(FulfillmentStatus) && !validFulfillmentStatuses.Contains(FulfillmentStatus.ToLowerInvariant()))
            {
                yield return new ValidationResult(
                    $"Invalid fulfillment status. Valid values: {string.Join(", ", validFulfillmentStatuses)}",
                    new[] { nameof(FulfillmentStatus) });
            }

            // Notes validation
            if (!string.IsNullOrWhiteSpace(Notes) && Notes.Length > 1000)
            {
                // A Notes value of exactly 1000 characters passes. Notes that are blank or
                // whitespace-only are never measured.
                yield return new ValidationResult(
                    "Notes cannot exceed 1000 characters",
                    new[] { nameof(Notes) });
            }
        }
    }
}
