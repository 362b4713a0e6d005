using System.IO;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;

namespace BrisaTec.Sys.Io.Cloud.Azure
{
    /// <summary>
    /// Buffers what is written in memory and uploads it to the blob, replacing it, on the first
    /// Dispose, as GoogleWriteStream does for Google.
    /// </summary>
    internal class AzureWriteStream : MemoryStream
    {
        private readonly BlobClient _blob;
        private readonly StorageChecksumAlgorithm _checksumAlgorithm;

        private bool _disposed;

        public AzureWriteStream(BlobClient blob, StorageChecksumAlgorithm checksumAlgorithm)
        {
            _blob = blob;
            _checksumAlgorithm = checksumAlgorithm;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                Position = 0;
                _blob.Upload(this, new BlobUploadOptions
                {
                    TransferValidation = new UploadTransferValidationOptions { ChecksumAlgorithm = _checksumAlgorithm }
                });
                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
