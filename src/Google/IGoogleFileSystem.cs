namespace BrisaTec.Sys.Io.Cloud.Google
{
    /// <summary>
    /// The Google Cloud Storage file system. Its parts are also seen with their own types, so that
    /// parts returned as IDirectory, IFile and IPath reach the routing facades as they are.
    /// </summary>
    public interface IGoogleFileSystem : IFileSystem
    {
        new IGoogleDirectory Directory => (IGoogleDirectory)((IFileSystem)this).Directory;

        new IGoogleFile File => (IGoogleFile)((IFileSystem)this).File;

        new IGooglePath Path => (IGooglePath)((IFileSystem)this).Path;

        void Credentials(GoogleCredential credential, GoogleConfiguration configuration = null);
    }
}
