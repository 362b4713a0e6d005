/*
 * Groups a local directory, file and path implementation behind one object and exposes each
 * through its general interface.
 */
namespace BrisaTec.Sys.Io.Cloud.Win
{
    public class WinFileSystem : IWinFileSystem
    {
        private readonly IWinDirectory _fileSystemDirectory;
        private readonly IWinFile _fileSystemFile;
        private readonly IWinPath _fileSystemPath;

        /// <summary>
        /// The parts are stored as given, with no null check, and the properties return those same
        /// instances.
        /// </summary>
        public WinFileSystem(IWinDirectory fileSystemDirectory, IWinFile fileSystemFile, IWinPath fileSystemPath)
        {
            _fileSystemDirectory = fileSystemDirectory;
            _fileSystemFile = fileSystemFile;
            _fileSystemPath = fileSystemPath;
        }

        public IDirectory Directory => _fileSystemDirectory;

        public IFile File => _fileSystemFile;

        public IPath Path => _fileSystemPath;
    }
}
