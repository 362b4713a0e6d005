namespace BrisaTec.Sys.Io.Cloud.Google
{
    /// <summary>
    /// Directory operations on Google Cloud Storage.
    /// </summary>
    public interface IGoogleDirectory : IDirectory
    {
        void Credentials(GoogleCredential credential, GoogleConfiguration configuration = null);
    }
}
