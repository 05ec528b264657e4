using System;

namespace BridaRio.Models
{
    /// Request model for listing customers with filtering and pagination.
    public sealed class CustomerListRequest
    {
        /// Page number (1-based).
        public int Page
        {
            get => _page;
            // Values below 1 become 1, e.g. 0 or -5 are stored as 1.
            set => _page = Math.Max(1, value);
        }
        private int _page = 1;

        /// Items per page.
        public int Limit
        {
            get => _limit;
            // Values are clamped to the range 1..100, e.g. 500 becomes 100 and 0 becomes 1.
            set => _limit = Math.Max(1, Math.Min(100, value));
        }
        private int _limit = 50;

        /// Optional search term for name, email, or phone.
        public string Search { get; set; }

        /// Filter by customer status.
        public string Status { get; set; }

        /// Filter by customer type.
        public string Type { get; set; }

        /// Filter by email address.
        public string Email { get; set; }

        /// Filter by phone number.
        public string Phone { get; set; }

        /// Start date for created_at filter.
        public DateTime? CreatedFrom { get; set; }

        /// End date for created_at filter.
        public DateTime? CreatedTo { get; set; }

        /// Sort order (default: -created).
        public string Sort { get; set; } = "-created";
    }
}
