namespace BrisaTec.Sys.Io.Cloud.Win
{
    /// <summary>
    /// The local disk file system. Its parts are also seen with their own types, so that
    /// parts returned as IDirectory, IFile and IPath reach the routing facades as they are.
    /// </summary>
    public interface IWinFileSystem : IFileSystem
    {
        new IWinDirectory Directory => (IWinDirectory)((IFileSystem)this).Directory;

        new IWinFile File => (IWinFile)((IFileSystem)this).File;

        new IWinPath Path => (IWinPath)((IFileSystem)this).Path;
    }
}
