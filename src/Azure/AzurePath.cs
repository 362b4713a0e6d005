using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.Sys.Io.Cloud.Azure
{
    /// <summary>
    /// Path rules for AZ://container/blob.
    /// </summary>
    public class AzurePath : CloudStorePath, IAzurePath
    {
        public AzurePath() : base(AzureUtil.AzureIdentifierNoColon2) { }
    }
}
