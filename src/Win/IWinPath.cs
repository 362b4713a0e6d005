namespace BrisaTec.Sys.Io.Cloud.Win
{
    /// <summary>
    /// Path rules of local disk.
    /// </summary>
    public interface IWinPath : IPath
    {
    }
}
