using System.Net;
using System.Threading.Tasks;

namespace BridaRio.Client
{
    /// <summary>
    /// Interface for parsing HTTP error responses
    /// </summary>
    internal interface IErrorParser
    {
        /// <summary>
        /// Parse an error response from the API
        /// </summary>
        /// <param name="errorContent">The error response content</param>
        /// <param name="statusCode">The HTTP status code</param>
        /// <returns>Parsed error information</returns>
        Task<ErrorInfo> ParseErrorResponseAsync(string errorContent, HttpStatusCode statusCode, System.Threading.CancellationToken cancellationToken);
    }
}
