namespace BrisaTec.Sys.Io.Cloud.Azure
{
    /// <summary>
    /// File operations on Azure Blob storage.
    /// </summary>
    public interface IAzureFile : IFile
    {
        void Credentials(AzureCredential credential, AzureConfiguration configuration = null);
    }
}
