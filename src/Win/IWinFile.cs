namespace BrisaTec.Sys.Io.Cloud.Win
{
    /// <summary>
    /// File operations on local disk.
    /// </summary>
    public interface IWinFile : IFile
    {
    }
}
