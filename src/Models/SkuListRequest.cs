namespace BridaRio.Models
{
    /// Request parameters for SKU listing
    public class SkuListRequest
    {
        /// Current page number (1-based)
        public int Page { get; set; } = 1;

        /// Number of items per page
        public int Limit { get; set; } = 50;

        /// Filter by branch ID
        public string BranchId { get; set; }

        /// Filter by product ID
        public string ProductId { get; set; }

        /// Filter by availability
        public bool? Available { get; set; }

        /// Filter by low stock status
        public bool? LowStock { get; set; }
    }
}
