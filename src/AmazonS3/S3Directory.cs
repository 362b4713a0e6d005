/*
 * Presents S3 buckets and key prefixes as a directory tree. Each public call logs itself and runs
 * LogCreds, which checks the network. It then splits the path with S3Util.ParseKey into bucket and
 * key, using the default bucket when none is named. Every request goes first to _client; when that
 * throws an AmazonS3Exception, it is retried on _clientPathStyle, which forces path-style
 * addressing. Listings are merged across pages by AllPages. Both clients come from Initialize,
 * which runs in the constructor and again in Credentials, so every other method depends on it
 * having run.
 */
using System.Net.NetworkInformation;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using BrisaTec.Sys.Io.Cloud.Cloud;
using BrisaTec.Sys.Io.Cloud.Framework;
using StringExtensions = BrisaTec.Sys.Io.Cloud.Framework.StringExtensions;

namespace BrisaTec.Sys.Io.Cloud.AmazonS3;

/// <inheritdoc cref="IDirectory" />
public class S3Directory : IS3Directory
{
    /// <summary>
    /// May be null; it is only written to through S3Util.Log and null-conditional Debug calls.
    /// </summary>
    private readonly ILog _log;
    /// <summary>
    /// First client for every request. Initialize builds it with virtual-hosted addressing for AWS
    /// endpoints and path-style addressing otherwise, or leaves it null when the credentials are
    /// unusable.
    /// </summary>
    private IAmazonS3 _client;
    /// <summary>
    /// Fallback client with ForcePathStyle set, tried whenever a call on _client throws an
    /// AmazonS3Exception.
    /// </summary>
    private IAmazonS3 _clientPathStyle;
    /// <summary>
    /// Credentials replaces this field and _credential, and Initialize then rebuilds both clients
    /// from them.
    /// </summary>
    private S3Configuration _configuration;
    private S3Credential _credential;

    /// <summary>
    /// Bucket used whenever the parsed path names none; Initialize copies it from the credential.
    /// </summary>
    private string _defaultBucket;
    /// <summary>
    /// Both timeouts are converted from the configuration's millisecond values each time Initialize
    /// fills the fields; for example, 30000 becomes 30 seconds.
    /// </summary>
    private TimeSpan _readWriteTimeout;
    private TimeSpan _timeout;

    /// <inheritdoc cref="IDirectory" />
    [CLSCompliant(false)]
    public S3Directory(S3Credential credential, S3Configuration configuration, ILog? log = null,
        IAmazonS3? client = null, IAmazonS3? clientPathStyle = null)
    {
        // These fields must be assigned before Initialize, because it reads _credential and
        // _configuration.
        _credential = credential;
        _configuration = configuration;
        _log = log;

        // If either client is passed in, Initialize uses the given clients as they are and builds
        // none.
        Initialize(client, clientPathStyle);
    }

    /// <inheritdoc />
    public virtual void Download(string sourcePath, string destPath)
    {
        // Read-style calls pass true here, while modifying calls such as CreateDirectory and
        // Delete pass false.
        S3Util.Log(_log, nameof(S3Directory) + "." + nameof(Download), true, sourcePath, destPath);
        // LogCreds throws when no network interface is up, so the download stops before any S3
        // request.
        LogCreds();

        S3Util.ParseKey(sourcePath, out var prefix, out var bucket, out var path);
        // The key is converted to S3 form before the existence probe and the listing use it.
        path = S3Util.ToAmazonPath(path);
        bucket = string.IsNullOrEmpty(bucket) ? _defaultBucket : bucket;

        // Both addressing styles are probed, and the call throws only if neither finds a key under
        // the prefix.
        if (!DirectoryExists(bucket, path) && !DirectoryExistsPathStyle(bucket, path))
            throw new AmazonS3Exception("does not exist");

        // CreateDirectory also creates any missing parent folders of the destination.
        if (!Directory.Exists(destPath)) Directory.CreateDirectory(destPath);

        var separator = path.Contains("\\") ? "\\" : "/";
        if (path.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries).Length > 1)
        {
            CopyDirectoryToLocal(bucket, path, destPath);
            return;
        }

