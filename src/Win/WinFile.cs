/*
 * Carries out file operations on the local Windows file system by wrapping System.IO.File and
 * FileStream. Copy and the write methods create the destination's parent directory first, and
 * Download and Upload both reduce to Copy. The benchmark and tuning members always throw
 * NotSupportedException.
 */
using System.IO;
using System.Text;

namespace BrisaTec.Sys.Io.Cloud.Win
{
    public class WinFile : IWinFile
    {
        /// <summary>
        /// Creating the parent first lets a copy land in a directory tree that does not exist yet.
        /// File.Copy still throws if the target exists and overwrite is false.
        /// </summary>
        public void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            var directoryOfFile = System.IO.Directory.GetParent(destFileName).FullName;

            if (!System.IO.Directory.Exists(directoryOfFile))
            {
                System.IO.Directory.CreateDirectory(directoryOfFile);
            }

            File.Copy(sourceFileName, destFileName, overwrite);
        }

        /// <summary>
        /// You usually want to call IWinFileSystem.File.Copy(...)
        /// </summary>
        public void Download(string sourceFileName, string destFileName, bool overwrite)
        {
            // On local disk a download is the same operation as a plain copy.
            Copy(sourceFileName, destFileName, overwrite);
        }

        /// <summary>
        /// You usually want to call IWinFileSystem.File.Copy(...)
        /// </summary>
        public virtual void Upload(string sourceFileName, string destFileName, bool overwrite)
        {
            // Virtual, so a subclass can change upload behaviour without touching Copy.
            Copy(sourceFileName, destFileName, overwrite);
        }

        /// <summary>
        /// FileMode.Create truncates an existing file or makes a new one, but unlike the write
        /// methods it does not create the parent directory. The caller owns the stream and must
        /// dispose it.
        /// </summary>
        public Stream CreateWriteFileStream(string path)
        {
            return new FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write);
        }

        /// <summary>
        /// FileMode.Open throws if the file does not exist.
        /// </summary>
        public Stream OpenReadFileStream(string path)
        {
            return new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
        }

        public bool Exists(string path)
        {
            return System.IO.File.Exists(path);
        }

        /// <summary>
        /// A missing file is a no-op rather than an error.
        /// </summary>
        public void Delete(string path)
        {
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
        }

        public FileAttributes GetAttributes(string fileName)
        {
            return new System.IO.FileInfo(fileName).Attributes;
        }

        public void SetAttributes(string fileName, FileAttributes fileAttributes)
        {
            new System.IO.FileInfo(fileName).Attributes = fileAttributes;
        }

        /// <summary>
        /// FileInfo.Length throws for a missing file, so this call fails instead of returning empty
        /// info.
        /// </summary>
        public FsFileInfo GetInfo(string fileName)
        {
            var win = new System.IO.FileInfo(fileName);
            var info = new FsFileInfo
            {
                CreationTimeUtc = win.CreationTimeUtc,
                LastWriteTimeUtc = win.LastWriteTimeUtc,
                FullName = win.FullName,
                Length = win.Length
            };

            return info;
        }

        public byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        public string ReadAllText(string path, Encoding encoding)
        {
            return File.ReadAllText(path, encoding);
        }

        /// <summary>
        /// Creates the parent directory the same way Copy does, then File.WriteAllBytes replaces
        /// any existing content.
        /// </summary>
        public void WriteAllBytes(string path, byte[] bytes)
        {
            var directoryOfFile = System.IO.Directory.GetParent(path).FullName;

            if (!System.IO.Directory.Exists(directoryOfFile))
            {
                System.IO.Directory.CreateDirectory(directoryOfFile);
            }

            File.WriteAllBytes(path, bytes);
        }

        public void WriteAllText(string path, string contents)
        {
            var directoryOfFile = System.IO.Directory.GetParent(path).FullName;

            if (!System.IO.Directory.Exists(directoryOfFile))
            {
                System.IO.Directory.CreateDirectory(directoryOfFile);
            }

            File.WriteAllText(path, contents);
        }

        public void WriteAllText(string path, string contents, Encoding encoding)
        {
            var directoryOfFile = System.IO.Directory.GetParent(path).FullName;

            if (!System.IO.Directory.Exists(directoryOfFile))
            {
                System.IO.Directory.CreateDirectory(directoryOfFile);
            }

            File.WriteAllText(path, contents, encoding);
        }

        /// <summary>
        /// Benchmarking has no local implementation, so this always throws.
        /// </summary>
        public void BenchUpload(string path, int runs, string sizes)
        {
            throw new System.NotSupportedException();
        }

        public void BenchDownload(string path, int runs, string sizes)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Tuning is not supported here either and always throws.
        /// </summary>
        public void TuneUpload(string path, int runs, int fileSize, string concurrencies, string transferSizes)
        {
            throw new System.NotSupportedException();
        }

        public void TuneDownload(string path, int runs, int fileSize, string concurrencies, string transferSizes)
        {
            throw new System.NotSupportedException();
        }
    }
}
