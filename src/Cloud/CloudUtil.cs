using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    /// <summary>
    /// Path rules that S3Util, AzureUtil and GoogleUtil share. A cloud path is SCHEME://bucket/key
    /// with the scheme in any case, and '/' or '\' separate the segments after it.
    /// </summary>
    internal static class CloudUtil
    {
        private static readonly char[] Separators = { '/', '\\' };

        internal static bool IsCloudPath(string path, string scheme)
        {
            return path != null && path.StartsWith(scheme + "://", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gives the scheme as typed (for example "s3://"), the first segment and the rest. A path
        /// without the scheme has neither prefix nor bucket, and all of it is the key, so callers
        /// fall back to their default bucket.
        /// </summary>
        internal static void ParseKey(string path, string scheme, out string prefix, out string bucket, out string key)
        {
            if (!IsCloudPath(path, scheme))
            {
                prefix = "";
                bucket = "";
                key = path ?? "";
                return;
            }

            prefix = path.Substring(0, scheme.Length + 3);
            var rest = path.Substring(prefix.Length);
            var separator = rest.IndexOfAny(Separators);
            bucket = separator < 0 ? rest : rest.Substring(0, separator);
            key = separator < 0 ? "" : rest.Substring(separator + 1);
        }

        /// <summary>
        /// The key as the stores name objects: '/' separators and no leading one.
        /// </summary>
        internal static string ToKey(string key)
        {
            return (key ?? "").Replace('\\', '/').TrimStart('/');
        }

        /// <summary>
        /// The key of a folder: as ToKey, with one trailing '/' unless it is the bucket's root.
        /// </summary>
        internal static string ToFolderKey(string key)
        {
            var folder = ToKey(key).TrimEnd('/');
            return folder.Length == 0 ? folder : folder + "/";
        }

        internal static string ToWinRelativePath(string key)
        {
            return (key ?? "").Replace('/', '\\');
        }

        /// <summary>
        /// Rebuilds the full path of a bucket-relative key in the form initialPath was typed: the
        /// same scheme, bucket and separator, and when the key lies under initialPath, initialPath
        /// itself as its beginning. Example: key "dir/sub" with "gs://b\dir" gives "gs://b\dir\sub".
        /// </summary>
        internal static string ToSameAsInitialPath(string key, string initialPath, string scheme)
        {
            ParseKey(initialPath, scheme, out var prefix, out var bucket, out var initialKey);
            var lastSeparator = initialPath.LastIndexOfAny(Separators);
            var separator = lastSeparator >= prefix.Length ? initialPath[lastSeparator] : '/';

            key = ToKey(key);
            initialKey = ToKey(initialKey).TrimEnd('/');
            var head = prefix + bucket;
            if (initialKey.Length > 0 && (key == initialKey || key.StartsWith(initialKey + "/", StringComparison.Ordinal)))
            {
                head = initialPath.TrimEnd(Separators);
                key = key.Substring(initialKey.Length).TrimStart('/');
            }

            key = key.Replace('/', separator);
            return head.Length == 0 || key.Length == 0 ? head + key : head + separator + key;
        }

        /// <summary>
        /// A download's local path for a cloud name, refused when ".." segments in the name lead
        /// it out of the folder that the download writes to.
        /// </summary>
        internal static string InFolder(string folder, string path)
        {
            var separator = Path.DirectorySeparatorChar;
            if (!(Path.GetFullPath(path).TrimEnd(separator) + separator).StartsWith(
                    Path.GetFullPath(folder).TrimEnd(separator) + separator, StringComparison.Ordinal))
                throw new IOException($"'{path}' lies outside '{folder}'");
            return path;
        }

        /// <summary>
        /// Keeps the names whose last segment matches the pattern, where '*' stands for any run of
        /// characters and '?' for one, ignoring case. Files and folders are matched alike.
        /// </summary>
        internal static List<string> WildCardMatch(string pattern, IEnumerable<string> names, bool isFile)
        {
            var regex = new Regex("^" + Regex.Escape(pattern ?? "*").Replace("\\*", ".*").Replace("\\?", ".") + "$",
                RegexOptions.IgnoreCase);
            return names.Where(x => regex.IsMatch(x.Substring(x.LastIndexOfAny(Separators) + 1))).ToList();
        }

        /// <summary>
        /// One debug line with the method and its arguments; request tells reads (true) from
        /// writes (false) to the callers only.
        /// </summary>
        internal static void Log(ILog log, string method, bool request, params object[] args)
        {
            log?.Debug($"{method}({string.Join(", ", args)})");
        }
    }
}
