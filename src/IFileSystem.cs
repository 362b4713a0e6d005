namespace BrisaTec.Sys.Io.Cloud
{
    /// <summary>
    /// One store's directory, file and path handlers.
    /// </summary>
    public interface IFileSystem
    {
        IDirectory Directory { get; }

        IFile File { get; }

        IPath Path { get; }
    }
}
