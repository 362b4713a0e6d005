/*
 * Carries out directory operations on the local Windows file system by wrapping System.IO. The
 * listing methods return an empty array for a missing directory and sort their results. The delete
 * methods skip missing paths and swallow any exception. The bucket and region members return empty
 * values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrisaTec.Sys.Io.Cloud.Framework;

namespace BrisaTec.Sys.Io.Cloud.Win
{
    public class WinDirectory : IWinDirectory
    {
        /// <summary>
        /// Copies the whole tree under sourcePath into destPath. Every subdirectory is created
        /// first, so empty ones are copied too, and then every file is copied with overwrite. For
        /// example, source C:\a and destination D:\b turn C:\a\x\f.txt into D:\b\x\f.txt.
        /// </summary>
        public virtual void Download(string sourcePath, string destPath)
        {
            foreach (var dirPath in System.IO.Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
            {
                // Only the leading sourcePath is swapped, so the same text inside a subpath stays.
                System.IO.Directory.CreateDirectory(dirPath.ReplaceFirstOccurrence(sourcePath, destPath));
            }

            foreach (var sourceFileName in System.IO.Directory.GetFiles(sourcePath, "*", SearchOption.AllDirectories))
            {
                var file = sourceFileName.ReplaceFirstOccurrence(sourcePath, destPath);
                // The file's parent directory is created if it is missing, so File.Copy has a
                // directory to write into.
                var directoryOfFile = System.IO.Directory.GetParent(file).FullName;

                if (!System.IO.Directory.Exists(directoryOfFile))
                {
                    System.IO.Directory.CreateDirectory(directoryOfFile);
                }

                File.Copy(sourceFileName, file, true);
            }
        }

        public void CreateDirectory(string path)
        {
            System.IO.Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Removes only an empty directory. A non-empty, locked or missing one is left in place,
        /// and no exception reaches the caller.
        /// </summary>
        public void Delete(string path)
        {
            try
            {
                if (System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.Delete(path);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// With recursive set to true the contents are removed too. Any failure is still swallowed,
        /// so callers cannot tell a partial delete from a full one.
        /// </summary>
        public void Delete(string path, bool recursive)
        {
            try
            {
                if (System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.Delete(path, recursive);
                }
            }
            catch
            {
            }
        }

        public bool Exists(string path)
        {
            return System.IO.Directory.Exists(path);
        }

        /// <summary>
        /// A missing directory gives an empty array instead of an exception. Entries are sorted
        /// with the default string comparer, so their order does not depend on what the file system
        /// returns.
        /// </summary>
        public string[] GetDirectories(string path)
        {
            if (!System.IO.Directory.Exists(path))
            {
                return new string[] { };
            }

            return System.IO.Directory.GetDirectories(path).OrderBy(x => x).ToArray();
        }

        /// <summary>
        /// Provided for implementation of IDirectory only.
        /// </summary>
        public string[] GetDirectories(string path, string searchPattern)
        {
            if (!System.IO.Directory.Exists(path))
            {
                return new string[] { };
            }

            return System.IO.Directory.GetDirectories(path, searchPattern).OrderBy(x => x).ToArray();
        }

        /// <summary>
        /// Provided for implementation of IDirectory only.
        /// </summary>
        public string[] GetDirectories(string path, string searchPattern, System.IO.SearchOption searchOption)
        {
            if (!System.IO.Directory.Exists(path))
            {
                return new string[] { };
            }

            return System.IO.Directory.GetDirectories(path, searchPattern, searchOption).OrderBy(x => x).ToArray();
        }

        public string[] GetFiles(string path)
        {
            if (!System.IO.Directory.Exists(path))
            {
                return new string[] { };
            }

            return System.IO.Directory.GetFiles(path).OrderBy(x => x).ToArray();
        }

        /// <summary>
        /// Provided for implementation of IDirectory only.
        /// </summary>
        public string[] GetFiles(string path, string searchPattern)
        {
            if (!System.IO.Directory.Exists(path))
            {
                return new string[] { };
            }

            return System.IO.Directory.GetFiles(path, searchPattern).OrderBy(x => x).ToArray();
        }

        /// <summary>
        /// Provided for implementation of IDirectory only.
        /// </summary>
        public string[] GetFiles(string path, string searchPattern, System.IO.SearchOption searchOption)
        {
            if (!System.IO.Directory.Exists(path))
            {
                return new string[] { };
            }

            return System.IO.Directory.GetFiles(path, searchPattern, searchOption).OrderBy(x => x).ToArray();
        }

        public FileAttributes GetAttributes(string path)
        {
            return new System.IO.DirectoryInfo(path).Attributes;
        }

        public void SetAttributes(string path, FileAttributes fileAttributes)
        {
            new System.IO.DirectoryInfo(path).Attributes = fileAttributes;
        }

        /// <summary>
        /// Copies only the UTC creation time and the full path into the result; other DirectoryInfo
        /// data is dropped.
        /// </summary>
        public FsDirectoryInfo GetInfo(string path)
        {
            var win = new System.IO.DirectoryInfo(path);
            var info = new FsDirectoryInfo
            {
                CreationTimeUtc = win.CreationTimeUtc,
                FullName = win.FullName
            };

            return info;
        }

        /// <summary>
        /// Ignores bucketName and returns an empty string.
        /// </summary>
        public string GetRegion(string bucketName)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns a new empty list whatever initialPath is.
        /// </summary>
        public List<string> GetBuckets(string initialPath)
        {
            return new List<string>();
        }
    }
}
