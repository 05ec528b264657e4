using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace BridaRio.Client;

/// <summary>
/// In-memory request body. <see cref="ByteArrayContent"/> exposes those bytes
/// for the client's retry policy while preserving buffered behavior.
/// </summary>
internal sealed class BufferedJsonContent : ByteArrayContent
{
    private readonly byte[] _bytes;

    internal BufferedJsonContent(byte[] bytes) : base(bytes)
    {
        // The array is held by reference, so changing it after construction changes what a retry
        // replays.
        _bytes = bytes;
        Headers.ContentType = new MediaTypeHeaderValue("application/json") { CharSet = "utf-8" };
    }

    /// <summary>
    /// Buffered bodies are handed back directly without reading the content stream; other content
    /// is read in full.
    /// </summary>
    internal static Task<byte[]> ReadForRetryAsync(HttpContent content) =>
        content is BufferedJsonContent buffered ? Task.FromResult(buffered._bytes) : content.ReadAsByteArrayAsync();
}
