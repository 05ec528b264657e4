using System;
using System.Collections.Generic;
using System.Linq;

namespace BridaRio.Models
{
    /// Exception thrown when customer request validation fails.
    public sealed class CustomerValidationException : Exception
    {
        /// <summary>
        /// The errors are copied into a private list, so later changes to the caller's collection
        /// do not affect Errors.
        /// </summary>
        private readonly List<string> _errors;

        /// Gets the list of validation errors.
        public IReadOnlyList<string> Errors => _errors;

        /// Initializes a new instance of <see cref="CustomerValidationException"/>.
        /// Validation error message.
        /// List of validation errors.
        public CustomerValidationException(string message, IEnumerable<string> errors = null)
            : base(message)
        {
            // Passing null errors gives an empty list, so Errors is never null.
            _errors = errors != null ? errors.ToList() : new List<string>();
        }

        /// Initializes a new instance of <see cref="CustomerValidationException"/>.
        /// Validation error message.
        public CustomerValidationException(string message)
            : base(message)
        {
            // With one argument, C# picks this overload over the optional-parameter one; both
            // leave the error list empty.
            _errors = new List<string>();
        }
    }
}
