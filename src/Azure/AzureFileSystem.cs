namespace BrisaTec.Sys.Io.Cloud.Azure
{
    /// <summary>
    /// Groups the Azure directory, file and path handlers behind the common file-system interface.
    /// </summary>
    public class AzureFileSystem : IAzureFileSystem
    {
        private readonly IAzureDirectory _fileSystemDirectory;
        private readonly IAzureFile _fileSystemFile;
        private readonly IAzurePath _fileSystemPath;

        public AzureFileSystem(IAzureDirectory fileSystemDirectory, IAzureFile fileSystemFile, IAzurePath fileSystemPath)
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
        public void Credentials(AzureCredential credential, AzureConfiguration configuration = null)
        {
            _fileSystemDirectory.Credentials(credential, configuration);
            _fileSystemFile.Credentials(credential, configuration);
        }
    }
}
