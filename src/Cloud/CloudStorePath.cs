using System.IO;

namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    /// <summary>
    /// Path rules of a store whose paths are SCHEME://bucket/key, the same that GooglePath
    /// follows: a path with neither scheme nor bucket is local, and the results of the others are
    /// rebuilt in the form of the path given.
    /// </summary>
    public abstract class CloudStorePath : IPath
    {
        private readonly string _scheme;

        protected CloudStorePath(string scheme)
        {
            _scheme = scheme;
        }

        public string GetDirectoryName(string path)
        {
            CloudUtil.ParseKey(path, _scheme, out var prefix, out var bucket, out var key);
            return IsLocal(prefix, bucket)
                ? Path.GetDirectoryName(path)
                : CloudUtil.ToSameAsInitialPath(Path.GetDirectoryName(key), path, _scheme);
        }

        public string GetFileName(string path)
        {
            CloudUtil.ParseKey(path, _scheme, out var prefix, out var bucket, out var key);
            return Path.GetFileName(IsLocal(prefix, bucket) ? path : key);
        }

        /// <summary>
        /// Only path1 decides the bucket; the key part of path2 is appended.
        /// </summary>
        public string Combine(string path1, string path2)
        {
            CloudUtil.ParseKey(path1, _scheme, out var prefix, out var bucket, out var key1);
            CloudUtil.ParseKey(path2, _scheme, out _, out _, out var key2);
            return IsLocal(prefix, bucket)
                ? Path.Combine(path1, path2)
                : CloudUtil.ToSameAsInitialPath(Path.Combine(key1, key2), path1, _scheme);
        }

        public FileSystemCategory Category(string path)
        {
            return FileSystemCategory.Cloud;
        }

        public void Parse(string path, out string cloud, out string bucket, out string key)
        {
            cloud = _scheme;
            CloudUtil.ParseKey(path, _scheme, out _, out bucket, out key);
        }

        private static bool IsLocal(string prefix, string bucket)
        {
            return string.IsNullOrEmpty(prefix) && string.IsNullOrEmpty(bucket);
        }
    }
}
