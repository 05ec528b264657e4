using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BridaRio.Logging;

/// <summary>
/// Extension methods that skip all formatting work when the level is disabled. The message is
/// rendered only when the logger calls the formatter with the structured values.
/// </summary>
public static class CalrezoLoggerExtensions
{
    /// <summary>
    /// Ignores the exception argument and renders the template with its arguments. Being static, it
    /// adds no allocation per call.
    /// </summary>
    private static readonly Func<StructuredLogValues, Exception, string> StructuredFormatter = static (state, _) => state.ToString();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void LogTrace(this ICalrezoLogger logger, string message)
    {
        // Unlike LogDebug and LogInformation, this overload has no null check on the logger, so a
        // null logger fails here instead of being ignored.
        if (!logger.IsEnabled(LogLevel.Trace))
        {
            return;
        }

        // With an empty argument array, Format returns the message unchanged, so braces in a plain
        // message are never parsed or cached.
        var values = new StructuredLogValues(message, Array.Empty<object>());
        logger.Log(LogLevel.Trace, default, values, null, StructuredFormatter);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void LogDebug(this ICalrezoLogger logger, string message)
    {
        if (logger is null || !logger.IsEnabled(LogLevel.Debug))
        {
            return;
        }

        var values = new StructuredLogValues(message, Array.Empty<object>());
        logger.Log(LogLevel.Debug, default, values, null, StructuredFormatter);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void LogInformation(this ICalrezoLogger logger, string message)
    {
        if (logger is null || !logger.IsEnabled(LogLevel.Information))
        {
            return;
        }

        var values = new StructuredLogValues(message, Array.Empty<object>());
        logger.Log(LogLevel.Information, default, values, null, StructuredFormatter);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void LogWarning(this ICalrezoLogger logger, string message)
    {
        // No null check on the logger here, as in the other Warning, Error (message-only) and
        // Critical overloads.
        if (!logger.IsEnabled(LogLevel.Warning))
        {
            return;
        }

        var values = new StructuredLogValues(message, Array.Empty<object>());
        logger.Log(LogLevel.Warning, default, values, null, StructuredFormatter);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void LogError(this ICalrezoLogger logger, string message)
    {
        if (!logger.IsEnabled(LogLevel.Error))
        {
            return;
        }

        var values = new StructuredLogValues(message, Array.Empty<object>());
        logger.Log(LogLevel.Error, default, values, null, StructuredFormatter);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void LogError(this ICalrezoLogger logger, Exception exception, string message)
    {
        if (logger is null || !logger.IsEnabled(LogLevel.Error))
        {
            return;
        }

        var values = new StructuredLogValues(message, Array.Empty<object>());
        logger.Log(LogLevel.Error, default, values, exception, StructuredFormatter);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void LogCritical(this ICalrezoLogger logger, string message)
    {
        if (!logger.IsEnabled(LogLevel.Critical))
        {
            return;
        }

        var values = new StructuredLogValues(message, Array.Empty<object>());
        logger.Log(LogLevel.Critical, default, values, null, StructuredFormatter);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void LogCritical(this ICalrezoLogger logger, Exception exception, string message)
    {
        if (!logger.IsEnabled(LogLevel.Critical))
        {
            return;
        }

        var values = new StructuredLogValues(message, Array.Empty<object>());
        logger.Log(LogLevel.Critical, default, values, exception, StructuredFormatter);
    }

    /// <summary>
    /// The args array is passed through as is. A null args array would make Format throw on
    /// args.Length once the message is rendered.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void LogTrace(this ICalrezoLogger logger, string messageTemplate, params object[] args)
    {
        if (!logger.IsEnabled(LogLevel.Trace))
        {
            return;
        }

        var values = new StructuredLogValues(messageTemplate, args);
        logger.Log(LogLevel.Trace, default, values, null, StructuredFormatter);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void LogDebug(this ICalrezoLogger logger, string messageTemplate, params object[] args)
    {
        if (logger is null || !logger.IsEnabled(LogLevel.Debug))
        {
            return;
        }

        var values = new StructuredLogValues(messageTemplate, args);
        logger.Log(LogLevel.Debug, default, values, null, StructuredFormatter);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void LogInformation(this ICalrezoLogger logger, string messageTemplate, params object[] args)
    {
        if (logger is null || !logger.IsEnabled(LogLevel.Information))
        {
            return;
        }

        var values = new StructuredLogValues(messageTemplate, args);
        logger.Log(LogLevel.Information, default, values, null, StructuredFormatter);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void LogWarning(this ICalrezoLogger logger, string messageTemplate, params object[] args)
    {
        if (!logger.IsEnabled(LogLevel.Warning))
        {
            return;
        }

        var values = new StructuredLogValues(messageTemplate, args);
        logger.Log(LogLevel.Warning, default, values, null, StructuredFormatter);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void LogError(this ICalrezoLogger logger, string messageTemplate, params object[] args)
    {
        if (!logger.IsEnabled(LogLevel.Error))
        {
            return;
        }

        var values = new StructuredLogValues(messageTemplate, args);
        logger.Log(LogLevel.Error, default, values, null, StructuredFormatter);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void LogError(this ICalrezoLogger logger, Exception exception, string messageTemplate, params object[] args)
    {
        if (logger is null || !logger.IsEnabled(LogLevel.Error))
        {
            return;
        }

        var values = new StructuredLogValues(messageTemplate, args);
        logger.Log(LogLevel.Error, default, values, exception, StructuredFormatter);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void LogCritical(this ICalrezoLogger logger, string messageTemplate, params object[] args)
    {
        if (!logger.IsEnabled(LogLevel.Critical))
        {
            return;
        }

        var values = new StructuredLogValues(messageTemplate, args);
        logger.Log(LogLevel.Critical, default, values, null, StructuredFormatter);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void LogCritical(this ICalrezoLogger logger, Exception exception, string messageTemplate, params object[] args)
    {
        if (!logger.IsEnabled(LogLevel.Critical))
        {
            return;
        }

        var values = new StructuredLogValues(messageTemplate, args);
        logger.Log(LogLevel.Critical, default, values, exception, StructuredFormatter);
    }
}

/// <summary>
/// Turns a template such as "Took {Ms:F1} ms" into literal and placeholder segments, then fills the
/// placeholders by position. Placeholder names are kept only for echoing unmatched placeholders
/// back.
/// </summary>
internal static class MessageTemplateFormatter
{
    /// <summary>
    /// The concurrency level equals the processor count and the initial capacity equals the cache
    /// limit, so the table should not need to grow before it is cleared.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, CompiledTemplate> TemplateCache 
        = new(System.Environment.ProcessorCount, MaxCachedTemplates);
    private const int MaxCachedTemplates = 1024;

    public static string Format(string messageTemplate, object[] args)
    {
        // A null or empty template is returned as is, and so is any template when no arguments are
        // given.
        if (string.IsNullOrEmpty(messageTemplate) || args.Length == 0)
        {
            return messageTemplate;
        }

        var compiled = GetOrCompileTemplate(messageTemplate);
        return compiled.Render(args);
    }

    private static CompiledTemplate GetOrCompileTemplate(string messageTemplate)
    {
        // Two threads can both miss and compile the same template. TryAdd keeps the first result,
        // and the other thread's copy is simply used once and dropped.
        if (TemplateCache.TryGetValue(messageTemplate, out var cached))
        {
            return cached;
        }
        var compiled = CompileTemplate(messageTemplate);
        // Once the cache reaches 1024 entries it is emptied completely, not trimmed. Many distinct
        // templates therefore cause repeated recompilation, but memory use stays bounded.
        if (TemplateCache.Count >= MaxCachedTemplates)
        {
            TemplateCache.Clear();
        }
        TemplateCache.TryAdd(messageTemplate, compiled);
        return compiled;
    }

    /// <summary>
    /// Arguments are bound in order of appearance, not by name. In "{A} {B} {A}" the indexes are 0,
    /// 1 and 2, so the second {A} takes the third argument.
    /// </summary>
    private static CompiledTemplate CompileTemplate(string messageTemplate)
    {
        var segments = new List<TemplateSegment>();
        int i = 0;
        int paramIndex = 0;

        while (i < messageTemplate.Length)
        {
            int braceStart = messageTemplate.IndexOf('{', i);
            if (braceStart < 0)
            {
                if (i < messageTemplate.Length)
                {
                    segments.Add(new TemplateSegment 
                    { 
                        IsParameter = false, 
                        Text = messageTemplate.Substring(i) 
                    });
                }
                break;
            }

            // "{{" keeps the text up to and including the first brace, then skips both braces, so
            // it renders as one literal "{". A lone "}}" gets no such handling and stays as
            // written.
            if (braceStart < messageTemplate.Length - 1 && messageTemplate[braceStart + 1] == '{')
            {
                segments.Add(new TemplateSegment 
                { 
                    IsParameter = false, 
                    Text = messageTemplate.Substring(i, braceStart - i + 1) 
                });
                i = braceStart + 2;
                continue;
            }

            if (braceStart > i)
            {
                segments.Add(new TemplateSegment 
                { 
                    IsParameter = false, 
                    Text = messageTemplate.Substring(i, braceStart - i) 
                });
            }

            int braceEnd = messageTemplate.IndexOf('}', braceStart);
            // An opening brace with no closing brace is kept as literal text to the end of the
            // template, and parsing stops.
            if (braceEnd < 0)
            {
                segments.Add(new TemplateSegment 
                { 
                    IsParameter = false, 
                    Text = messageTemplate.Substring(braceStart) 
                });
                break;
            }

            string placeholder = messageTemplate.Substring(braceStart + 1, braceEnd - braceStart - 1);
            string? format = null;
            // Only the first colon splits name from format, so "{T:HH:mm}" gives the name "T" and
            // the format "HH:mm".
            int colon = placeholder.IndexOf(':');
            string paramName;
            
            if (colon >= 0)
            {
                paramName = placeholder.Substring(0, colon);
                format = placeholder.Substring(colon + 1);
            }
            else
            {
                paramName = placeholder;
            }

            segments.Add(new TemplateSegment 
            { 
                IsParameter = true, 
                Text = paramName,
                Format = format,
                Index = paramIndex++
            });

            i = braceEnd + 1;
        }

        return new CompiledTemplate(segments.ToArray());
    }

    private struct TemplateSegment
    {
        public bool IsParameter { get; set; }
        public string Text { get; set; }
        public string? Format { get; set; }
        public int Index { get; set; }
    }

    private sealed class CompiledTemplate
    {
        private readonly TemplateSegment[] _segments;

        public CompiledTemplate(TemplateSegment[] segments)
        {
            _segments = segments;
        }

        /// <summary>
        /// Placeholders with no matching argument are written back as "{Name}" or "{Name:Format}".
        /// Null arguments are written as the text "null".
        /// </summary>
        public string Render(object[] args)
        {
            var estimatedLength = EstimateLength(args);
            var sb = new System.Text.StringBuilder(estimatedLength);

            foreach (var segment in _segments)
            {
                if (segment.IsParameter)
                {
                    if (segment.Index < args.Length)
                    {
                        var value = args[segment.Index];
                        if (value is not null)
                        {
                            if (!string.IsNullOrEmpty(segment.Format))
                            {
                                if (value is IFormattable formattable)
                                {
                                    // Formatting uses the invariant culture, so a value such as
                                    // 1234.5 with "N1" always renders as "1,234.5", whatever the
                                    // thread culture.
                                    sb.Append(formattable.ToString(segment.Format, System.Globalization.CultureInfo.InvariantCulture));
                                }
                                else
                                {
                                    // Values that are not IFormattable ignore the format and fall
                                    // back to ToString.
                                    sb.Append(value);
                                }
                            }
                            else
                            {
                                sb.Append(value);
                            }
                        }
                        else
                        {
                            sb.Append("null");
                        }
                    }
                    else
                    {
                        sb.Append('{').Append(segment.Text);
                        if (!string.IsNullOrEmpty(segment.Format))
                        {
                            sb.Append(':').Append(segment.Format);
                        }
                        sb.Append('}');
                    }
                }
                else
                {
                    sb.Append(segment.Text);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Pre-sizing the builder calls ToString on each matched argument, which is an extra call
        /// on top of the one made while rendering. A null argument counts as 4 characters, the
        /// length of "null". Unmatched placeholders count only their name length.
        /// </summary>
        private int EstimateLength(object[] args)
        {
            int estimated = 0;
            foreach (var segment in _segments)
            {
                if (segment.IsParameter && segment.Index < args.Length)
                {
                    var value = args[segment.Index];
                    string? str = value?.ToString();
                    estimated += str?.Length ?? 4;
                }
                else
                {
                    estimated += segment.Text.Length;
                }
            }
            return estimated;
        }
    }
}

/// <summary>
/// Holds the template and arguments without formatting them. Rendering happens only when ToString
/// is called.
/// </summary>
internal readonly struct StructuredLogValues
{
    private readonly string _messageTemplate;
    private readonly object[] _values;

    public StructuredLogValues(string messageTemplate, object[] values)
    {
        _messageTemplate = messageTemplate;
        _values = values;
    }

    public override string ToString() => 
        MessageTemplateFormatter.Format(_messageTemplate, _values);
}
