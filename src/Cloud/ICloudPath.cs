namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    /// <summary>
    /// Path rules routed to the store that the path names.
    /// </summary>
    public interface ICloudPath : IPath
    {
        bool IsCloud(string path);

        bool IsS3(string path);

        bool IsAzure(string path);

        bool IsGoogle(string path);
    }
}
