using System;
using System.Collections.Generic;
using System.Linq;

namespace BridaRio.Models
{
    /// Advanced request model for searching customers with multiple filter criteria.
    /// This request model provides search capabilities for customers,
    /// supporting text search, field filters, multi-value filters, date ranges
    /// and pagination.
    public sealed class CustomerSearchRequest
    {
        /// Gets or sets the search query to apply across all fields.
        public string Query { get; set; }

        /// Gets or sets the first name filter.
        public string FirstName { get; set; }

        /// Gets or sets the last name filter.
        public string LastName { get; set; }

        /// Gets or sets the email filter.
        public string Email { get; set; }

        /// Gets or sets the phone filter.
        public string Phone { get; set; }

        /// Gets or sets the list of status values to filter by.
        /// Valid status values: active, inactive, pending, banned.
        public IReadOnlyList<string> Status { get; set; }

        /// Gets or sets the list of customer type values to filter by.
        /// Valid type values: individual, corporate, vip.
        public IReadOnlyList<string> Type { get; set; }

        /// Gets or sets the start date filter for creation date.
        /// If CreatedFrom is after CreatedTo, a validation error will occur.
        public DateTime? CreatedFrom { get; set; }

        /// Gets or sets the end date filter for creation date.
        /// If CreatedTo is before CreatedFrom, a validation error will occur.
        public DateTime? CreatedTo { get; set; }

        /// Gets or sets the page number for pagination.
        /// Default value is 1. Values below 1 are raised to 1.
        public int Page 
        { 
            // The getter returns the stored value, which the setter has already clamped.
            get => _page; 
            // Values below 1 are raised to 1, so the page is never zero or negative.
            set => _page = Math.Max(1, value); 
        }
        private int _page = 1;

        /// Gets or sets the number of customers to return per page.
        /// Default value is 50, maximum is 100, minimum is 1.
        public int Limit 
        { 
            // The getter returns the stored value, which the setter has already clamped.
            get => _limit; 
            // Values are clamped to 1..100, e.g. 250 becomes 100.
            set => _limit = Math.Max(1, Math.Min(100, value)); 
        }
        private int _limit = 50;

        /// Validates the search request parameters.
        /// The validation results when validation fails.
        /// True if validation passes; otherwise, false.
        /// This method validates the following rules:
        /// - Status values must be one of: active, inactive, pending, banned
        /// - Type values must be one of: individual, corporate, vip
        /// - CreatedFrom must be before or equal to CreatedTo
        public bool IsValid(out IReadOnlyList<string> errors)
        {
            // All errors are collected rather than stopping at the first, so one call reports
            // every problem.
            var validationErrors = new List<string>();

            // Validate status values
            if (Status != null && Status.Count > 0)
            {
                // Matching is case-insensitive because each value is lowercased before the lookup,
                // so "Active" passes.
                var validStatuses = new HashSet<string> { "active", "inactive", "pending", "banned" };
                // A null entry in Status throws NullReferenceException on ToLowerInvariant instead
                // of being reported as an error.
                var invalidStatuses = Status.Where(s => !validStatuses.Contains(s.ToLowerInvariant())).ToList();
                
                if (invalidStatuses.Count > 0)
                {
                    // Invalid values appear in the message as the caller wrote them, with their
                    // original case.
                    validationErrors.Add($"Invalid status values: {string.Join(", ", invalidStatuses)}. Valid values are: active, inactive, pending or banned");
                }
            }

            // Validate type values
            if (Type != null && Type.Count > 0)
            {
                var validTypes = new HashSet<string> { "individual", "corporate", "vip" };
                // As with Status, a null entry throws instead of being reported as an error.
                var invalidTypes = Type.Where(t => !validTypes.Contains(t.ToLowerInvariant())).ToList();
                
                if (invalidTypes.Any())
                {
                    validationErrors.Add($"Invalid type values: {string.Join(", ", invalidTypes)}. Valid values are: individual, corporate, vip");
                }
            }

            // Validate date range
            if (CreatedFrom.HasValue && CreatedTo.HasValue)
            {
                // Equal dates pass; the range is checked only when both ends are set.
                if (CreatedFrom.Value > CreatedTo.Value)
                {
                    validationErrors.Add("CreatedFrom date must be before or equal to CreatedTo date");
                }
            }

            // Errors are always assigned, and the list is empty when validation passes.
            errors = validationErrors;
            return validationErrors.Count == 0;
        }
    }
}
