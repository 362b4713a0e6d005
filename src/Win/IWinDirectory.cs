namespace BrisaTec.Sys.Io.Cloud.Win
{
    /// <summary>
    /// Directory operations on local disk.
    /// </summary>
    public interface IWinDirectory : IDirectory
    {
    }
}
