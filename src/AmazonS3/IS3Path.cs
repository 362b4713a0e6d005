namespace BrisaTec.Sys.Io.Cloud.AmazonS3
{
    /// <summary>
    /// Path rules of Amazon S3.
    /// </summary>
    public interface IS3Path : IPath
    {
    }
}
