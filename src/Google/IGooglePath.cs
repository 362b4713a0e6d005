namespace BrisaTec.Sys.Io.Cloud.Google
{
    /// <summary>
    /// Path rules of Google Cloud Storage.
    /// </summary>
    public interface IGooglePath : IPath
    {
    }
}
