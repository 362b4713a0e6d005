namespace BrisaTec.Sys.Io.Cloud.Azure
{
    /// <summary>
    /// Directory operations on Azure Blob storage.
    /// </summary>
    public interface IAzureDirectory : IDirectory
    {
        void Credentials(AzureCredential credential, AzureConfiguration configuration = null);
    }
}
