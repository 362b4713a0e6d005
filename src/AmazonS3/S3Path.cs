using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.Sys.Io.Cloud.AmazonS3
{
    /// <summary>
    /// Path rules for S3://bucket/key.
    /// </summary>
    public class S3Path : CloudStorePath, IS3Path
    {
        public S3Path() : base(S3Util.S3IdentifierNoColon2) { }
    }
}
