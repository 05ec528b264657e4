/*
 * Turns an HTTP error response body into an ErrorInfo whose Message is a readable summary.
 * ParseErrorResponseAsync starts from a status-only message, parses the body as a JSON object,
 * then runs three extractors into the same ErrorInfo: the top-level message, validation errors
 * gathered from the details, errors and violations properties into one shared list, and request,
 * code, resource and diagnostics metadata. BuildComprehensiveErrorMessage then rebuilds Message
 * from what was collected. Every lookup of a plain string property goes through TryGetString, so
 * only non-empty JSON strings are taken.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using BridaRio.Exceptions;
using BridaRio.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BridaRio.Client;

/// <summary>
/// Enhanced parser that handles the .NET API's standardized error format and .NET Core conventions
/// </summary>
internal sealed class EnhancedErrorParser : IErrorParser
{
    private readonly JsonSerializerSettings _jsonSettings;
    private readonly ICalrezoLogger? _logger;

    public EnhancedErrorParser(JsonSerializerSettings jsonSettings, ICalrezoLogger? logger)
    {
        _logger = logger;
        _jsonSettings = jsonSettings;
    }

    /// <summary>
    /// Runs synchronously and wraps its result in a completed task. For status 404 the starting
    /// message is "API request failed with status NotFound (404)", and it stays as is for an empty
    /// or whitespace body.
    /// </summary>
    public Task<ErrorInfo> ParseErrorResponseAsync(string errorContent, HttpStatusCode statusCode, CancellationToken cancellationToken)
    {
        var errorInfo = new ErrorInfo
        {
            StatusCode = statusCode,
            Message = $"API request failed with status {statusCode} ({(int)statusCode})"
        };

        if (string.IsNullOrWhiteSpace(errorContent))
        {
            return Task.FromResult(errorInfo);
        }

        try
        {
            var errorElement = JObject.Parse(errorContent);

            // Parse .NET API standardized error response
            ExtractErrorMessage(errorElement, errorInfo);
            ExtractValidationErrors(errorElement, errorInfo);
            ExtractErrorMetadata(errorElement, errorInfo);

            // Rebuild comprehensive message
            errorInfo.Message = BuildComprehensiveErrorMessage(errorInfo);
        }
        catch (JsonException ex)
        {
            _logger?.LogWarning("Failed to parse error response as JSON: {Error}", ex.Message);
            // On a parse failure the raw body is appended to the status message, e.g. "API request
            // failed with status BadGateway (502): <html>...".
            errorInfo.Message = errorInfo.Message + ": " + errorContent;
        }

        return Task.FromResult(errorInfo);
    }

    /// <summary>
    /// "error" takes precedence; otherwise the first non-empty of "message", "detail" and "title"
    /// is used, and if none is present the status message stays. For {"error":"","message":"Bad
    /// id"} the empty error is skipped and Message becomes "Bad id".
    /// </summary>
    private static void ExtractErrorMessage(JObject root, ErrorInfo errorInfo)
    {
        // Primary error message
        if (TryGetString(root, "error", out var errorMessage))
            errorInfo.Message = errorMessage;

        // Alternative message fields
        else if (TryGetString(root, "message", out var message) ||
                 TryGetString(root, "detail", out message) ||
                 TryGetString(root, "title", out message))
            errorInfo.Message = message;
    }

    /// <summary>
    /// The three sources are not exclusive: a body carrying several of them gets all their entries
    /// appended to the one ValidationErrors list, details first, then errors, then violations.
    /// </summary>
    private static void ExtractValidationErrors(JObject root, ErrorInfo errorInfo)
    {
        // Handle details array (primary format from .NET API)
        if (root.TryGetValue("details", out var details))
        {
            ParseDetailsProperty(details, errorInfo);
        }

        // Handle ValidationProblemDetails format (.NET Core built-in)
        if (root.TryGetValue("errors", out var errors))
        {
            ParseErrorsProperty(errors, errorInfo);
        }

        // Handle RFC 7807 Problem Details violations
        if (root.TryGetValue("violations", out var violations))
        {
            ParseViolationsProperty(violations, errorInfo);
        }
    }

    private static void ParseDetailsProperty(JToken details, ErrorInfo errorInfo)
    {
        switch (details.Type)
        {
            case JTokenType.Object:
                // The object form maps field name to message, e.g. {"name":"Required"} gives Field
                // "name", Message "Required"; a non-string value becomes its JSON text.
                foreach (var detailsProperty in ((JObject)details).Properties())
                    errorInfo.ValidationErrors.Add(new ValidationErrorInfo
                    {
                        Field = detailsProperty.Name,
                        Message = detailsProperty.Value.ToString(),
                        Code = null
                    });
                break;

            case JTokenType.Array:
                // Array items that are not objects are skipped; an object without a message
                // contributes its whole JSON text as the message, and one without a field is filed
                // under "Unknown".
                foreach (var detailsElement in (JArray)details)
                    if (detailsElement.Type == JTokenType.Object)
                    {
                        var item = (JObject)detailsElement;

                        var message = TryGetString(item, "message", out var errorMessage)
                            ? errorMessage
                            : detailsElement.ToString();

                        var field = TryGetString(item, "field", out var fieldValue)
                            ? fieldValue
                            : "Unknown";

                        TryGetString(item, "code", out var code);

                        errorInfo.ValidationErrors.Add(new ValidationErrorInfo
                        {
                            Field = field,
                            Message = message,
                            Code = code
                        });
                    }

                break;

            // Scalar and other token kinds add nothing; with Object and Array these cases name
            // every JTokenType member, so the default throw is reached only by a value outside the
            // enum.
            case JTokenType.None:
            case JTokenType.Constructor:
            case JTokenType.Property:
            case JTokenType.Comment:
            case JTokenType.Integer:
            case JTokenType.Float:
            case JTokenType.String:
            case JTokenType.Boolean:
            case JTokenType.Null:
            case JTokenType.Undefined:
            case JTokenType.Date:
            case JTokenType.Raw:
            case JTokenType.Bytes:
            case JTokenType.Guid:
            case JTokenType.Uri:
            case JTokenType.TimeSpan:
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private static void ParseErrorsProperty(JToken errors, ErrorInfo errorInfo)
    {
        if (errors.Type != JTokenType.Object)
            return;

        // An array value yields one entry per string item, so {"Email":["Required","Invalid
        // format"]} gives two entries for Email and non-string items are dropped; any other value
        // becomes a single entry holding its JSON text.
        foreach (var errorProp in ((JObject)errors).Properties())
            if (errorProp.Value.Type == JTokenType.Array)
            {
                // Multiple validation errors for a field
                foreach (var errorValue in (JArray)errorProp.Value)
                    if (errorValue.Type == JTokenType.String)
                        errorInfo.ValidationErrors.Add(new ValidationErrorInfo
                        {
                            Field = errorProp.Name,
                            Message = errorValue.ToString()
                        });
            }
            else
            {
                errorInfo.ValidationErrors.Add(new ValidationErrorInfo
                {
                    Field = errorProp.Name,
                    Message = errorProp.Value.ToString()
                });
            }
    }

    private static void ParseViolationsProperty(JToken violations, ErrorInfo errorInfo)
    {
        if (violations.Type != JTokenType.Array)
            return;

        foreach (var violation in (JArray)violations)
            if (violation.Type == JTokenType.Object)
            {
                var violationObj = (JObject)violation;

                // Field falls back from "field" to "property" to "Unknown", and message from
                // "message" to "description" to "Validation failed", so every object item yields
                // an entry.
                var field = TryGetString(violationObj, "field", out var fieldName) ? fieldName :
                    TryGetString(violationObj, "property", out var property) ? property : "Unknown";

                var message = TryGetString(violationObj, "message", out var msg) ? msg :
                    TryGetString(violationObj, "description", out var description) ? description :
                    "Validation failed";

                errorInfo.ValidationErrors.Add(new ValidationErrorInfo
                {
                    Field = field,
                    Message = message
                });
            }
    }

    private static void ExtractErrorMetadata(JObject root, ErrorInfo errorInfo)
    {
        // Request tracking
        if (TryGetString(root, "request_id", out var requestId) ||
            TryGetString(root, "requestId", out requestId) ||
            TryGetString(root, "trace_id", out requestId))
        {
            errorInfo.RequestId = requestId;
        }

        // Error categorization
        if (TryGetString(root, "code", out var code) ||
            TryGetString(root, "error_code", out code))
        {
            errorInfo.ErrorCode = code;
        }

        // Resource information
        if (TryGetString(root, "resource_type", out var resourceType))
            errorInfo.ResourceType = resourceType;

        if (TryGetString(root, "resource_id", out var resourceId))
            errorInfo.ResourceId = resourceId;

        // Inner diagnostics
        if ((TryGetString(root, "server_diagnostics", out var serverDiagnostics) ||
             TryGetString(root, "diagnostics", out serverDiagnostics)))
            errorInfo.ServerDiagnostics = serverDiagnostics;


        // Extract additional metadata
        if (root.TryGetValue("meta", out var meta) && meta.Type == JTokenType.Object)
        {
            // Details is replaced with a fresh dictionary whose values are strings: scalars by
            // their text, nested objects and arrays by their JSON text. Without an object-typed
            // meta, Details is left untouched.
            errorInfo.Details = new Dictionary<string, object?>();
            foreach (var metaProp in ((JObject)meta).Properties()) errorInfo.Details[metaProp.Name] = metaProp.Value.ToString();
        }
    }

    /// <summary>
    /// Example: Message "Invalid input", ErrorCode "E42", one validation error name/"Required" and
    /// RequestId "r-1" give "Invalid input (Code: E42)", then lines "Validation errors:", "  -
    /// name: Required" and "Request ID: r-1". Without validation errors a newline is put before the
    /// request ID line instead, so it still starts on its own line.
    /// </summary>
    private static string BuildComprehensiveErrorMessage(ErrorInfo errorInfo)
    {
        var message = new StringBuilder(errorInfo.Message);

        // Add error code if available
        if (!string.IsNullOrEmpty(errorInfo.ErrorCode))
            message.Append(" (Code: " + errorInfo.ErrorCode + ")");

        // Add validation errors summary
        if (errorInfo.ValidationErrors.Count > 0)
        {
            message.AppendLine();
            message.AppendLine("Validation errors:");
            foreach (var validationError in errorInfo.ValidationErrors)
                message.AppendLine("  - " + validationError.Field + ": " + validationError.Message);
        }

        // Add request ID for support
        if (!string.IsNullOrEmpty(errorInfo.RequestId)) message.AppendLine((errorInfo.ValidationErrors.Count > 0 ? "" : Environment.NewLine) + "Request ID: " + errorInfo.RequestId);

        return message.ToString();
    }

    /// <summary>
    /// Succeeds only for a property that exists, is a JSON string and is non-empty; numbers, nulls
    /// and empty strings return false with value set to empty, which lets the fallback chains above
    /// move on to the next name.
    /// </summary>
    private static bool TryGetString(JObject element, string propertyName, out string value)
    {
        value = string.Empty;
        if (!element.TryGetValue(propertyName, out var prop) || prop.Type != JTokenType.String)
            return false;

        value = prop.ToString();
        return !string.IsNullOrEmpty(value);
    }
}

// Supporting classes for enhanced error handling
internal class ErrorInfo
{
    /// <summary>
    /// Always overwritten by ParseErrorResponseAsync with at least the status message.
    /// </summary>
    public string Message { get; set; } = string.Empty;
    /// <summary>
    /// The setter is private, so callers add to this list rather than replace it; the parsers above
    /// all append to it.
    /// </summary>
    public List<ValidationErrorInfo> ValidationErrors { get; private set; } = new();
    public HttpStatusCode StatusCode { get; set; }
    public string? RequestId { get; set; }
    public string? ErrorCode { get; set; }
    public string? ResourceType { get; set; }
    public string? ResourceId { get; set; }
    public string? RequiredPermission { get; set; }
    public string? ConflictType { get; set; }
    public string? ServerDiagnostics { get; set; }
    public int? RemainingRequests { get; set; }
    public Dictionary<string, object?>? Details { get; set; }
}

internal class ValidationErrorInfo
{
    public string Field { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string? Code { get; set; }
    public object? AttemptedValue { get; set; }
    public ValidationSeverity Severity { get; set; } = ValidationSeverity.Error;
}
