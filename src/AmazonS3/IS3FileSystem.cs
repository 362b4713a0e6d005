namespace BrisaTec.Sys.Io.Cloud.AmazonS3
{
    /// <summary>
    /// The Amazon S3 file system. Its parts are also seen with their own types, so that
    /// parts returned as IDirectory, IFile and IPath reach the routing facades as they are.
    /// </summary>
    public interface IS3FileSystem : IFileSystem
    {
        new IS3Directory Directory => (IS3Directory)((IFileSystem)this).Directory;

        new IS3File File => (IS3File)((IFileSystem)this).File;

        new IS3Path Path => (IS3Path)((IFileSystem)this).Path;

        void Credentials(S3Credential credential, S3Configuration configuration = null);
    }
}
