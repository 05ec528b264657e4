using System;

namespace BridaRio.Client;

/// <summary>
/// Request URIs for API paths. Ping and health may be passed either as
/// absolute URLs or as their route.
/// </summary>
internal static class PublicApiPaths
{
    /// <summary>
    /// A leading slash forces a relative URI; without this, some platforms parse "/api/..." as an
    /// absolute file URI.
    /// </summary>
    internal static Uri RequestUri(string path) => path.StartsWith("/", StringComparison.Ordinal)
        ? new Uri(path, UriKind.Relative)
        : new Uri(path, UriKind.RelativeOrAbsolute);

    /// <summary>Ping and health requests are sent without a bearer token.</summary>
    internal static bool OmitsBearer(string path)
    {
        if (path == null || string.IsNullOrWhiteSpace(path))
            return false;

        // Full http or https URLs are reduced to their path, so a ping URL on any host also omits
        // the bearer.
        if (Uri.TryCreate(path, UriKind.Absolute, out var uri) &&
            (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
        {
            path = uri.AbsolutePath;
        }

        var query = path.IndexOf('?');
        if (query >= 0)
            path = path.Substring(0, query);

        // The comparison is exact and case-sensitive; a trailing slash keeps the bearer.
        return path == "/api/v1/ping" || path == "/api/v1/health";
    }
}