        CopyDirectoryToLocal(bucket, path, destPath);
    }

    /// <summary>
    /// Mirrors every key under the prefix into destPath: keys ending in / become local folders, and
    /// all other keys are downloaded. For example, with prefix docs and key docs/a/b.txt, the local
    /// file is destPath/a/b.txt.
    /// </summary>
    private void CopyDirectoryToLocal(string bucket, string prefix, string destPath)
    {
        // The trailing / stops prefix docs from also matching docs2/x, and it makes
        // Substring(prefix.Length) remove exactly the folder part of each key.
        if (!string.IsNullOrEmpty(prefix) && !prefix.EndsWith("/")) prefix += "/";

        var request = new ListObjectsV2Request { BucketName = bucket, Prefix = prefix };
        ListObjectsV2Response response;
        try
        {
            // Blocks the calling thread until S3 answers.
            response = _client.ListObjectsV2Async(request).GetAwaiter().GetResult();
        }
        catch (AmazonS3Exception)
        {
            response = _clientPathStyle.ListObjectsV2Async(request).GetAwaiter().GetResult();
        }
        // Without AllPages, only the first page of keys would be copied.
        response = AllPages(request, response);

        if (response.S3Objects == null) return;

        foreach (var obj in response.S3Objects)
        {
            if (obj.Key.EndsWith("/"))
            {
                // A folder marker equal to the prefix gives an empty relative path, and
                // Path.Combine then resolves it to destPath itself.
                var relativePath = obj.Key.Substring(prefix.Length);
                Directory.CreateDirectory(CloudUtil.InFolder(destPath, Path.Combine(destPath, relativePath)));
            }
            else
            {
                var relativePath = obj.Key.Substring(prefix.Length);
                var localFilePath = CloudUtil.InFolder(destPath, Path.Combine(destPath, relativePath));
                // Keys can imply folders that have no marker object, so the parent folder is
                // created for each file as needed.
                var localDir = Path.GetDirectoryName(localFilePath);
                if (!string.IsNullOrEmpty(localDir) && !Directory.Exists(localDir)) Directory.CreateDirectory(localDir);

                var getRequest = new GetObjectRequest { BucketName = bucket, Key = obj.Key };
                try
                {
                    // FileMode.Create overwrites any existing local file with the same name.
                    using (var getResponse = _client.GetObjectAsync(getRequest).GetAwaiter().GetResult())
                    using (var fileStream = new FileStream(localFilePath, FileMode.Create))
                    {
                        getResponse.ResponseStream.CopyTo(fileStream);
                    }
                }
                catch (AmazonS3Exception)
                {
                    using (var getResponse = _clientPathStyle.GetObjectAsync(getRequest).GetAwaiter().GetResult())
                    using (var fileStream = new FileStream(localFilePath, FileMode.Create))
                    {
                        getResponse.ResponseStream.CopyTo(fileStream);
                    }
                }
            }
        }
    }

    /// <inheritdoc />
    public virtual void CreateDirectory(string path)
    {
        // S3 has no real folders: a zero-length object whose key ends in / stands for one.
        S3Util.Log(_log, nameof(S3Directory) + "." + nameof(CreateDirectory), false, path);
        LogCreds();

        S3Util.ParseKey(path, out var prefix, out var bucket, out var objectPath);
        objectPath = S3Util.ToAmazonPath(objectPath);
        bucket = string.IsNullOrEmpty(bucket) ? _defaultBucket : bucket;

        // For example, objectPath a/b becomes key a/b/. A path that already ends in / is left
        // unchanged.
        if (!objectPath.EndsWith("/")) objectPath += "/";

        var putRequest = new PutObjectRequest
        {
            BucketName = bucket,
            Key = objectPath,
            ContentBody = ""
        };

        // A non-OK status or an S3 error from _client leads to the same put on the path-style
        // client; an error from that second put propagates to the caller.
        try
        {
            var result = _client.PutObjectAsync(putRequest).GetAwaiter().GetResult();
            if (result.HttpStatusCode != System.Net.HttpStatusCode.OK)
                _clientPathStyle.PutObjectAsync(putRequest).GetAwaiter().GetResult();
        }
        catch (AmazonS3Exception ex) when (ex.StatusCode != System.Net.HttpStatusCode.OK)
        {
            _clientPathStyle.PutObjectAsync(putRequest).GetAwaiter().GetResult();
        }
    }

    /// <inheritdoc />
    public void Delete(string path)
    {
        // Non-recursive, so a folder that holds content is left untouched.
        Delete(path, false);
    }

    /// <inheritdoc />
    public virtual void Delete(string path, bool recursive)
    {
        S3Util.Log(_log, nameof(S3Directory) + "." + nameof(Delete), false, path, recursive);
        LogCreds();

        S3Util.ParseKey(path, out var prefix, out var bucket, out var directoryPath);
        directoryPath = S3Util.ToAmazonPath(directoryPath);
        bucket = string.IsNullOrEmpty(bucket) ? _defaultBucket : bucket;

        // An empty key means the bucket root. Without recursive, this returns silently and deletes
        // nothing.
        if (string.IsNullOrEmpty(directoryPath) && !recursive) return;

        if (string.IsNullOrEmpty(directoryPath))
        {
            // For the root, the existence check looks for the bucket in the account's bucket list.
            if (!DirectoryExists(bucket, directoryPath) && !DirectoryExistsPathStyle(bucket, directoryPath))
                throw new AmazonS3Exception("does not exist");

            // The / delimiter groups keys into their first-level folders as CommonPrefixes, such
            // as a/ and b/, and leaves root-level files in S3Objects.
            var recursiveRequest = new ListObjectsV2Request { BucketName = bucket, Delimiter = "/" };
            ListObjectsV2Response recursiveResponse;
            try
            {
                recursiveResponse = _client.ListObjectsV2Async(recursiveRequest).GetAwaiter().GetResult();
            }
            catch (AmazonS3Exception)
            {
                recursiveResponse = _clientPathStyle.ListObjectsV2Async(recursiveRequest).GetAwaiter().GetResult();
            }
            recursiveResponse = AllPages(recursiveRequest, recursiveResponse);

            // Each first-level folder is emptied together with its whole subtree through
            // DeleteDirectory.
            foreach (var cp in recursiveResponse.CommonPrefixes)
                if (!cp.Equals(bucket + ":\\"))
                    DeleteDirectory(bucket, cp, recursive);
            // then the files at the root, which lie under no common prefix
            DeleteDirectory(bucket, directoryPath, recursive);
        }
        else
        {
            if (!DirectoryExists(bucket, directoryPath) && !DirectoryExistsPathStyle(bucket, directoryPath))
                throw new AmazonS3Exception("does not exist");

            DeleteDirectory(bucket, directoryPath, recursive);
        }
    }

    /// <summary>
    /// The listing with all its pages: S3 gives at most 1000 keys a request, and the rest to
    /// further requests that carry the continuation token.
    /// </summary>
    private ListObjectsV2Response AllPages(ListObjectsV2Request request, ListObjectsV2Response response)
    {
        // IsTruncated is compared with true, so a null value ends the loop just as false does.
        for (var page = response; page.IsTruncated == true;)
        {
            // The request object is changed in place to carry the token; no caller uses it again
            // after AllPages returns.
            request.ContinuationToken = page.NextContinuationToken;
            try
            {
                page = _client.ListObjectsV2Async(request).GetAwaiter().GetResult();
            }
            catch (AmazonS3Exception)
            {
                page = _clientPathStyle.ListObjectsV2Async(request).GetAwaiter().GetResult();
            }

            // Each page is folded into the first response, which is the one returned. Because
            // Initialize sets InitializeCollections, these lists are empty rather than null on an
            // empty page.
            response.S3Objects.AddRange(page.S3Objects);
            response.CommonPrefixes.AddRange(page.CommonPrefixes);
        }

        return response;
    }

    /// <summary>
    /// Deletes every object under the prefix with one DeleteObject call per key. Without recursive,
    /// it proceeds only when the listing holds nothing but the folder marker itself.
    /// </summary>
    private void DeleteDirectory(string bucket, string prefix, bool recursive)
    {
        // An empty prefix stays empty, so a recursive root delete lists, and removes, the whole
        // bucket.
        if (!string.IsNullOrEmpty(prefix) && !prefix.EndsWith("/")) prefix += "/";

        var request = new ListObjectsV2Request { BucketName = bucket, Prefix = prefix };
        ListObjectsV2Response response;
        try
        {
            response = _client.ListObjectsV2Async(request).GetAwaiter().GetResult();
        }
        catch (AmazonS3Exception)
        {
            response = _clientPathStyle.ListObjectsV2Async(request).GetAwaiter().GetResult();
        }
        response = AllPages(request, response);

        // Non-recursive with more than one key means the folder has content, so the method returns
        // without deleting and without raising an error.
        if (!recursive && response.S3Objects.Count > 1)
            return;

        // A single key that is not the marker also counts as content; for example, prefix a/
        // holding only a/x.txt. Zero keys passes through and deletes nothing.
        if (!recursive && response.S3Objects.Count == 1 && !response.S3Objects[0].Key.Equals(prefix)) return;

        if (response.S3Objects == null) return;

        foreach (var objInfo in response.S3Objects)
        {
            // Keys are removed one at a time, so a failure partway through leaves the earlier keys
            // already deleted.
            var deleteRequest = new DeleteObjectRequest { BucketName = bucket, Key = objInfo.Key };
            try
            {
                _client.DeleteObjectAsync(deleteRequest).GetAwaiter().GetResult();
            }
            catch (AmazonS3Exception)
            {
                _clientPathStyle.DeleteObjectAsync(deleteRequest).GetAwaiter().GetResult();
            }
        }
    }

    /// <inheritdoc />
    public virtual bool Exists(string path)
    {
        // A null path is reported as missing rather than throwing.
        if (path == null) return false;

        S3Util.Log(_log, nameof(S3Directory) + "." + nameof(Exists), true, path);
        LogCreds();

        S3Util.ParseKey(path, out var prefix, out var bucket, out var directoryPath);
        directoryPath = S3Util.ToAmazonPath(directoryPath);
        bucket = string.IsNullOrEmpty(bucket) ? _defaultBucket : bucket;

        // DirectoryExists falls back to the path-style client itself on S3 errors other than
        // Forbidden.
        return DirectoryExists(bucket, directoryPath);
    }

    /// <summary>
    /// With an empty prefix, checks whether the bucket is in the account's bucket list. Otherwise,
    /// checks whether at least one key starts with prefix/.
    /// </summary>
    private bool DirectoryExists(string bucket, string prefix)
    {
        if (string.IsNullOrEmpty(prefix))
        {
            try
            {
                var response = _client.ListBucketsAsync().GetAwaiter().GetResult();
                return response.Buckets.Any(b => b.BucketName == bucket);
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                // Forbidden is rethrown, so an access problem surfaces instead of being reported
                // as a missing folder.
                throw;
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode != System.Net.HttpStatusCode.OK)
            {
                // Any other S3 status falls back to the path-style check. Exceptions that are not
                // AmazonS3Exception propagate.
                return DirectoryExistsPathStyle(bucket, prefix);
            }
        }

        if (!prefix.EndsWith("/")) prefix += "/";
        // MaxKeys = 1 is enough, because one key under the prefix, whether a marker or a file,
        // proves the folder exists.
        var checkRequest = new ListObjectsV2Request { BucketName = bucket, Prefix = prefix, MaxKeys = 1 };
        try
        {
            var response = _client.ListObjectsV2Async(checkRequest).GetAwaiter().GetResult();
            // The lifted comparison yields false when S3Objects is null.
            return response.S3Objects?.Count > 0;
        }
        catch (AmazonS3Exception ex) when (ex.StatusCode == System.Net.HttpStatusCode.Forbidden)
        {
            throw;
        }
        catch (AmazonS3Exception ex) when (ex.StatusCode != System.Net.HttpStatusCode.OK)
        {
            return DirectoryExistsPathStyle(bucket, prefix);
        }
    }

    /// <summary>
    /// Runs the same checks on the path-style client, but turns every exception, Forbidden
    /// included, into false, so it never throws.
    /// </summary>
    private bool DirectoryExistsPathStyle(string bucket, string prefix)
    {
        if (string.IsNullOrEmpty(prefix))
        {
            try
            {
                var response = _clientPathStyle.ListBucketsAsync().GetAwaiter().GetResult();
                return response.Buckets.Any(b => b.BucketName == bucket);
            }
            catch
            {
                return false;
            }
        }

        if (!prefix.EndsWith("/")) prefix += "/";
        var checkRequest = new ListObjectsV2Request { BucketName = bucket, Prefix = prefix, MaxKeys = 1 };
        try
        {
            var response = _clientPathStyle.ListObjectsV2Async(checkRequest).GetAwaiter().GetResult();
            return response.S3Objects?.Count > 0;
        }
        catch
        {
            return false;
        }
    }

    /// <inheritdoc />
    public string[] GetDirectories(string path)
    {
        // Pattern * matches every name, and only the top level is searched.
        return GetDirectories(path, "*", SearchOption.TopDirectoryOnly);
    }

    /// <inheritdoc />
    public string[] GetDirectories(string path, string searchPattern)
    {
        return GetDirectories(path, searchPattern, SearchOption.TopDirectoryOnly);
    }

    /// <inheritdoc />
    public virtual string[] GetDirectories(string path, string searchPattern, SearchOption searchOption)
    {
        S3Util.Log(_log, nameof(S3Directory) + "." + nameof(GetDirectories), true, path, searchPattern, searchOption);
        LogCreds();

        S3Util.ParseKey(path, out var prefix, out var bucket, out var directoryPath);
        directoryPath = S3Util.ToAmazonPath(directoryPath);
        bucket = string.IsNullOrEmpty(bucket) ? _defaultBucket : bucket;
        // The search pattern goes through the same path conversion as the directory.
        var pattern = S3Util.ToAmazonPath(searchPattern);
        var recursive = searchOption == SearchOption.AllDirectories;

        // Only DirectoryExists is asked here; it already falls back to path style on non-Forbidden
        // errors.
        if (!DirectoryExists(bucket, directoryPath)) throw new AmazonS3Exception("does not exist");

        // The trailing / makes every listed key relative to this folder.
        if (!string.IsNullOrEmpty(directoryPath) && !directoryPath.EndsWith("/")) directoryPath += "/";

        var directories = new List<string>();

        if (recursive)
            // Recursively list all directories
            directories = GetAllDirectoriesRecursive(bucket, directoryPath, pattern);
        else
            // List only top-level directories
            directories = GetDirectoriesTopLevel(bucket, directoryPath, pattern);

        // Entries are mapped to caller paths, stripped of one trailing separator, and sorted with
        // the default string comparer.
        return directories
            .Select(x => S3Util.S3InfoFullNameToPath(x, bucket, path))
            .Select(x => x.EndsWith("\\") || x.EndsWith("/") ? x.Substring(0, x.Length - 1) : x)
            .OrderBy(x => x)
            .ToArray();
    }

    /// <summary>
    /// With the / delimiter, S3 returns each direct subfolder once as a common prefix. For example,
    /// prefix a/ with keys a/b/1 and a/c/2 gives a/b/ and a/c/.
    /// </summary>
    private List<string> GetDirectoriesTopLevel(string bucket, string prefix, string searchPattern)
    {
        var directories = new List<string>();
        var request = new ListObjectsV2Request { BucketName = bucket, Prefix = prefix, Delimiter = "/" };

        ListObjectsV2Response response;
        try
        {
            response = _client.ListObjectsV2Async(request).GetAwaiter().GetResult();
        }
        catch (AmazonS3Exception)
        {
            response = _clientPathStyle.ListObjectsV2Async(request).GetAwaiter().GetResult();
        }
        response = AllPages(request, response);

        if (response.CommonPrefixes != null)
            foreach (var commonPrefix in response.CommonPrefixes)
            {
                // Trimming the slash and taking the file name yields the last segment, so a/b/
                // gives b, and b is what the pattern is matched against.
                var dirName = Path.GetFileName(commonPrefix.TrimEnd('/'));
                // Stored as bucket:\a\b\ with backslashes; GetDirectories strips the trailing
                // separator later.
                if (MatchesPattern(dirName, searchPattern)) directories.Add(bucket + ":\\" + commonPrefix.Replace('/', '\\'));
            }

        return directories;
    }

    /// <summary>
    /// Without a delimiter, every key under the prefix is listed, and folders are derived from key
    /// segments. Folders that have no marker object still appear.
    /// </summary>
    private List<string> GetAllDirectoriesRecursive(string bucket, string prefix, string searchPattern)
    {
        // A set is used because many keys share the same parent folders, and each folder must
        // appear once.
        var directories = new HashSet<string>();
        var request = new ListObjectsV2Request { BucketName = bucket, Prefix = prefix };

        ListObjectsV2Response response;
        try
        {
            response = _client.ListObjectsV2Async(request).GetAwaiter().GetResult();
        }
        catch (AmazonS3Exception)
        {
            response = _clientPathStyle.ListObjectsV2Async(request).GetAwaiter().GetResult();
        }
        response = AllPages(request, response);

        if (response.S3Objects == null) return new List<string>();

        foreach (var obj in response.S3Objects)
        {
            // For prefix a/ and key a/b/c/f.txt, the parts are b, c and f.txt. The loop then adds
            // a/b/ and a/b/c/.
            var relativePath = obj.Key.Substring(prefix.Length);
            var parts = relativePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            // A key equal to the prefix, which is the folder's own marker, has no parts and is
            // skipped, so the folder never lists itself.
            if (parts.Length > 0)
            {
                var dirKey = prefix;
                // The last segment is skipped. For a file it is the file name, and for a marker
                // key it is handled just below.
                for (var i = 0; i < parts.Length - 1; i++)
                {
                    dirKey += parts[i] + "/";
                    if (MatchesPattern(parts[i], searchPattern)) directories.Add(bucket + ":\\" + dirKey.Replace('/', '\\'));
                }

                // A marker such as a/b/c/ adds its own folder here, after the loop has already
                // added a/b/.
                if (obj.Key.EndsWith("/"))
                {
                    var dirName = Path.GetFileName(obj.Key.TrimEnd('/'));
                    if (MatchesPattern(dirName, searchPattern)) directories.Add(bucket + ":\\" + obj.Key.Replace('/', '\\'));
                }
            }
        }

        return directories.ToList();
    }

    /// <summary>
    /// Turns a wildcard pattern into an anchored, case-insensitive regex in which * matches any run
    /// of characters, ? matches one character, and everything else is literal. For example, *.txt
    /// becomes ^.*\.txt$, which matches A.TXT but not a.txt.bak.
    /// </summary>
    private bool MatchesPattern(string name, string pattern)
    {
        var regexPattern = "^" + System.Text.RegularExpressions.Regex.Escape(pattern)
            .Replace("\\*", ".*")
            .Replace("\\?", ".") + "$";
        return System.Text.RegularExpressions.Regex.IsMatch(name, regexPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    }

    /// <inheritdoc />
    public string[] GetFiles(string path)
    {
        return GetFiles(path, "*", SearchOption.TopDirectoryOnly);
    }

    /// <inheritdoc />
    public string[] GetFiles(string path, string searchPattern)
    {
        return GetFiles(path, searchPattern, SearchOption.TopDirectoryOnly);
    }

    /// <inheritdoc />
    public virtual string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
    {
        S3Util.Log(_log, nameof(S3Directory) + "." + nameof(GetFiles), true, path, searchPattern, searchOption);
        LogCreds();

        S3Util.ParseKey(path, out var prefix, out var bucket, out var directoryPath);
        directoryPath = S3Util.ToAmazonPath(directoryPath);
        bucket = string.IsNullOrEmpty(bucket) ? _defaultBucket : bucket;
        var pattern = S3Util.ToAmazonPath(searchPattern);
        var recursive = searchOption == SearchOption.AllDirectories;
        // The directory is switched to backslashes here and back to / for directoryPrefix, so the
        // S3 calls always see / separators. The pattern keeps the backslashes.
        directoryPath = directoryPath.Replace("/", "\\");
        pattern = pattern.Replace("/", "\\");
        var directoryPrefix = directoryPath.Replace("\\", "/");

        if (!DirectoryExists(bucket, directoryPrefix) && !DirectoryExistsPathStyle(bucket, directoryPrefix))
            throw new AmazonS3Exception("does not exist");

        if (!string.IsNullOrEmpty(directoryPrefix) && !directoryPrefix.EndsWith("/")) directoryPrefix += "/";

        var files = new List<string>();

        if (recursive)
            // Recursively list all files
            files = GetAllFilesRecursive(bucket, directoryPrefix, pattern);
        else
            // List only top-level files
            files = GetFilesTopLevel(bucket, directoryPrefix, pattern);

        // The result is not sorted here; it keeps the listing order, which S3 gives in ascending
        // key order.
        return files.Select(x => S3Util.S3InfoFullNameToPath(x, bucket, path)).ToArray();
    }

    /// <summary>
    /// Lists a single level with the / delimiter, so deeper keys come back as common prefixes and
    /// only direct files appear in S3Objects.
    /// </summary>
    private List<string> GetFilesTopLevel(string bucket, string prefix, string searchPattern)
    {
        var files = new List<string>();
        var request = new ListObjectsV2Request { BucketName = bucket, Prefix = prefix, Delimiter = "/" };

        ListObjectsV2Response response;
        try
        {
            response = _client.ListObjectsV2Async(request).GetAwaiter().GetResult();
        }
        catch (AmazonS3Exception)
        {
            response = _clientPathStyle.ListObjectsV2Async(request).GetAwaiter().GetResult();
        }
        response = AllPages(request, response);

        if (response.S3Objects == null) return new List<string>();

        foreach (var obj in response.S3Objects)
        {
            // Keys ending in / are folder markers, not files.
            if (!obj.Key.EndsWith("/"))
            {
                var relativePath = obj.Key.Substring(prefix.Length);
                // A relative path that still contains /, such as b/f.txt, lies deeper and is
                // skipped.
                if (!relativePath.Contains("/"))
                {
                    var fileName = Path.GetFileName(obj.Key);

                    // Backslashes left over from the GetFiles conversion are removed from the
                    // pattern before matching.
                    if (MatchesPattern(fileName, searchPattern.Replace("\\", "")))
                        files.Add(bucket + ":\\" + obj.Key.Replace('/', '\\'));
                }
            }
        }

        return files;
    }

    /// <summary>
    /// Returns every non-marker key under the prefix at any depth, matched on its file name only;
    /// for example, *.log matches a/b/x.log.
    /// </summary>
    private List<string> GetAllFilesRecursive(string bucket, string prefix, string searchPattern)
    {
        var files = new List<string>();
        var request = new ListObjectsV2Request { BucketName = bucket, Prefix = prefix };

        ListObjectsV2Response response;
        try
        {
            response = _client.ListObjectsV2Async(request).GetAwaiter().GetResult();
        }
        catch (AmazonS3Exception)
        {
            response = _clientPathStyle.ListObjectsV2Async(request).GetAwaiter().GetResult();
        }
        response = AllPages(request, response);

        if (response.S3Objects == null) return new List<string>();

        foreach (var obj in response.S3Objects)
            if (!obj.Key.EndsWith("/"))
            {
                var fileName = Path.GetFileName(obj.Key);

                if (MatchesPattern(fileName, searchPattern.Replace("\\", "")))
                    files.Add(bucket + ":\\" + obj.Key.Replace('/', '\\'));
            }

        return files;
    }

    /// <inheritdoc />
    public FileAttributes GetAttributes(string path)
    {
        // Both attribute calls always throw NotSupportedException.
        throw new NotSupportedException();
    }

    /// <inheritdoc />
    public void SetAttributes(string path, FileAttributes fileAttributes)
    {
        throw new NotSupportedException();
    }

    /// <inheritdoc />
    public virtual FsDirectoryInfo GetInfo(string path)
    {
        S3Util.Log(_log, nameof(S3Directory) + "." + nameof(GetInfo), true, path);
        LogCreds();

        S3Util.ParseKey(path, out var prefix, out var bucket, out var directoryPath);
        directoryPath = S3Util.ToAmazonPath(directoryPath);
        bucket = string.IsNullOrEmpty(bucket) ? _defaultBucket : bucket;

        if (!DirectoryExists(bucket, directoryPath) && !DirectoryExistsPathStyle(bucket, directoryPath))
            throw new AmazonS3Exception("does not exist");

        // For the bucket root, the creation time comes from the bucket list. If the bucket is not
        // listed or listing fails, the current UTC time is used instead.
        if (string.IsNullOrEmpty(directoryPath))
        {
            var created = DateTime.UtcNow;

            try
            {
                var bucketsResponse = _client.ListBucketsAsync().GetAwaiter().GetResult();
                var bucketInfo = bucketsResponse.Buckets.FirstOrDefault(b => b.BucketName == bucket);
                if (bucketInfo != null) created = bucketInfo.CreationDate ?? DateTime.UtcNow;
            }
            catch
            {
                /* use current time for buckets without creation info */
            }

            var rootInfo = new FsDirectoryInfo
            {
                CreationTimeUtc = created,
                FullName = bucket + ":\\"
            };
            return rootInfo;
        }
        else
        {
            if (!directoryPath.EndsWith("/")) directoryPath += "/";

            var createdTime = DateTime.UtcNow;
            // When a folder marker exists, its LastModified value serves as the creation time.
            var getRequest = new GetObjectMetadataRequest { BucketName = bucket, Key = directoryPath };
            try
            {
                var response = _client.GetObjectMetadataAsync(getRequest).GetAwaiter().GetResult();
                createdTime = response.LastModified ?? DateTime.UtcNow;
            }
            catch
            {
                // Without a marker, the newest LastModified among up to 100 keys under the folder
                // is used. Only _client is asked here, and any failure keeps the current time.
                var listRequest = new ListObjectsV2Request { BucketName = bucket, Prefix = directoryPath, MaxKeys = 100 };
                try
                {
                    var response = _client.ListObjectsV2Async(listRequest).GetAwaiter().GetResult();
                    if (response.S3Objects.Count > 0)
                    {
                        var latest = response.S3Objects.Max(obj => obj.LastModified);
                        createdTime = latest ?? DateTime.UtcNow;
                    }
                }
                catch
                {
                    /* keep createdTime as current UTC */
                }
            }

            // FullName is built in the same bucket:\key form as the listings, then mapped to the
            // caller's path.
            var info = new FsDirectoryInfo
            {
                CreationTimeUtc = createdTime,
                FullName = S3Util.S3InfoFullNameToPath(bucket + ":\\" + directoryPath.Replace('/', '\\'), bucket, path)
            };

            return info;
        }
    }

    /// <inheritdoc />
    public string GetRegion(string path)
    {
        S3Util.Log(_log, nameof(S3Directory) + "." + nameof(GetRegion), true, path);
        LogCreds();

        // Only the bucket is needed, so the prefix and key outputs are discarded.
        S3Util.ParseKey(path, out _, out string bucket, out _);
        bucket = string.IsNullOrEmpty(bucket) ? _defaultBucket : bucket;

        GetBucketLocationResponse response;
        // An S3 error retries on the path-style client. Any other error, or a second failure,
        // yields an empty string instead of throwing.
        try
        {
            response = _client.GetBucketLocationAsync(bucket).GetAwaiter().GetResult();
        }
        catch (AmazonS3Exception ex) when (ex.StatusCode != System.Net.HttpStatusCode.OK)
        {
            try
            {
                response = _clientPathStyle.GetBucketLocationAsync(bucket).GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        catch (Exception)
        {
            return string.Empty;
        }

        // S3 reports an empty location constraint for buckets in us-east-1, so an empty value is
        // mapped to that region.
        if (!string.IsNullOrWhiteSpace(response.Location.Value)) return response.Location.Value;

        return "us-east-1";
    }

    /// <inheritdoc />
    public List<string> GetBuckets(string initialPath)
    {
        // initialPath is only logged and plays no part in the bucket list.
        S3Util.Log(_log, nameof(S3Directory) + "." + nameof(GetBuckets), true, initialPath);
        LogCreds();

        ListBucketsResponse response;
        try
        {
            response = _client.ListBucketsAsync().GetAwaiter().GetResult();
        }
        catch (AmazonS3Exception ex) when (ex.StatusCode != System.Net.HttpStatusCode.OK)
        {
            // Only an AmazonS3Exception triggers the fallback; if the path-style call fails too,
            // its exception propagates.
            response = _clientPathStyle.ListBucketsAsync().GetAwaiter().GetResult();
        }

        return response.Buckets.Select(bucket => bucket.BucketName).ToList();
    }

    /// <inheritdoc />
    public void Credentials(S3Credential? credential, S3Configuration configuration = null)
    {
        // A null configuration keeps the current one, while the clients are always rebuilt from
        // the new credential.
        _credential = credential;
        if (configuration != null) _configuration = configuration;
        Initialize();
    }

    /// <summary>
    /// Builds both clients and fills the derived fields; when clients are injected, only the fields
    /// are copied.
    /// </summary>
    internal void Initialize(IAmazonS3? client = null, IAmazonS3? clientPathStyle = null)
    {
        // SDK v4 leaves an empty listing's collections null; the listings here expect empty ones.
        Amazon.AWSConfigs.InitializeCollections = true;

        // Supplying either client makes both fields take the given values, even if one of them is
        // null.
        if (client != null || clientPathStyle != null)
        {
            _client = client;
            _clientPathStyle = clientPathStyle;
            _defaultBucket = _credential.DefaultBucket;
            _readWriteTimeout = TimeSpan.FromMilliseconds(_configuration.ReadWriteTimeoutMs);
            _timeout = TimeSpan.FromMilliseconds(_configuration.TimeoutMs);
            return;
        }

        // No clients are built for the null credential or configuration types, or when exactly one
        // of the access key and secret key is set; in those cases both clients are set to null.
        if (_credential is NullS3Credential || _configuration is NullS3Configuration ||
            (!string.IsNullOrEmpty(_credential?.AccessKey) || !string.IsNullOrEmpty(_credential?.SecretKey)) &&
            (string.IsNullOrEmpty(_credential.AccessKey) || string.IsNullOrEmpty(_credential.SecretKey)))
        {
            _client = null;
            _clientPathStyle = null;
            return;
        }

        try
        {
            _defaultBucket = _credential.DefaultBucket;
            _readWriteTimeout = TimeSpan.FromMilliseconds(_configuration.ReadWriteTimeoutMs);
            _timeout = TimeSpan.FromMilliseconds(_configuration.TimeoutMs);
            // When both keys are set, the clients use them explicitly. When both are empty, the
            // clients are built with the SDK's default credential chain and default settings,
            // without ServiceUrl.
            if (!string.IsNullOrEmpty(_credential.AccessKey))
            {
                var conf = new AmazonS3Config
                {
                    ServiceURL = _configuration.ServiceUrl
                };
                var confPathStyle = new AmazonS3Config
                {
                    ServiceURL = _configuration.ServiceUrl,
                    ForcePathStyle = true
                };
                // For an empty ServiceUrl or an AWS URL, the main client keeps virtual-hosted
                // addressing; any other endpoint gets path style for both clients.
                if (string.IsNullOrWhiteSpace(_configuration.ServiceUrl) ||
                    _configuration.ServiceUrl.ToLower().Contains("amazonaws.com"))
                    _client = new AmazonS3Client(_credential.AccessKey, _credential.SecretKey, conf);
                else
                    _client = new AmazonS3Client(_credential.AccessKey, _credential.SecretKey, confPathStyle);

                _clientPathStyle = new AmazonS3Client(_credential.AccessKey, _credential.SecretKey,
                    confPathStyle);
            }
            else
            {
                _client = new AmazonS3Client();
                _clientPathStyle = new AmazonS3Client(new AmazonS3Config { ForcePathStyle = true });
            }
        }
        catch (Exception ex)
        {
            // Construction errors are logged and leave both clients null instead of throwing.
            _log?.Debug($"S3Directory problem creating s3 client '{ex.GetType().Name}' '{ex.Message}'");
            _client = null;
            _clientPathStyle = null;
        }
    }

    /// <summary>
    /// Only the last five characters of the access key, and none of the secret key, reach the log.
    /// </summary>
    internal void LogCreds()
    {
        _log?.Debug("AccessKey  : " + (string.IsNullOrEmpty(_credential.AccessKey) ? "<null>" : "xxxxx" + StringExtensions.TakeLast(_credential.AccessKey, 5)));

        _log?.Debug("SecretKey  : " + (string.IsNullOrEmpty(_credential.SecretKey) ? "<null>" : "xxxxx"));

        _log?.Debug("ServiceUrl : " + _configuration.ServiceUrl);

        // Called at the start of each public operation, this aborts that operation with a plain
        // Exception when no network is available.
        if (!NetworkInterface.GetIsNetworkAvailable())
            throw new Exception("will not process azure request, GetIsNetworkAvailable return false");
    }
}
