namespace BrisaTec.Sys.Io.Cloud.AmazonS3
{
    /// <summary>
    /// File operations on Amazon S3.
    /// </summary>
    public interface IS3File : IFile
    {
        void Credentials(S3Credential credential, S3Configuration configuration = null);
    }
}
