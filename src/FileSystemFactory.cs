/*
 * Builds file-system objects by wiring each provider's directory, file and path parts into a
 * provider file system. Cloud builds all four providers at once and hands them to CloudFileSystem,
 * while the other methods build a single provider. The credential, configuration and optional log
 * given for a provider go to both its directory part and its file part. Path parts and all local
 * parts take no arguments.
 */
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Cloud;
using BrisaTec.Sys.Io.Cloud.Google;
using BrisaTec.Sys.Io.Cloud.Win;

namespace BrisaTec.Sys.Io.Cloud
{
    public static class FileSystemFactory
    {
        /// <summary>
        /// Each call creates fresh instances, so two systems built by separate calls share nothing.
        /// A null log is passed unchanged to the six cloud directory and file parts.
        /// </summary>
        public static ICloudFileSystem Cloud(S3Credential s3Credential, S3Configuration s3Configuration, AzureCredential azureCredential, AzureConfiguration azureConfiguration, GoogleCredential googleCredential, GoogleConfiguration googleConfiguration, ILog log = null)
        {
            var s3Directory = new S3Directory(s3Credential, s3Configuration, log);
            var s3File = new S3File(s3Credential, s3Configuration, log);
            var s3Path = new S3Path();
            var s3FileSystem = new S3FileSystem(s3Directory, s3File, s3Path);

            var azureDirectory = new AzureDirectory(azureCredential, azureConfiguration, log);
            var azureFile = new AzureFile(azureCredential, azureConfiguration, log);
            var azurePath = new AzurePath();
            var azureFileSystem = new AzureFileSystem(azureDirectory, azureFile, azurePath);

            var googleDirectory = new GoogleDirectory(googleCredential, googleConfiguration, log);
            var googleFile = new GoogleFile(googleCredential, googleConfiguration, log);
            var googlePath = new GooglePath();
            var googleFileSystem = new GoogleFileSystem(googleDirectory, googleFile, googlePath);

            var winDirectory = new WinDirectory();
            var winFile = new WinFile();
            var winPath = new WinPath();
            var winFileSystem = new WinFileSystem(winDirectory, winFile, winPath);

            // The providers are passed in the order S3, Azure, Google, then local.
            var cloudFileSystem = new CloudFileSystem(s3FileSystem, azureFileSystem, googleFileSystem, winFileSystem);

            return cloudFileSystem;
        }

        /// <summary>
        /// Same wiring as the S3 part of Cloud, without the other providers.
        /// </summary>
        public static IS3FileSystem S3(S3Credential s3Credential, S3Configuration s3Configuration, ILog log = null)
        {
            return new S3FileSystem(new S3Directory(s3Credential, s3Configuration, log), new S3File(s3Credential, s3Configuration, log), new S3Path());
        }

        public static IAzureFileSystem Azure(AzureCredential azureCredential, AzureConfiguration azureConfiguration, ILog log = null)
        {
            return new AzureFileSystem(new AzureDirectory(azureCredential, azureConfiguration, log), new AzureFile(azureCredential, azureConfiguration, log), new AzurePath());
        }

        public static IGoogleFileSystem Google(GoogleCredential googleCredential, GoogleConfiguration googleConfiguration, ILog log = null)
        {
            return new GoogleFileSystem(new GoogleDirectory(googleCredential, googleConfiguration, log), new GoogleFile(googleCredential, googleConfiguration, log), new GooglePath());
        }

        /// <summary>
        /// Local access needs no credential, configuration or log.
        /// </summary>
        public static IWinFileSystem Win()
        {
            return new WinFileSystem(new WinDirectory(), new WinFile(), new WinPath());
        }
    }
}
