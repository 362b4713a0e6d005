using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;

namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    /// <summary>
    /// Directory operations routed to the store that the path names.
    /// </summary>
    public interface ICloudDirectory : IDirectory
    {
        void Credentials(S3Credential credential, S3Configuration configuration = null);

        void Credentials(AzureCredential credential, AzureConfiguration configuration = null);

        void Credentials(GoogleCredential credential, GoogleConfiguration configuration = null);
    }
}
