/*
 * Exposes a single file system chosen once at construction from whichever injected credential is a
 * real one rather than its Null placeholder type. The Directory, File and Path properties then
 * forward to that one provider for every path, with no per-path routing. Credentials calls still
 * reach the matching provider but never change the choice made at construction.
 */
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;
using BrisaTec.Sys.Io.Cloud.Win;


using System.IO;

namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    public class FixedCloudFileSystem: IFileSystem
    {
        private readonly AzureCredential _azureCredential;
        private readonly IAzureFileSystem _azureFileSystem;
        private readonly GoogleCredential _googleCredential;
        private readonly IGoogleFileSystem _googleFileSystem;
        private readonly S3Credential _s3Credential;
        private readonly IS3FileSystem _s3FileSystem;
        private readonly IWinFileSystem _winFileSystem;

        /// <summary>
        /// Set only by Initialize during construction.
        /// </summary>
        private IFileSystem _fileSystem;

        public FixedCloudFileSystem(
            IWinFileSystem winFileSystem,
            IS3FileSystem s3FileSystem,
            IAzureFileSystem azureFileSystem,
            IGoogleFileSystem googleFileSystem,
            S3Credential s3Credential,
            AzureCredential azureCredential,
            GoogleCredential googleCredential)
        {
            _winFileSystem = winFileSystem;
            _s3FileSystem = s3FileSystem;
            _azureFileSystem = azureFileSystem;
            _googleFileSystem = googleFileSystem;

            _s3Credential = s3Credential;
            _azureCredential = azureCredential;
            _googleCredential = googleCredential;

            Initialize();
        }

        public IDirectory Directory => _fileSystem.Directory;

        public IFile File => _fileSystem.File;

        public IPath Path => _fileSystem.Path;

        /// <summary>
        /// Updating a provider whose system was not chosen has no effect on Directory, File or
        /// Path.
        /// </summary>
        public void Credentials(S3Credential credential, S3Configuration configuration = null)
        {
            _s3FileSystem.Credentials(credential, configuration);
        }

        public void Credentials(AzureCredential credential, AzureConfiguration configuration = null)
        {
            _azureFileSystem.Credentials(credential, configuration);
        }

        public void Credentials(GoogleCredential credential, GoogleConfiguration configuration = null)
        {
            _googleFileSystem.Credentials(credential, configuration);
        }

        private void Initialize()
        {
            // Priority is S3, then Google, then Azure, unlike the routers' Azure-before-Google
            // order; is binds tighter than ==, so this reads as not a NullS3Credential, and a
            // plain null credential also counts as present.
            if (_s3Credential is NullS3Credential == false)
            {
                _fileSystem = _s3FileSystem;
                return;
            }

            if (_googleCredential is NullGoogleCredential == false)
            {
                _fileSystem = _googleFileSystem;
                return;
            }

            if (_azureCredential is NullAzureCredential == false)
            {
                _fileSystem = _azureFileSystem;
                return;
            }

            // When all three credentials are their Null types, local Windows storage is used.
            _fileSystem = _winFileSystem;
        }
    }
}
