/*
 * An S3Configuration subtype that adds no members, so only its type sets it apart.
 */
namespace BrisaTec.Sys.Io.Cloud.AmazonS3
{
    public class NullS3Configuration: S3Configuration
    {
        /// <summary>
        /// The base constructor still runs first, so ServiceUrl starts as Amazon's URL.
        /// </summary>
        public NullS3Configuration() { }
    }
}
