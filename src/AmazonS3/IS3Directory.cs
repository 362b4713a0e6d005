namespace BrisaTec.Sys.Io.Cloud.AmazonS3
{
    /// <summary>
    /// Directory operations on Amazon S3.
    /// </summary>
    public interface IS3Directory : IDirectory
    {
        void Credentials(S3Credential credential, S3Configuration configuration = null);
    }
}
