namespace BridaRio.Client;

using System.Net;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Abstraction over API error body parsing.
/// </summary>
internal interface IErrorParser
{
    /// <summary>
    /// The body comes in as text that has already been read, together with its status code.
    /// </summary>
    Task<ErrorInfo> ParseErrorResponseAsync(string errorContent, HttpStatusCode statusCode, CancellationToken cancellationToken);
}
