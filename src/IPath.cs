/*
 * The path rules of one store: splitting and joining paths, and parsing a full path into its
 * scheme, bucket and key.
 */
namespace BrisaTec.Sys.Io.Cloud
{
    /// <summary>
    /// Path rules of one store.
    /// </summary>
    public interface IPath
    {
        string GetDirectoryName(string path);

        string GetFileName(string path);

        string Combine(string path1, string path2);

        FileSystemCategory Category(string path);

        void Parse(string path, out string cloud, out string bucket, out string key);
    }
}
