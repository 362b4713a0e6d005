namespace BrisaTec.Sys.Io.Cloud.AmazonS3
{
    /// <summary>
    /// The default service URL is Amazon's own, so without /S3ServiceUrl the requests reach AWS.
    /// </summary>
    public class S3Configuration
    {
        public S3Configuration()
        {
            ServiceUrl = "https://s3.amazonaws.com";
        }

        public string ServiceUrl { get; set; }
        public int ReadWriteTimeoutMs { get; set; }
        public int TimeoutMs { get; set; }
    }
}
