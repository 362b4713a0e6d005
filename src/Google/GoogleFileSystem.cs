namespace BrisaTec.Sys.Io.Cloud.Google
{
    /// <summary>
    /// File System Class for Google.
    /// </summary>
    public class GoogleFileSystem : IGoogleFileSystem, IFileSystem
    {
        #region Private Fields

        private readonly IGoogleDirectory _fileSystemDirectory;

        private readonly IGoogleFile _fileSystemFile;

        private readonly IGooglePath _fileSystemPath;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleFileSystem"/> class.
        /// </summary>
        /// <param name="fileSystemDirectory">The file system directory.</param>
        /// <param name="fileSystemFile">The file system file.</param>
        /// <param name="fileSystemPath">The file system path.</param>
        public GoogleFileSystem(IGoogleDirectory fileSystemDirectory, IGoogleFile fileSystemFile,
            IGooglePath fileSystemPath)
        {
            _fileSystemDirectory = fileSystemDirectory;
            _fileSystemFile = fileSystemFile;
            _fileSystemPath = fileSystemPath;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the directory.
        /// </summary>
        /// <value>
        /// The directory.
        /// </value>
        public IDirectory Directory => _fileSystemDirectory;

        /// <summary>
        /// Gets the file.
        /// </summary>
        /// <value>
        /// The file.
        /// </value>
        public IFile File => _fileSystemFile;

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public IPath Path => _fileSystemPath;

        #endregion

        #region Public Methods

        /// <summary>
        /// Only the directory and file parts hold a client, so only they receive the credential.
        /// The path part keeps no state.
        /// </summary>
        public void Credentials(GoogleCredential credential, GoogleConfiguration configuration = null)
        {
            _fileSystemDirectory.Credentials(credential, configuration);
            _fileSystemFile.Credentials(credential, configuration);
        }

        #endregion
    }
}
