namespace BrisaTec.Sys.Io.Cloud.Google
{
    using global::Google;
    using global::Google.Cloud.Storage.V1;
    using System;
    using System.IO;

    /// <summary>
    /// Write stream Class for Google
    /// </summary>
    /// <seealso cref="System.IO.MemoryStream" />
    internal class GoogleWriteStream : MemoryStream
    {
        #region Private Fields

        private readonly string _bucket;
        private readonly StorageClient _client;
        private readonly string _contentType;
        private readonly string _objectName;

        private bool _disposed;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleWriteStream"/> class.
        /// </summary>
        /// <param name="client">The client.</param>
        /// <param name="bucket">The bucket.</param>
        /// <param name="objectName">Name of the object.</param>
        /// <param name="contentType">Type of the content.</param>
        public GoogleWriteStream(StorageClient client, string bucket, string objectName, string contentType)
        {
            _client = client;
            _bucket = bucket;
            _objectName = objectName;
            _contentType = contentType;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The buffered content is uploaded on the first Dispose, and _disposed prevents a second
        /// upload. If the upload throws, _disposed stays false and base.Dispose is skipped, so a
        /// later Dispose tries again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                // Rewound so the upload reads the buffer from its first byte.
                Position = 0;

                try
                {
                    _client.UploadObject(_bucket, _objectName, _contentType, this);
                }
                catch (ArgumentException ex)
                {
                    // Only ArgumentException is wrapped. Other client errors propagate as thrown.
                    throw new GoogleApiException("", "argexception", ex);
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
