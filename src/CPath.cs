/*
 * Sends each path operation to the path handler that matches the path's form, so callers use one
 * static API for S3, Azure, Google and local paths. The four handlers are built once in the static
 * constructor and shared by every call. Each public operation asks Route for a handler and passes
 * the same arguments on to it.
 */
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;
using BrisaTec.Sys.Io.Cloud.Win;

namespace BrisaTec.Sys.Io.Cloud
{
    public static class CPath
    {
        private static readonly IAzurePath AzurePath;
        private static readonly IGooglePath GooglePath;
        private static readonly IS3Path S3Path;
        private static readonly IWinPath WinPath;

        static CPath()
        {
            S3Path = new S3Path();
            AzurePath = new AzurePath();
            GooglePath = new GooglePath();
            WinPath = new WinPath();
        }

        public static bool IsCloud(string path) => IsS3(path) || IsAzure(path) || IsGoogle(path);

        public static bool IsS3(string path) => S3Util.IsS3(path);

        public static bool IsAzure(string path) => AzureUtil.IsAzure(path);

        public static bool IsGoogle(string path) => GoogleUtil.IsGoogle(path);

        public static string GetDirectoryName(string path) => Route(path).GetDirectoryName(path);

        public static string GetFileName(string path) => Route(path).GetFileName(path);

        public static string Combine(string path1, string path2) => Route(path1).Combine(path1, path2);

        public static FileSystemCategory Category(string path) => Route(path).Category(path);

        public static void Parse(string path, out string cloud, out string bucket, out string key) => Route(path).Parse(path, out cloud, out bucket, out key);

        /// <summary>
        /// Checks run in a fixed order (S3, then Azure, then Google), so the first match wins.
        /// Anything none of them claims falls through to the local Windows handler, and IsCloud
        /// reports such a path as not cloud.
        /// </summary>
        private static IPath Route(string path)
        {
            if (S3Util.IsS3(path))
            {
                return S3Path;
            }
            else if (AzureUtil.IsAzure(path))
            {
                return AzurePath;
            }
            else if (GoogleUtil.IsGoogle(path))
            {
                return GooglePath;
            }
            else
            {
                return WinPath;
            }
        }
    }
}
