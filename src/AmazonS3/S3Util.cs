using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.Sys.Io.Cloud.AmazonS3
{
    /// <summary>
    /// S3 paths: S3://bucket/key. The rules are CloudUtil's.
    /// </summary>
    internal static class S3Util
    {
        internal const string S3IdentifierNoColon2 = "S3";

        public static bool IsS3(string path) => CloudUtil.IsCloudPath(path, S3IdentifierNoColon2);

        public static void ParseKey(string path, out string prefix, out string bucket, out string key) =>
            CloudUtil.ParseKey(path, S3IdentifierNoColon2, out prefix, out bucket, out key);

        public static string ToAmazonPath(string key) => CloudUtil.ToKey(key);

        /// <summary>
        /// Turns a listing name such as "bucket:\dir\a.txt" into the path form of initialPath.
        /// </summary>
        public static string S3InfoFullNameToPath(string fullName, string bucket, string initialPath) =>
            CloudUtil.ToSameAsInitialPath(fullName.Substring(bucket.Length + 2), initialPath, S3IdentifierNoColon2);

        public static void Log(ILog log, string method, bool request, params object[] args) =>
            CloudUtil.Log(log, method, request, args);
    }
}
