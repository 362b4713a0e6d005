namespace BrisaTec.Sys.Io.Cloud.AmazonS3
{
    /// <summary>
    /// Marker meaning no S3 credential was supplied, which makes FixedCloudFileSystem skip S3.
    /// </summary>
    public class NullS3Credential: S3Credential
    {
        public NullS3Credential() { }
    }
}
