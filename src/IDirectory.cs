/*
 * Each store, local or cloud, implements these directory operations, and the program sends
 * Directory jobs to them. Paths are full paths in the store's own form. Download copies a whole
 * tree to a local folder.
 */
using System.Collections.Generic;
using System.IO;

namespace BrisaTec.Sys.Io.Cloud
{
    /// <summary>
    /// Directory operations that every store offers.
    /// </summary>
    public interface IDirectory
    {
        void Download(string sourcePath, string destPath);

        void CreateDirectory(string path);

        void Delete(string path);

        /// <summary>
        /// Without recursive, only a folder that holds nothing is removed; a folder with content
        /// stays, and the call still succeeds.
        /// </summary>
        void Delete(string path, bool recursive);

        bool Exists(string path);

        string[] GetDirectories(string path);

        string[] GetDirectories(string path, string searchPattern);

        string[] GetDirectories(string path, string searchPattern, SearchOption searchOption);

        string[] GetFiles(string path);

        string[] GetFiles(string path, string searchPattern);

        string[] GetFiles(string path, string searchPattern, SearchOption searchOption);

        FileAttributes GetAttributes(string path);

        void SetAttributes(string path, FileAttributes fileAttributes);

        FsDirectoryInfo GetInfo(string path);

        /// <summary>
        /// For S3 this is the bucket's region; Azure and Google give an empty string.
        /// </summary>
        string GetRegion(string bucketName);

        List<string> GetBuckets(string initialPath);
    }
}
