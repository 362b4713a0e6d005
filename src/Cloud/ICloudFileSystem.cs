using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;

namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    /// <summary>
    /// The routing facades over every store, and each cloud store for its own credentials.
    /// </summary>
    public interface ICloudFileSystem
    {
        ICloudDirectory Directory { get; }
        ICloudFile File { get; }

        IS3FileSystem S3FileSystem { get; }
        IAzureFileSystem AzureFileSystem { get; }
        IGoogleFileSystem GoogleFileSystem { get; }
    }
}
