using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace BridaRio.Exceptions
{
    /// <summary>
    /// Represents a single validation error.
    /// </summary>
    public sealed class ValidationError : IEquatable<ValidationError>
    {
        /// <summary>
        /// Gets the field name that failed validation.
        /// </summary>
        [JsonProperty]
        public string Field { get; private set; }

        /// <summary>
        /// Gets or sets the validation error message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets the validation error code.
        /// </summary>
        [JsonProperty]
        public string Code { get; private set; }

        /// <summary>
        /// Gets or sets the attempted value that failed validation.
        /// </summary>
        public object AttemptedValue { get; set; }

        /// <summary>
        /// Gets or sets the severity of the validation error.
        /// </summary>
        public ValidationSeverity Severity { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationError"/> class.
        /// </summary>
        /// <param name="field">The field name that failed validation.</param>
        /// <param name="message">The validation error message.</param>
        /// <param name="code">Optional validation error code.</param>
        public ValidationError(string field, string message, string code = null)
        {
            // Field must be non-null because it is used as a grouping key and a dictionary key in
            // CalrezoValidationException.
            Field = field ?? throw new ArgumentNullException(nameof(field));
            Message = message ?? throw new ArgumentNullException(nameof(message));
            Code = code;
            Severity = ValidationSeverity.Error;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationError"/> class.
        /// </summary>
        /// <remarks>
        /// For deserialization purposes only. Sets safe default values.
        /// </remarks>
        public ValidationError()
        {
            // Empty strings stand in for null so that dictionary lookups by Field do not throw.
            Field = string.Empty;
            Message = string.Empty;
            Severity = ValidationSeverity.Error;
        }

        /// <summary>
        /// Determines whether the specified <see cref="ValidationError"/> is equal to the current instance.
        /// </summary>
        /// <param name="other">The object to compare with the current instance.</param>
        /// <returns><c>true</c> if the objects are equal; otherwise, <c>false</c>.</returns>
        public bool Equals(ValidationError other)
        {
            if (other == null)
                return false;

            // Identity is Field plus Code only; two errors that differ just in Message, Severity
            // or AttemptedValue are equal.
            return ReferenceEquals(this, other) || 
                   (Field == other.Field && Code == other.Code);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current instance.
        /// </summary>
        /// <param name="obj">The object to compare with the current instance.</param>
        /// <returns><c>true</c> if the objects are equal; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as ValidationError);
        }

        /// <summary>
        /// Returns the hash code for the current instance.
        /// </summary>
        /// <returns>A hash code for the current instance.</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // The hash uses the same two members as Equals, so equal errors always give equal
                // hashes.
                return ((Field != null ? Field.GetHashCode() : 0) * 397) ^ 
                       (Code != null ? Code.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Returns a string representation of the validation error.
        /// </summary>
        /// <returns>A string describing the validation error.</returns>
        public override string ToString()
        {
            return $"{Field}: {Message}";
        }
    }

    /// <summary>
    /// Exception thrown when validation fails.
    /// </summary>
    /// <remarks>
    /// This exception is thrown when the API returns a 400 Bad Request response
    /// due to validation failures in the request data.
    /// </remarks>
    public sealed class CalrezoValidationException : CalrezoApiException
    {
        private List<ValidationError> _validationErrors;
        private readonly Dictionary<string, List<ValidationError>> _errorsByField;

        /// <summary>
        /// Gets the validation errors.
        /// </summary>
        public IReadOnlyList<ValidationError> ValidationErrors
        {
            // A new read-only wrapper is returned, but it still shows later changes to the list.
            get => _validationErrors.AsReadOnly();
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value), "Validation errors cannot be null.");
                    
                // The input is copied so that callers cannot change the stored errors afterwards.
                _validationErrors = new List<ValidationError>(value);
                // The index is rebuilt from scratch so it always matches the new list; error.Field
                // must be non-null, or the dictionary throws.
                _errorsByField.Clear();

                foreach (var error in _validationErrors)
                {
                    if (!_errorsByField.ContainsKey(error.Field))
                        _errorsByField[error.Field] = new List<ValidationError>();
                    _errorsByField[error.Field].Add(error);
                }
            }
        }

        /// <summary>
        /// Gets validation errors organized by field.
        /// </summary>
        public IReadOnlyDictionary<string, IReadOnlyList<ValidationError>> ErrorsByField =>
            _errorsByField.ToDictionary(kvp => kvp.Key, kvp => (IReadOnlyList<ValidationError>)kvp.Value.AsReadOnly());

        /// <summary>
        /// Gets the number of validation errors.
        /// </summary>
        public int ErrorCount => _validationErrors.Count;

        /// <summary>
        /// Gets whether there are validation errors.
        /// </summary>
        public bool HasErrors => ErrorCount > 0;

        /// <summary>
        /// Gets whether there are critical validation errors.
        /// </summary>
        public bool HasCriticalErrors => _validationErrors.Any(e => e.Severity == ValidationSeverity.Critical);

        /// <summary>
        /// Builds a validation exception step by step.
        /// </summary>
        public sealed class Builder
        {
            /// <summary>
            /// The default message is used when WithMessage is never called.
            /// </summary>
            private string _message = "Validation failed";
            private readonly List<ValidationError> _errors = new List<ValidationError>();
            private string _requestId;

            /// <summary>
            /// Sets the exception message.
            /// </summary>
            /// <param name="message">The message to set.</param>
            /// <returns>The builder instance for fluent chaining.</returns>
            public Builder WithMessage(string message)
            {
                _message = message;
                return this;
            }

            /// <summary>
            /// Sets the request ID.
            /// </summary>
            /// <param name="requestId">The request ID to set.</param>
            /// <returns>The builder instance for fluent chaining.</returns>
            public Builder WithRequestId(string requestId)
            {
                _requestId = requestId;
                return this;
            }

            /// <summary>
            /// Adds a validation error.
            /// </summary>
            /// <param name="field">The field name.</param>
            /// <param name="message">The error message.</param>
            /// <param name="code">Optional error code.</param>
            /// <param name="severity">Optional error severity.</param>
            /// <returns>The builder instance for fluent chaining.</returns>
            public Builder WithError(string field, string message, string code = null, 
                ValidationSeverity severity = ValidationSeverity.Error)
            {
                // The ValidationError constructor throws if field or message is null.
                _errors.Add(new ValidationError(field, message, code) { Severity = severity });
                return this;
            }

            /// <summary>
            /// Adds a validation error directly.
            /// </summary>
            /// <param name="error">The validation error to add.</param>
            /// <returns>The builder instance for fluent chaining.</returns>
            public Builder WithError(ValidationError error)
            {
                _errors.Add(error ?? throw new ArgumentNullException(nameof(error)));
                return this;
            }

            /// <summary>
            /// Adds multiple validation errors.
            /// </summary>
            /// <param name="errors">The validation errors to add.</param>
            /// <returns>The builder instance for fluent chaining.</returns>
            public Builder WithErrors(IEnumerable<ValidationError> errors)
            {
                // A null element inside errors is added without a check.
                _errors.AddRange(errors ?? throw new ArgumentNullException(nameof(errors)));
                return this;
            }

            /// <summary>
            /// Builds the validation exception.
            /// </summary>
            /// <returns>A new <see cref="CalrezoValidationException"/> instance.</returns>
            public CalrezoValidationException Build()
            {
                // Each exception gets its own copy, so later use of the builder leaves it unchanged.
                var exception = new CalrezoValidationException(_message, new List<ValidationError>(_errors));
                if (!string.IsNullOrEmpty(_requestId))
                {
                    // An empty request ID leaves RequestId null rather than empty.
                    exception.RequestId = _requestId;
                }
                return exception;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoValidationException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="validationErrors">The validation errors.</param>
        public CalrezoValidationException(string message, List<ValidationError> validationErrors = null)
            : base(message, HttpStatusCode.BadRequest)
        {
            // The list passed in is kept by reference, not copied, unlike the ValidationErrors
            // setter.
            _validationErrors = validationErrors ?? new List<ValidationError>();
            // Grouping keeps each field's errors in their original order.
            _errorsByField = _validationErrors
                .GroupBy(e => e.Field)
                .ToDictionary(g => g.Key, g => g.ToList());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoValidationException"/> class from dictionary.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="errors">The validation errors dictionary.</param>
        public CalrezoValidationException(string message, Dictionary<string, object> errors)
            : base(message, HttpStatusCode.BadRequest)
        {
            _validationErrors = new List<ValidationError>();
            _errorsByField = new Dictionary<string, List<ValidationError>>();

            // With a null dictionary the result is an exception with no errors and empty lists,
            // never null ones.
            if (errors == null) return;

            foreach (var kvp in errors)
            {
                // A null value becomes "Validation failed", and other values are rendered with
                // ToString.
                var error = new ValidationError(kvp.Key, kvp.Value?.ToString() ?? "Validation failed");
                _validationErrors.Add(error);

                if (!_errorsByField.ContainsKey(kvp.Key))
                    _errorsByField[kvp.Key] = new List<ValidationError>();
                _errorsByField[kvp.Key].Add(error);
            }
        }

        /// <summary>
        /// Initializes a new instance of the CalrezoValidationException class using the specified list of
        /// validation errors.
        /// </summary>
        /// <param name="validationErrors">A list containing the validation errors that describe the reasons for exception.</param>
        public CalrezoValidationException(List<ValidationError> validationErrors) 
            : this(validationErrors != null && validationErrors.Count > 0 
                ? $"Validation failed with {validationErrors.Count} error(s)" 
                : "Validation failed", validationErrors)
        {
        }

        /// <summary>
        /// Gets validation errors for a specific field.
        /// </summary>
        /// <param name="fieldName">The field name.</param>
        /// <returns>Validation errors for the field.</returns>
        public IReadOnlyList<ValidationError> GetFieldErrors(string fieldName)
        {
            // A blank name always returns an empty list and never a null.
            if (string.IsNullOrWhiteSpace(fieldName))
                return new List<ValidationError>().AsReadOnly();

            return _errorsByField.TryGetValue(fieldName, out var errors) 
                ? errors.AsReadOnly()
                : new List<ValidationError>().AsReadOnly();
        }

        /// <summary>
        /// Checks if a specific field has validation errors.
        /// </summary>
        /// <param name="fieldName">The field name to check.</param>
        /// <returns>True if the field has errors; otherwise, false.</returns>
        public bool HasFieldError(string fieldName)
        {
            return !string.IsNullOrWhiteSpace(fieldName) && _errorsByField.ContainsKey(fieldName);
        }

        /// <summary>
        /// Gets a list of field names that have validation errors.
        /// </summary>
        /// <returns>The field names with errors.</returns>
        public IEnumerable<string> GetErrorFields()
        {
            // These are the live keys of the index; they change if ValidationErrors is set later.
            return _errorsByField.Keys;
        }

        /// <summary>
        /// Creates a formatted error message.
        /// </summary>
        /// <param name="includeSeverity">Whether to include severity in the message.</param>
        /// <returns>A formatted error message.</returns>
        public string GetErrorSummary(bool includeSeverity = false)
        {
            // With no errors, the plain Message is returned with no trailing newline.
            if (_validationErrors.Count == 0)
                return Message;

            var builder = new StringBuilder(Message);
            builder.AppendLine();
            builder.AppendLine("Validation errors:");

            // Errors are sorted by field, then Critical before Error before Warning within each
            // field.
            foreach (var error in _validationErrors.OrderBy(e => e.Field).ThenByDescending(e => e.Severity))
            {
                builder.AppendLine(includeSeverity 
                    ? $"  - [{error.Severity}] {error.Field}: {error.Message}"
                    : $"  - {error.Field}: {error.Message}");
                
                if (!string.IsNullOrEmpty(error.Code))
                    builder.AppendLine($"    Code: {error.Code}");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Converts validation errors to a dictionary format.
        /// </summary>
        /// <returns>Validation errors as a dictionary.</returns>
        public Dictionary<string, object> ToDictionary()
        {
            // Messages for a field are joined with "; ", for example "Required; Too short"; codes
            // and severity are dropped.
            return _errorsByField.ToDictionary(
                kvp => kvp.Key,
                kvp => (object)string.Join("; ", kvp.Value.Select(e => e.Message))
            );
        }

        /// <summary>
        /// Returns a string representation of the exception.
        /// </summary>
        /// <returns>A string describing the validation errors.</returns>
        public override string ToString()
        {
            // ToString shows severity but leaves out the stack trace that the default
            // Exception.ToString includes.
            return GetErrorSummary(true);
        }

        /// <summary>
        /// Creates a detailed error message including validation errors.
        /// </summary>
        /// <returns>A detailed error message with validation details.</returns>
        protected override string GetDetailedMessage()
        {
            var builder = new StringBuilder(base.GetDetailedMessage());
            
            if (_validationErrors.Count > 0)
            {
                builder.AppendLine("Validation Error Details:");
                
                // Group by severity for better organization
                var criticalErrors = _validationErrors.Where(e => e.Severity == ValidationSeverity.Critical).ToList();
                // Sections always run Critical, then Error, then Warning, and empty sections are
                // left out.
                if (criticalErrors.Count > 0)
                {
                    builder.AppendLine("  Critical Errors:");
                    foreach (var error in criticalErrors)
                    {
                        builder.AppendLine($"    - {error.Field}: {error.Message}");
                    }
                }

                var errors = _validationErrors.Where(e => e.Severity == ValidationSeverity.Error).ToList();
                if (errors.Count > 0)
                {
                    builder.AppendLine("  Errors:");
                    foreach (var error in errors)
                    {
                        builder.AppendLine($"    - {error.Field}: {error.Message}");
                    }
                }

                var warnings = _validationErrors.Where(e => e.Severity == ValidationSeverity.Warning).ToList();
                if (warnings.Count > 0)
                {
                    builder.AppendLine("  Warnings:");
                    foreach (var error in warnings)
                    {
                        builder.AppendLine($"    - {error.Field}: {error.Message}");
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Creates a validation exception from validation errors.
        /// </summary>
        /// <param name="errors">The validation errors.</param>
        /// <returns>A new validation exception.</returns>
        public static CalrezoValidationException FromErrors(IEnumerable<ValidationError> errors)
        {
            // This throws if errors is null; ToList copies the sequence before it is stored.
            return new CalrezoValidationException(errors.ToList());
        }

        /// <summary>
        /// Creates a validation exception from field errors.
        /// </summary>
        /// <param name="fieldErrors">Field errors as tuples.</param>
        /// <returns>A new validation exception.</returns>
        public static CalrezoValidationException FromFieldErrors(params Tuple<string, string>[] fieldErrors)
        {
            // The cast picks the list overload; a bare null would match both constructors and be
            // ambiguous. A null array throws on Length.
            if (fieldErrors.Length == 0)
                return new CalrezoValidationException("Validation failed", (List<ValidationError>)null);

            // Each tuple needs both items non-null, or the ValidationError constructor throws.
            var validationErrors = fieldErrors.Select(fe => new ValidationError(fe.Item1, fe.Item2)).ToList();
            return new CalrezoValidationException(validationErrors);
        }

        /// <summary>
        /// Creates a builder for fluent validation exception construction.
        /// </summary>
        /// <returns>A new exception builder.</returns>
        public static Builder CreateBuilder()
        {
            return new Builder();
        }
    }
}
