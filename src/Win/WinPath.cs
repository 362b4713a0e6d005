/*
 * Maps path operations for local paths straight onto System.IO.Path and always reports the Win
 * category.
 */
using System.IO;

namespace BrisaTec.Sys.Io.Cloud.Win
{
    public class WinPath : IWinPath
    {
        public string GetDirectoryName(string path) => Path.GetDirectoryName(path);

        public string GetFileName(string path) => Path.GetFileName(path);

        public string Combine(string path1, string path2) => Path.Combine(path1, path2);

        public FileSystemCategory Category(string path) => FileSystemCategory.Win;

        /// <summary>
        /// A local path has no cloud or bucket: C:\data\f.txt gives null, null and the key
        /// C:\data\f.txt.
        /// </summary>
        public void Parse(string path, out string cloud, out string bucket, out string key)
        {
            cloud = null;
            bucket = null;
            key = path;
        }
    }
}
