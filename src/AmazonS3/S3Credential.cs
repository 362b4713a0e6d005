namespace BrisaTec.Sys.Io.Cloud.AmazonS3
{
    public class S3Credential
    {
        public S3Credential()
        {
            // Starts as an empty string rather than null. The keys are left null.
            DefaultBucket = "";
        }

        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
        public string DefaultBucket { get; set; }
    }
}
