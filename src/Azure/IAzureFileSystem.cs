namespace BrisaTec.Sys.Io.Cloud.Azure
{
    /// <summary>
    /// The Azure Blob storage file system. Its parts are also seen with their own types, so that
    /// parts returned as IDirectory, IFile and IPath reach the routing facades as they are.
    /// </summary>
    public interface IAzureFileSystem : IFileSystem
    {
        new IAzureDirectory Directory => (IAzureDirectory)((IFileSystem)this).Directory;

        new IAzureFile File => (IAzureFile)((IFileSystem)this).File;

        new IAzurePath Path => (IAzurePath)((IFileSystem)this).Path;

        void Credentials(AzureCredential credential, AzureConfiguration configuration = null);
    }
}
