using System.Collections.Generic;
using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.Sys.Io.Cloud.Google
{
    /// <summary>
    /// Google paths: GS://bucket/object. The rules are CloudUtil's.
    /// </summary>
    internal static class GoogleUtil
    {
        internal const string GoogleIdentifierNoColon2 = "GS";

        public static bool IsGoogle(string path) => CloudUtil.IsCloudPath(path, GoogleIdentifierNoColon2);

        public static void ParseKey(string path, out string prefix, out string bucket, out string key) =>
            CloudUtil.ParseKey(path, GoogleIdentifierNoColon2, out prefix, out bucket, out key);

        public static string ToGoogleFile(string key) => CloudUtil.ToKey(key);

        /// <summary>
        /// Gives a folder key with one trailing slash: @"dir\\" becomes "dir/", while "" stays ""
        /// so that a bucket root stays empty.
        /// </summary>
        public static string ToGooglePath(string key) => CloudUtil.ToFolderKey(key);

        public static string ToWinRelativePath(string key) => CloudUtil.ToWinRelativePath(key);

        public static string ToSameAsInitialPath(string key, string initialPath) =>
            CloudUtil.ToSameAsInitialPath(key, initialPath, GoogleIdentifierNoColon2);

        /// <summary>
        /// Delegates to ToSameAsInitialPath, so both names always give the same result.
        /// </summary>
        public static string WinPathToGooglePath(string winRelativePath, string initialPath) =>
            ToSameAsInitialPath(winRelativePath, initialPath);

        /// <summary>
        /// The pattern is matched against the last path segment only, ignoring case.
        /// </summary>
        public static List<string> WildCardMatch(string pattern, IEnumerable<string> names, bool isFile) =>
            CloudUtil.WildCardMatch(pattern, names, isFile);

        public static void Log(ILog log, string method, bool request, params object[] args) =>
            CloudUtil.Log(log, method, request, args);
    }
}
