/*
 * Bundles the four provider file systems and builds one router each for directories, files and
 * paths from their parts, so callers can use the Cloud members without picking a provider, or
 * reach a provider directly.
 */
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Win;
using Ninject;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;

namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    public class CloudFileSystem: ICloudFileSystem
    {
        public CloudFileSystem(
            BrisaTec.Sys.Io.Cloud.AmazonS3.IS3FileSystem s3FileSystem,
            BrisaTec.Sys.Io.Cloud.Azure.IAzureFileSystem azureFileSystem,
            BrisaTec.Sys.Io.Cloud.Google.IGoogleFileSystem googleFileSystem,
            BrisaTec.Sys.Io.Cloud.Win.IWinFileSystem winFileSystem)
        {
            S3FileSystem = s3FileSystem;
            AzureFileSystem = azureFileSystem;
            GoogleFileSystem = googleFileSystem;
            WinFileSystem = winFileSystem;

            // Each provider's Directory, File and Path are read once here, so each must already be
            // set when the provider is passed in; the routers keep those objects, not the
            // providers.
            Directory = new CloudDirectory(s3FileSystem.Directory, azureFileSystem.Directory, googleFileSystem.Directory, winFileSystem.Directory);
            File = new CloudFile(s3FileSystem.File, azureFileSystem.File, googleFileSystem.File, winFileSystem.File);
            Path = new CloudPath(s3FileSystem.Path, azureFileSystem.Path, googleFileSystem.Path, winFileSystem.Path);
        }

        public ICloudDirectory Directory { get; }
        public ICloudFile File { get; }
        public ICloudPath Path { get; }

        public IS3FileSystem S3FileSystem { get; }
        public IAzureFileSystem AzureFileSystem { get; }
        public IGoogleFileSystem GoogleFileSystem { get; }
        public IWinFileSystem WinFileSystem { get; }
    }
}
