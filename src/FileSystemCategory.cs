namespace BrisaTec.Sys.Io.Cloud
{
    /// <summary>
    /// Whether a path belongs to local disk or to a cloud store.
    /// </summary>
    public enum FileSystemCategory
    {
        Win,
        Cloud
    }
}
