namespace BrisaTec.Sys.Io.Cloud.Azure
{
    /// <summary>
    /// Path rules of Azure Blob storage.
    /// </summary>
    public interface IAzurePath : IPath
    {
    }
}
