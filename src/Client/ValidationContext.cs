/*
 * Collects field validation failures and reports them together: ValidateField runs a predicate on
 * a value and stores the field name and message when it returns false, and ThrowIfInvalid turns
 * the stored failures into one CalrezoValidationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BridaRio.Exceptions;

namespace BridaRio.Client;

internal sealed class ValidationContext
{
    private readonly List<ValidationError> _errors = [];

    /// <summary>
    /// Kept private and apart from Exceptions.ValidationError, which is built from it only when
    /// throwing.
    /// </summary>
    private class ValidationError(string fieldName, string message)
    {
        public string FieldName { get; private set; } = fieldName;
        public string Message { get; private set; } = message;
    }

    public void ValidateField<T>(string fieldName, T value, Func<T, bool> validator, string errorMessage)
    {
        if (!validator(value))
        {
            _errors.Add(new ValidationError(fieldName, errorMessage));
        }
    }

    public void ThrowIfInvalid()
    {
        if (_errors.Count > 0)
        {
            // Every collected error is kept, so a field that failed twice reports both messages.
            throw new CalrezoValidationException("Validation failed",
                _errors.Select(e => new Exceptions.ValidationError(e.FieldName, e.Message)).ToList());
        }
    }
}
