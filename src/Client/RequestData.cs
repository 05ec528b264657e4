/*
 * Holds one request as plain values so a new HttpRequestMessage can be built for each attempt,
 * since a message that has been sent cannot be sent again. CreateRequest gets the URI and the
 * bearer decision from PublicApiPaths, and gets a feed cursor from OrderFeedResponse to send as
 * If-None-Match.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace BridaRio.Client;

/// <summary>Description of one retryable request.</summary>
internal sealed class RequestData
{
    internal HttpMethod Method { get; set; } = HttpMethod.Get;
    internal string Path { get; set; } = "";
    internal byte[]? Content { get; set; }
    /// <summary>
    /// Keys ignore case, so Content-Type and content-type are one entry.
    /// </summary>
    internal Dictionary<string, string> Headers { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);
    internal string? AuthorizationToken { get; set; }

    internal HttpRequestMessage CreateRequest()
    {
        var request = new HttpRequestMessage(Method, PublicApiPaths.RequestUri(Path));
        // Ping and health never carry the token, and a blank token adds no header.
        if (!PublicApiPaths.OmitsBearer(Path) && !string.IsNullOrWhiteSpace(AuthorizationToken))
            request.Headers.Authorization =
                new AuthenticationHeaderValue("Bearer", AuthorizationToken);
        if (Content is not null)
        {
            request.Content = new ByteArrayContent(Content);
            request.Content.Headers.ContentType =
                new MediaTypeHeaderValue("application/json") { CharSet = "utf-8" };
        }
        foreach (var header in Headers)
        {
            var name = header.Key;
            var value = header.Value;
            // An explicit Authorization entry is dropped for ping and health too.
            if (name.Equals("Authorization", StringComparison.OrdinalIgnoreCase) &&
                PublicApiPaths.OmitsBearer(Path))
                continue;
            // Content-* entries replace the JSON content type on the body, and they are dropped
            // when there is no body.
            if (name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
            {
                if (request.Content is not null)
                {
                    request.Content.Headers.Remove(name);
                    request.Content.Headers.TryAddWithoutValidation(name, value);
                }
                continue;
            }
            request.Headers.TryAddWithoutValidation(name, value);
        }
        // For the order feed, the cursor is sent as the entity tag unless the
        // caller already set If-None-Match.
        var feedCursor = Method == HttpMethod.Get ? OrderFeedResponse.Cursor(Path) : null;
        // Example: GET /api/v1/orders/changes?cursor=abc sends If-None-Match: "abc".
        if (!string.IsNullOrWhiteSpace(feedCursor) && !request.Headers.Contains("If-None-Match"))
            request.Headers.IfNoneMatch.Add(new EntityTagHeaderValue($"\"{feedCursor}\""));
        return request;
    }
}
