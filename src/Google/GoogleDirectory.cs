/*
 * Presents a Google Cloud Storage bucket as a folder tree, turning folder calls into object
 * listings, empty marker uploads and object deletions through one StorageClient. Initialize builds
 * that client from the credential JSON and records the default bucket, which every call uses when
 * the path names no bucket. Each operation parses the path with GoogleUtil, turns it into an
 * object-name prefix, lists or fetches objects, and maps the names back to caller-style paths.
 * Folders are not stored; the listing code rebuilds them from object names with GetSubFoldersUpTo.
 * Failures inside the operations are rethrown as GoogleApiException.
 */
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Cloud.Storage.V1;

using BrisaTec.Sys.Io.Cloud.Cloud;
using BrisaTec.Sys.Io.Cloud.Framework;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BrisaTec.Sys.Io.Cloud.Google
{
    public class GoogleDirectory : IGoogleDirectory
    {
        private readonly ILog _log;

        /// <summary>
        /// Null when no usable credential was given or building the client failed. Operations that
        /// use it then fail inside their try blocks and surface as GoogleApiException.
        /// </summary>
        private StorageClient _client;
        private GoogleConfiguration _configuration;
        private GoogleCredential _credential;
        /// <summary>
        /// Used whenever ParseKey yields no bucket. Set only when a client is built successfully.
        /// </summary>
        private string _defaultBucket;

        public GoogleDirectory(GoogleCredential credential, GoogleConfiguration configuration, ILog log = null)
        {
            _credential = credential;
            _configuration = configuration;
            _log = log;
            // Initialize swallows every failure, so construction never throws for a bad or missing
            // credential; the client is left null instead.
            Initialize(credential, configuration);
        }

        /// <summary>
        /// Copies a cloud folder tree to a local folder. The whole sub-folder tree is created
        /// first, then every file at any depth is downloaded. Each cloud path is mapped to a local
        /// one by replacing the first occurrence of sourcePath with destPath.
        /// </summary>
        public virtual void Download(string sourcePath, string destPath)
        {
            if (!System.IO.Directory.Exists(destPath))
                System.IO.Directory.CreateDirectory(destPath);

            string[] dirs = GetDirectories(sourcePath, "*", SearchOption.AllDirectories);
            foreach (string sourceDirName in dirs)
            {
                string dirName = CloudUtil.InFolder(destPath, sourceDirName.ReplaceFirstOccurrence(sourcePath, destPath));

                if (!System.IO.Directory.Exists(dirName))
                    System.IO.Directory.CreateDirectory(dirName);
            }

            string[] sourceFileNames = GetFiles(sourcePath, "*", SearchOption.AllDirectories);
            foreach (string sourceFileName in sourceFileNames)
            {
                // use the platform's separator so that Download finds the file's local folder
                string fileName = CloudUtil.InFolder(destPath, sourceFileName.ReplaceFirstOccurrence(sourcePath, destPath).Replace("/", System.IO.Path.DirectorySeparatorChar.ToString()));
                // Passes this instance's client and default bucket, so the static helper works
                // through the same connection and bucket fallback.
                GoogleFile.Download(sourceFileName, fileName, true, _log, _defaultBucket, _client);
            }
        }

        /// <summary>
        /// Folders are virtual, so this uploads a zero-length object under the converted path. If
        /// that name ends in '/', GetFiles skips it and GetSubFoldersUpTo reports it as a folder.
        /// An empty converted path is the bucket root, so nothing is written for it.
        /// </summary>
        public virtual void CreateDirectory(string path)
        {
            try
            {
                GoogleUtil.Log(_log, "GoogleDirectory.CreateDirectory", false, path);

                GoogleUtil.ParseKey(path, out _, out string bucketOrig, out string googlePathOrig);
                string googlePath = GoogleUtil.ToGooglePath(googlePathOrig);
                string bucket = string.IsNullOrEmpty(bucketOrig) ? _defaultBucket : bucketOrig;

                // if there is no path, then it is simply the root folder
                if (string.IsNullOrEmpty(googlePath))
                    return;

                // put on file
                try
                {
                    _client.UploadObject(bucket, googlePath, null, new MemoryStream());
                }
                catch (ArgumentException e)
                {
                    // The outer handler catches this wrapper and wraps it again, so callers always
                    // get the outer exception with this one inside it.
                    throw new GoogleApiException("", "argexception", e);
                }
            }
            catch (Exception e)
            {
                throw new GoogleApiException("", "exception", e);
            }
        }

        public void Delete(string path)
        {
            Delete(path, false);
        }

        /// <summary>
        /// Without recursive, it returns quietly and deletes nothing if the folder still has any
        /// file or sub-folder. Otherwise it removes every object whose name starts with the
        /// converted prefix, one request per object.
        /// </summary>
        public virtual void Delete(string path, bool recursive)
        {
            string bucket = null;

            try
            {
                GoogleUtil.Log(_log, "GoogleDirectory.Delete", false, path, recursive);

                // pull down bucket, if any
                GoogleUtil.ParseKey(path, out _, out bucket, out string googlePathOrig);
                string googlePath = GoogleUtil.ToGooglePath(googlePathOrig);

                bucket = string.IsNullOrEmpty(bucket) ? _defaultBucket : bucket;

                // leave if not recursive and not empty
                if (!recursive)
                {
                    // These take the original path, not the parsed one, because they parse it
                    // themselves.
                    string[] dirs = GetDirectories(path);
                    string[] files = GetFiles(path);

                    if (dirs.Length > 0 || files.Length > 0)
                        return;
                }

                // get keys for each item
                IEnumerable<global::Google.Apis.Storage.v1.Data.Object> objects;
                try
                {
                    objects = _client.ListObjects(bucket, googlePath);
                }
                catch (ArgumentException e)
                {
                    throw new GoogleApiException("", "argexception", e);
                }

                // Objects are deleted one at a time. The first failing delete stops the loop, and
                // objects already deleted stay deleted.
                objects.ToList().ForEach(x => _client.DeleteObject(bucket, x.Name));
            }
            catch (Exception e)
            {
                throw new GoogleApiException("", "exception", e);
            }
        }

        /// <summary>
        /// A folder exists when the prefix listing returns at least one object. A bucket-root path
        /// counts as existing whenever the listing call succeeds.
        /// </summary>
        public virtual bool Exists(string path)
        {
            try
            {
                // im treating nulls as false and empty as true
                if (path == null) return false;
                // An empty path answers true before any client call or logging.
                if (path == string.Empty) return true;

                GoogleUtil.Log(_log, "GoogleDirectory.Exists", true, path);

                GoogleUtil.ParseKey(path, out _, out string bucket, out string googlePathOrig);
                string googlePath = GoogleUtil.ToGooglePath(googlePathOrig);
                bucket = string.IsNullOrEmpty(bucket) ? _defaultBucket : bucket;

                // get keys for each item
                IEnumerable<global::Google.Apis.Storage.v1.Data.Object> objects;
                try
                {
                    objects = _client.ListObjects(bucket, googlePath);
                }
                catch (ArgumentException e)
                {
                    // An argument error about the bucket means no folder can exist there, so the
                    // answer is false. Any other argument error is rethrown and wrapped below.
                    if (e.ParamName == "bucket")
                        return false;

                    throw;
                }

                return string.IsNullOrEmpty(googlePath) || objects.ToList().Count > 0;
            }
            catch (Exception e)
            {
                throw new GoogleApiException("", "exception", e);
            }
        }

        public string[] GetDirectories(string path)
        {
            return GetDirectories(path, "*", SearchOption.TopDirectoryOnly);
        }

        public string[] GetDirectories(string path, string searchPattern)
        {
            return GetDirectories(path, searchPattern, SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Lists every object under the prefix, derives each intermediate folder from the object
        /// names, then trims, converts and filters them. For example, with prefix "themes/" and
        /// objects "themes/a/x.png" and "themes/a/c/y.png", the derived folders are "themes/a/" and
        /// "themes/a/c/", and TopDirectoryOnly keeps only "themes/a/".
        /// </summary>
        public virtual string[] GetDirectories(string path, string searchPattern, SearchOption searchOption)
        {
            try
            {
                // A null path yields null, not an empty array.
                if (path == null) return null;

                GoogleUtil.Log(_log, "GoogleDirectory.GetDirectories", true, path, searchPattern, searchOption);

                GoogleUtil.ParseKey(path, out string _, out string bucket, out string googlePathOrig);
                string googlePath = GoogleUtil.ToGooglePath(googlePathOrig);
                bucket = string.IsNullOrEmpty(bucket) ? _defaultBucket : bucket;

                // get keys for each item
                IEnumerable<global::Google.Apis.Storage.v1.Data.Object> list;
                try
                {
                    list = _client.ListObjects(bucket, googlePath);
                }
                catch (ArgumentException e)
                {
                    throw new GoogleApiException("", "argexception", e);
                }

                List<string> paths = list.Select(x => x.Name).ToList();

                // remove base path -- we have to fetch it during our filter processing to work with aws s3
                paths.Remove(googlePath);

                List<string> subFolderPaths = GetSubFoldersUpTo(googlePath, paths).ToList();

                // filter the sub-folders we have generically
                if (searchOption == SearchOption.TopDirectoryOnly)
                {
                    // A direct child folder has exactly one more slash than the prefix, counting
                    // its own trailing slash. With an empty prefix the count is 1, so "a/" stays
                    // and "a/b/" is dropped.
                    int pieceCount = googlePath.Count(x => x == '/') + 1;
                    subFolderPaths = subFolderPaths.Where(x => x.Count(y => y == '/') == pieceCount).ToList();
                }

                // command needs windows natives
                List<string> subFolderPathsWindows = subFolderPaths.Select(x => x.EndsWith("/") ? x.Substring(0, x.Length - 1) : x).ToList().Select(GoogleUtil.ToWinRelativePath).ToList();

                // filter list by wild card
                return GoogleUtil.WildCardMatch(searchPattern, subFolderPathsWindows, false)
                    .Select(x => GoogleUtil.WinPathToGooglePath(x, path)).ToList().ToArray();
            }
            catch (Exception e)
            {
                throw new GoogleApiException("", "exception", e);
            }
        }

        public string[] GetFiles(string path)
        {
            return GetFiles(path, "*", SearchOption.TopDirectoryOnly);
        }

        public string[] GetFiles(string path, string searchPattern)
        {
            return GetFiles(path, searchPattern, SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Object names ending in '/' are folder markers and are left out. The remaining names are
        /// converted, and for TopDirectoryOnly only those at the prefix's own depth are kept.
        /// </summary>
        public virtual string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            try
            {
                if (path == null) return null;

                GoogleUtil.Log(_log, "GoogleDirectory.GetFiles", true, path, searchPattern, searchOption);

                // break down bucket info
                GoogleUtil.ParseKey(path, out string _, out string bucket, out string googlePathOrig);
                string googlePath = GoogleUtil.ToGooglePath(googlePathOrig);
                bucket = string.IsNullOrEmpty(bucket) ? _defaultBucket : bucket;

                // get keys for each item
                IEnumerable<global::Google.Apis.Storage.v1.Data.Object> objects;
                try
                {
                    objects = _client.ListObjects(bucket, googlePath);
                }
                catch (ArgumentException e)
                {
                    throw new GoogleApiException("", "argexception", e);
                }

                List<string> files = objects.Where(x => !x.Name.EndsWith("/")).Select(x => x.Name).ToList().Select(GoogleUtil.ToWinRelativePath).ToList();

                // filter the sub-folders we have generically
                if (searchOption == SearchOption.TopDirectoryOnly)
                {
                    // Counts slashes in the prefix but backslashes in the converted names. For
                    // example, prefix "themes/" gives 1, so a converted name with one backslash is
                    // kept and one with two is dropped.
                    int pieceCount = googlePath.Count(x => x == '/');
                    files = files.Where(x => x.Count(y => y == '\\') == pieceCount).ToList();
                }

                // filter list by wild card
                return GoogleUtil.WildCardMatch(searchPattern, files, true)
                    .Select(x => GoogleUtil.WinPathToGooglePath(x, path)).ToList().ToArray();
            }
            catch (Exception e)
            {
                throw new GoogleApiException("", "exception", e);
            }
        }

        /// <summary>
        /// Attributes are not modelled for cloud folders; both attribute calls always throw
        /// NotSupportedException.
        /// </summary>
        public FileAttributes GetAttributes(string path)
        {
            throw new NotSupportedException();
        }

        public void SetAttributes(string path, FileAttributes fileAttributes)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Fetches the single object whose name comes from the same conversion CreateDirectory uses
        /// for its marker. The timestamp prefers the update time, then the creation time, then the
        /// current time.
        /// </summary>
        public virtual FsDirectoryInfo GetInfo(string path)
        {
            try
            {
                GoogleUtil.Log(_log, "GoogleDirectory.GetInfo", true, path);

                GoogleUtil.ParseKey(path, out string _, out string bucket, out string googlePathOrig);
                string googlePath = GoogleUtil.ToGooglePath(googlePathOrig);
                bucket = string.IsNullOrEmpty(bucket) ? _defaultBucket : bucket;

                // retrieve item info
                global::Google.Apis.Storage.v1.Data.Object item;
                try
                {
                    item = _client.GetObject(bucket, googlePath);
                }
                catch (ArgumentException e)
                {
                    throw new GoogleApiException("", "argexception", e);
                }

                return new FsDirectoryInfo
                {
                    CreationTimeUtc = item.UpdatedDateTimeOffset?.UtcDateTime ?? item.TimeCreatedDateTimeOffset?.UtcDateTime ?? DateTime.UtcNow,
                    FullName = GoogleUtil.WinPathToGooglePath(GoogleUtil.ToWinRelativePath(item.Name), path)
                };
            }
            catch (Exception e)
            {
                throw new GoogleApiException("", "exception", e);
            }
        }

        /// <summary>
        /// Only logs. It always returns an empty string, because no region lookup is made here.
        /// </summary>
        public string GetRegion(string bucketName)
        {
            GoogleUtil.Log(_log, "GoogleDirectory.GetRegion", true, bucketName);
            
            return string.Empty;
        }

        /// <summary>
        /// Lists every bucket of the project named in the credential JSON and returns their ids. If
        /// that JSON cannot be parsed, reading the project id fails and surfaces as
        /// GoogleApiException.
        /// </summary>
        public List<string> GetBuckets(string initialPath)
        {
            try
            {
                GoogleUtil.Log(_log, "GoogleDirectory.GetBuckets", true);

                IEnumerable<global::Google.Apis.Storage.v1.Data.Bucket> buckets;
                try
                {
                    buckets = _client.ListBuckets(_credential.JsonCredentialObject.project_id);
                }
                catch (ArgumentException e)
                {
                    throw new GoogleApiException("", "argexception", e);
                }

                List<string> names = buckets.Select(x => x.Id).ToList();

                return names;
            }
            catch (Exception e)
            {
                throw new GoogleApiException("", "exception", e);
            }
        }

        /// <summary>
        /// Swaps in a new credential at runtime and rebuilds the client from scratch. A null
        /// configuration keeps the current one.
        /// </summary>
        public void Credentials(GoogleCredential credential, GoogleConfiguration configuration = null)
        {
            Initialize(credential, configuration ?? _configuration);
        }

        internal void Initialize(GoogleCredential credential, GoogleConfiguration configuration)
        {
            _credential = credential;
            _configuration = configuration;

            // A NullGoogleCredential, a null credential or blank JSON all leave no client. In this
            // case, and on failure below, _defaultBucket keeps its previous value.
            if (credential is NullGoogleCredential || string.IsNullOrEmpty(credential?.CredentialsJson))
            {
                _client = null;
                return;
            }

            try
            {
                // JSON that cannot be read as a service-account key throws here and leaves the
                // client null.
                global::Google.Apis.Auth.OAuth2.GoogleCredential cred = CredentialFactory.FromJson<ServiceAccountCredential>(credential.CredentialsJson).ToGoogleCredential();
                _client = StorageClient.Create(cred);
                _defaultBucket = credential.DefaultBucket;
            }
            catch
            {
                _client = null;
            }
        }

        /// <summary>
        /// Merges the folders derived from each name, removes duplicates and sorts them with the
        /// default string comparer.
        /// </summary>
        internal static string[] GetSubFoldersUpTo(string initialPath, List<string> paths)
        {
            List<string> fullListofSubs = new List<string>();

            foreach (string path in paths)
            {
                fullListofSubs.AddRange(GetSubFoldersUpTo(initialPath, path));
            }

            return fullListofSubs.Distinct().OrderBy(x => x).ToArray();
        }

        /// <summary>
        /// Provide the root search path, such as themes/ and a path such as themes/allusers/images/100mb.dat.zip
        /// and it returns a list of sub folders
        /// </summary>
        internal static string[] GetSubFoldersUpTo(string initialPath, string path)
        {
            List<string> folders = new List<string>();
            // Strips the prefix by length only, since names from a prefix listing already start
            // with it. An empty prefix, or one longer than the name, leaves the name whole. The
            // last piece is the file name, or empty after a trailing '/', so it never becomes a
            // folder.
            string[] pathPieces = path.Substring(string.IsNullOrEmpty(initialPath) || initialPath.Length > path.Length ? 0 : initialPath.Length).Split('/');

            // For example, prefix "themes/" with "themes/allusers/images/100mb.dat.zip" gives the
            // pieces allusers, images and 100mb.dat.zip, and the folders "themes/allusers/" and
            // "themes/allusers/images/".
            for (int i = 0; i < pathPieces.Length - 1; i++)
            {
                string subPath = initialPath;
                for (int j = 0; j < i + 1; j++)
                    subPath += pathPieces[j] + "/";

                folders.Add(subPath);
            }

            return folders.ToArray();
        }
    }
}
