using System;
using Newtonsoft.Json.Linq;

namespace BridaRio.Client;

/// <summary>
/// For the order feed only, a 304 means "no changes", so the client can return
/// an empty collection for the requested cursor.
/// Every other 304 remains an error.
/// </summary>
internal static class OrderFeedResponse
{
    internal static string? Cursor(string path)
    {
        var separator = path.IndexOf('?');
        // The route must match exactly and carry a query; a path with no '?' gives no cursor even
        // for the feed route.
        if (separator < 0 || path.Substring(0, separator) != "/api/v1/orders/changes")
            return null;
        return System.Web.HttpUtility.ParseQueryString(path.Substring(separator + 1))["cursor"];
    }

    internal static bool TryNotModified<T>(
        System.Net.Http.HttpResponseMessage response,
        string path,
        out T? value)
    {
        value = default;
        // Unlike Cursor, this matches the feed route with or without a query string.
        var route = path.Split('?')[0];
        if (response.StatusCode != System.Net.HttpStatusCode.NotModified ||
            route != "/api/v1/orders/changes")
            return false;
        // A 304 on the feed only becomes an envelope for callers that asked for JObject; other
        // types report not handled.
        if (typeof(T) != typeof(JObject))
            return false;
        var envelope = JObject.FromObject(new
        {
            cursor = Cursor(path) ?? "",
            orders = Array.Empty<object>(),
            has_more = false,
            limit = 1000,
            notModified = true
        });
        value = (T)(object)envelope; // Deliberate: only JObject reaches this cast.
        return true;
    }
}
