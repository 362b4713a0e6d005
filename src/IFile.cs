/*
 * Each store implements these file operations, and the program sends File jobs to them. When
 * overwrite is false, Copy, Download and Upload keep an existing target and fail instead. The
 * Bench and Tune methods time repeated transfers and print a report. The Tune methods take
 * comma-separated grids of concurrencies and transfer sizes, and only Azure supports them; the
 * other stores throw NotSupportedException.
 */
using System.IO;
using System.Text;

namespace BrisaTec.Sys.Io.Cloud
{
    /// <summary>
    /// File operations that every store offers.
    /// </summary>
    public interface IFile
    {
        void Copy(string sourceFileName, string destFileName, bool overwrite);

        void Download(string sourceFileName, string destFileName, bool overwrite);

        void Upload(string sourceFileName, string destFileName, bool overwrite);

        Stream CreateWriteFileStream(string path);

        Stream OpenReadFileStream(string path);

        bool Exists(string path);

        void Delete(string path);

        FileAttributes GetAttributes(string fileName);

        void SetAttributes(string fileName, FileAttributes fileAttributes);

        FsFileInfo GetInfo(string fileName);

        byte[] ReadAllBytes(string path);

        string ReadAllText(string path);

        string ReadAllText(string path, Encoding encoding);

        void WriteAllBytes(string path, byte[] bytes);

        void WriteAllText(string path, string contents);

        void WriteAllText(string path, string contents, Encoding encoding);

        void BenchUpload(string path, int runs, string sizes);

        void BenchDownload(string path, int runs, string sizes);

        void TuneUpload(string path, int runs, int fileSize, string concurrencies, string transferSizes);

        void TuneDownload(string path, int runs, int fileSize, string concurrencies, string transferSizes);
    }
}
