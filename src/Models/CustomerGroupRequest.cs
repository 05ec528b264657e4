using System;

namespace BridaRio.Models
{
    /// Request model for creating or updating customer groups.
    public sealed class CustomerGroupRequest
    {
        /// Group name (required).
        public string Name { get; set; }

        /// Group description (optional). Empty string when not provided.
        public string Description { get; set; }

        /// Initializes a new instance of <see cref="CustomerGroupRequest"/> with default values.
        /// This constructor sets:
        /// - Description: empty string (optional field)
        /// Required field (Name) must be set after construction.
        public CustomerGroupRequest()
        {
            // Name stays null until it is set.
            Description = string.Empty;
        }

        /// Initializes a new instance of <see cref="CustomerGroupRequest"/> with required fields set.
        /// Group name. Must not be null.
        public CustomerGroupRequest(string name)
        {
            // Null is rejected, but an empty name is accepted.
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Description = string.Empty;
        }
    }
}
