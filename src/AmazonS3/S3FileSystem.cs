namespace BrisaTec.Sys.Io.Cloud.AmazonS3
{
    /// <summary>
    /// Groups the S3 directory, file and path handlers behind the common file-system interface.
    /// </summary>
    public class S3FileSystem : IS3FileSystem
    {
        private readonly IS3Directory _fileSystemDirectory;
        private readonly IS3File _fileSystemFile;
        private readonly IS3Path _fileSystemPath;

        public S3FileSystem(IS3Directory fileSystemDirectory, IS3File fileSystemFile, IS3Path fileSystemPath)
        {
            _fileSystemDirectory = fileSystemDirectory;
            _fileSystemFile = fileSystemFile;
            _fileSystemPath = fileSystemPath;
        }

        public IDirectory Directory => _fileSystemDirectory;

        public IFile File => _fileSystemFile;

        public IPath Path => _fileSystemPath;

        /// <summary>
        /// Only the directory and file parts hold a client, so only they receive the credential.
        /// </summary>
        public void Credentials(S3Credential credential, S3Configuration configuration = null)
        {
            _fileSystemDirectory.Credentials(credential, configuration);
            _fileSystemFile.Credentials(credential, configuration);
        }
    }
}
