namespace BrisaTec.Sys.Io.Cloud.Google
{
    /// <summary>
    /// File operations on Google Cloud Storage.
    /// </summary>
    public interface IGoogleFile : IFile
    {
        void Credentials(GoogleCredential credential, GoogleConfiguration configuration = null);
    }
}
