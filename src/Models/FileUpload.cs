using System;
using System.IO;

namespace BridaRio.Models
{
    /// <summary>
    /// Represents a file to be uploaded with metadata.
    /// </summary>
    public sealed class FileUpload : IDisposable
    {
        /// <summary>
        /// Decides whether Dispose closes Stream, so a caller-owned stream outlives this wrapper
        /// when false.
        /// </summary>
        private readonly bool _ownsStream;
        private bool _disposed;

        /// <summary>
        /// Gets the file stream.
        /// </summary>
        public Stream Stream { get; }

        /// <summary>
        /// Gets the original filename.
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// Gets the content type (MIME type).
        /// </summary>
        public string ContentType { get; }

        /// <summary>
        /// Gets the file size in bytes.
        /// </summary>
        public long ContentLength => Stream.Length;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileUpload"/> class.
        /// </summary>
        /// <param name="stream">The file stream.</param>
        /// <param name="fileName">The original filename.</param>
        /// <param name="contentType">The content type (MIME type). If null, will be inferred from filename.</param>
        /// <param name="ownsStream">If true, the FileUpload will dispose the stream when disposed.</param>
        public FileUpload(Stream stream, string fileName, string contentType = null, bool ownsStream = true)
        {
            // Stream and FileName are checked before ContentType, so InferContentType never
            // receives a null name.
            Stream = stream ?? throw new ArgumentNullException(nameof(stream));
            FileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
            // Inference runs only when contentType is null; an empty string is kept and not
            // inferred.
            ContentType = contentType ?? InferContentType(fileName);
            _ownsStream = ownsStream;

            // Ensure stream is at the beginning if it supports seeking
            if (stream.CanSeek && stream.Position != 0)
            {
                stream.Position = 0;
            }
        }

        /// <summary>
        /// Creates a FileUpload from a file path.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>A new FileUpload instance.</returns>
        public static FileUpload FromFile(string filePath)
        {
            // The file could still be removed between this check and the open, so FileStream can
            // still throw.
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException($"File not found: {filePath}", filePath);
            }

            var fileName = Path.GetFileName(filePath);
            // FileShare.Read lets other readers open the file while this upload holds it.
            var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);

            return new FileUpload(stream, fileName, ownsStream: true);
        }

        /// <summary>
        /// Creates a FileUpload from a byte array.
        /// </summary>
        /// <param name="bytes">The file content as bytes.</param>
        /// <param name="fileName">The filename.</param>
        /// <param name="contentType">The content type (MIME type).</param>
        /// <returns>A new FileUpload instance.</returns>
        public static FileUpload FromBytes(byte[] bytes, string fileName, string contentType = null)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }

            // The stream wraps the caller's array without copying, so later edits to bytes change
            // the upload.
            var stream = new MemoryStream(bytes);
            return new FileUpload(stream, fileName, contentType, ownsStream: true);
        }

        /// <summary>
        /// Gets a stream for the file content.
        /// </summary>
        /// <returns>A readable stream of the file content.</returns>
        public Stream GetStream()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(FileUpload));
            }

            // A non-seekable stream cannot be rewound for reuse
            if (!Stream.CanSeek)
            {
                throw new NotSupportedException("Cannot create multiple streams from non-seekable source");
            }

            // Every call returns the same Stream rewound, so only one reader can use it at a time.
            Stream.Position = 0;
            return Stream;
        }

        /// <summary>
        /// Infers content type from filename.
        /// </summary>
        private static string InferContentType(string fileName)
        {
            // Lowercasing makes "PHOTO.JPG" map to image/jpeg; no extension falls through to
            // application/octet-stream.
            var ext = Path.GetExtension(fileName)?.ToLowerInvariant();

            return ext switch
            {
                ".jpg" or ".jpeg" => "image/jpeg",
                ".png" => "image/png",
                ".gif" => "image/gif",
                ".webp" => "image/webp",
                ".bmp" => "image/bmp",
                ".svg" => "image/svg+xml",
                _ => "application/octet-stream"
            };
        }

        /// <summary>
        /// Disposes the file upload and its stream if owned.
        /// </summary>
        public void Dispose()
        {
            // Repeat calls return early, so a stream this wrapper owns is disposed at most once.
            if (_disposed)
            {
                return;
            }

            // A stream that is not owned is left open for the caller to dispose.
            if (_ownsStream)
            {
                Stream?.Dispose();
            }

            _disposed = true;
        }
    }
}
