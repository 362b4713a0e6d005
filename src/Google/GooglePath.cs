namespace BrisaTec.Sys.Io.Cloud.Google
{
    using System.IO;

    /// <summary>
    /// Path Class for Google
    /// </summary>
    public class GooglePath : IGooglePath, IPath
    {
        #region Public Methods

        /// <summary>
        /// Gets the directory name.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public string GetDirectoryName(string path)
        {
            GoogleUtil.ParseKey(path, out var prefix, out var bucket, out var extractKey);

            // A path with neither prefix nor bucket is treated as a local path and handled by
            // System.IO.Path.
            if (string.IsNullOrEmpty(prefix) && string.IsNullOrEmpty(bucket))
            {
                return Path.GetDirectoryName(path);
            }

            // The parent is computed on the key alone. It is then rebuilt in the same form as the
            // input path, so the bucket prefix survives.
            var result = GoogleUtil.ToSameAsInitialPath(Path.GetDirectoryName(extractKey), path);

            return result;
        }

        /// <summary>
        /// Gets the file name.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public string GetFileName(string path)
        {
            GoogleUtil.ParseKey(path, out var prefix, out var bucket, out var extractKey);

            if (string.IsNullOrEmpty(prefix) && string.IsNullOrEmpty(bucket))
            {
                return Path.GetFileName(path);
            }

            // Returns the last segment of the key, so the bucket part never shows up as a file
            // name.
            return Path.GetFileName(extractKey);
        }

        /// <summary>
        /// Combines the specified path1.
        /// </summary>
        /// <param name="path1">The path1.</param>
        /// <param name="path2">The path2.</param>
        /// <returns></returns>
        public string Combine(string path1, string path2)
        {
            GoogleUtil.ParseKey(path1, out var prefix, out var bucket, out var extractKey1);
            // Only path1 decides the bucket. A bucket in path2 is dropped and only its key part is
            // appended.
            GoogleUtil.ParseKey(path2, out _, out _, out var extractKey2);

            if (string.IsNullOrEmpty(prefix) && string.IsNullOrEmpty(bucket))
            {
                return Path.Combine(path1, path2);
            }

            // Example: a bucket path with key "dir" combined with "f.txt" gives key "dir\f.txt" on
            // Windows. That key is re-expressed in path1's form.
            var result = GoogleUtil.ToSameAsInitialPath(Path.Combine(extractKey1, extractKey2), path1);

            return result;
        }

        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public FileSystemCategory Category(string path)
        {
            // Always Cloud, even for paths the other methods treat as local.
            return FileSystemCategory.Cloud;
        }

        /// <summary>
        /// Parses the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="cloud">The cloud type.</param>
        /// <param name="bucket">The bucket.</param>
        /// <param name="key">The key.</param>
        public void Parse(string path, out string cloud, out string bucket, out string key)
        {
            // The cloud identifier is fixed for this class and does not depend on the path.
            cloud = GoogleUtil.GoogleIdentifierNoColon2;
            GoogleUtil.ParseKey(path, out _, out bucket, out key);
        }

        #endregion
    }
}
