/*
 * Implements file operations over Google Cloud Storage through a StorageClient. Each supported
 * operation logs its call, splits the path with GoogleUtil.ParseKey into a bucket and key,
 * converts the key with GoogleUtil.ToGoogleFile, uses the default bucket when the path names none,
 * and then calls the client. Initialize builds the client and default bucket from a credential,
 * both at construction and again through Credentials, and leaves the client null when the
 * credential is absent or unusable. Failures in the supported operations reach callers as a
 * GoogleApiException wrapping the original exception. Reads hold whole objects in memory, and
 * writes upload at once or, through GoogleWriteStream, when the returned stream is disposed.
 */
namespace BrisaTec.Sys.Io.Cloud.Google
{
    using global::Google;
    using global::Google.Apis.Storage.v1.Data;
    using global::Google.Cloud.Storage.V1;
    using Framework;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// File Class for Google.
    /// </summary>
    /// <seealso cref="BrisaTec.Sys.Io.Cloud.Google.IGoogleFile" />
    public class GoogleFile : IGoogleFile, IFile
    {
        #region Private Fields

        /// <summary>
        /// Optional logger handed to every GoogleUtil.Log call; it is null when the constructor
        /// default is used.
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// Client shared by all instance operations; Initialize sets it to null when there is no
        /// usable credential, and operations called in that state end in a GoogleApiException.
        /// </summary>
        private StorageClient _client;

        /// <summary>
        /// Kept so that Credentials can reuse it when called without a configuration.
        /// </summary>
        private GoogleConfiguration _configuration;

        /// <summary>
        /// Used whenever a parsed path names no bucket; only a successful Initialize updates it, so
        /// a failed re-initialization keeps the previous value.
        /// </summary>
        private string _defaultBucket;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleFile" /> class.
        /// </summary>
        /// <param name="credential">The credential.</param>
        /// <param name="configuration">Configuration</param>
        /// <param name="log">Logger</param>
        public GoogleFile(GoogleCredential credential, GoogleConfiguration configuration, ILog log = null)
        {
            // Initialize assigns the configuration again; construction does not throw for a bad
            // credential, it only leaves the client null.
            _configuration = configuration;
            _log = log;
            Initialize(credential, configuration);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Copies the specified source file name.
        /// </summary>
        /// <param name="sourceFileName">The source file name.</param>
        /// <param name="destFileName">The dest file name.</param>
        /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
        public virtual void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            try
            {
                GoogleUtil.Log(_log, "GoogleFile.Copy", request: true, sourceFileName, destFileName, overwrite);

                // Source and destination are resolved separately, so a copy may cross buckets, and
                // each side falls back to the default bucket on its own.
                GoogleUtil.ParseKey(sourceFileName, out _, out var sourceBucket,
                    out var extractSourceKey);

                var sourceKey = GoogleUtil.ToGoogleFile(extractSourceKey);

                sourceBucket = string.IsNullOrEmpty(sourceBucket) ? _defaultBucket : sourceBucket;

                // Check Destination file for bucket and key.
                GoogleUtil.ParseKey(destFileName, out _, out var destinationBucket,
                    out var extractDestinationKey);

                var googleDestinationKey = GoogleUtil.ToGoogleFile(extractDestinationKey);

                destinationBucket = string.IsNullOrEmpty(destinationBucket) ? _defaultBucket : destinationBucket;

                // This IOException is caught by the outer handler, so callers receive it wrapped
                // in a GoogleApiException rather than as an IOException; Exists also makes its own
                // service call.
                if (!overwrite && Exists(destFileName))
                    throw new IOException("The destination file already exists and overwrite is false.");

                try
                {
                    // The copy is done by the storage service itself, so no object data passes
                    // through this process; the null options argument keeps the client's defaults.
                    _client.CopyObject(sourceBucket, sourceKey, destinationBucket, googleDestinationKey, null);
                }
                catch (ArgumentException ex)
                {
                    // Client ArgumentExceptions are tagged "argexception" and then wrapped again
                    // by the outer catch, so the original error sits two InnerException levels
                    // down; every method below nests the same way.
                    throw new GoogleApiException("", "argexception", ex);
                }
            }
            catch (Exception ex)
            {
                throw new GoogleApiException("", "exception", ex);
            }
        }

        /// <summary>
        /// Downloads the specified source file name.
        /// </summary>
        /// <param name="sourceFileName">The source file name.</param>
        /// <param name="destFileName">The dest file name.</param>
        /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
        /// <returns></returns>
        public virtual void Download(string sourceFileName, string destFileName, bool overwrite)
        {
            // Delegates to the static overload with this instance's logger, default bucket and
            // client.
            Download(sourceFileName, destFileName, overwrite, _log, _defaultBucket, _client);
        }

        /// <summary>
        /// Uploads the specified source file name.
        /// </summary>
        /// <param name="sourceFileName">The source file name.</param>
        /// <param name="destFileName">The dest file name.</param>
        /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
        /// <returns></returns>
        public virtual void Upload(string sourceFileName, string destFileName, bool overwrite)
        {
            try
            {
                GoogleUtil.Log(_log, "GoogleFile.Upload", request: false, sourceFileName, destFileName, overwrite);

                GoogleUtil.ParseKey(destFileName, out _, out var destinationBucket,
                    out var extractDestinationKey);

                var destinationKey = GoogleUtil.ToGoogleFile(extractDestinationKey);

                destinationBucket = string.IsNullOrEmpty(destinationBucket) ? _defaultBucket : destinationBucket;

                // With overwrite true no existence check is made and the upload replaces any
                // object stored under that key.
                if (!overwrite && Exists(destFileName))
                    throw new IOException("The destination file already exists and overwrite is false.");

                // The local file is opened read-only and stays open for the whole upload; a
                // missing file raises FileNotFoundException, which is wrapped like any other
                // failure.
                using (var stream = new FileStream(sourceFileName, FileMode.Open, FileAccess.Read))
                {
                    try
                    {
                        _client.UploadObject(destinationBucket, destinationKey, contentType: null, stream);
                    }
                    catch (ArgumentException ex)
                    {
                        throw new GoogleApiException("", "argexception", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new GoogleApiException("", "exception", ex);
            }
        }

        /// <summary>
        /// Creates the write file stream.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public virtual Stream CreateWriteFileStream(string path)
        {
            try
            {
                GoogleUtil.Log(_log, "GoogleFile.CreateWriteFileStream", request: false, path);

                GoogleUtil.ParseKey(path, out _, out var bucket, out var extractKey);

                var key = GoogleUtil.ToGoogleFile(extractKey);

                bucket = string.IsNullOrEmpty(bucket) ? _defaultBucket : bucket;

                // Nothing is sent yet: the returned stream buffers writes in memory and uploads to
                // this bucket and key only when disposed, so the caller must dispose it; no
                // overwrite check is made.
                return new GoogleWriteStream(_client, bucket, key, null);
            }
            catch (Exception ex)
            {
                throw new GoogleApiException("", "exception", ex);
            }
        }

        /// <summary>
        /// Opens the read file stream.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public virtual Stream OpenReadFileStream(string path)
        {
            try
            {
                GoogleUtil.Log(_log, "GoogleFile.OpenReadFileStream", request: true, path);

                GoogleUtil.ParseKey(path, out _, out var bucket, out var extractKey);

                var key = GoogleUtil.ToGoogleFile(extractKey);

                bucket = string.IsNullOrEmpty(bucket) ? _defaultBucket : bucket;

                // The whole object is downloaded into memory before returning, giving the caller a
                // seekable stream that it owns and should dispose.
                var stream = new MemoryStream();

                try
                {
                    _client.DownloadObject(bucket, key, stream);
                }
                catch (ArgumentException ex)
                {
                    throw new GoogleApiException("", "argexception", ex);
                }

                // The download leaves the position at the end, so it is rewound for the caller to
                // read from the first byte.
                stream.Position = 0;
                return stream;
            }
            catch (Exception ex)
            {
                throw new GoogleApiException("", "exception", ex);
            }
        }

        /// <summary>
        /// Checks whether or not the file exists.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public virtual bool Exists(string path)
        {
            try
            {
                GoogleUtil.Log(_log, "GoogleFile.Exists", request: true, path);

                GoogleUtil.ParseKey(path, out _, out var bucket, out var extractKey);

                var key = GoogleUtil.ToGoogleFile(extractKey);

                bucket = string.IsNullOrEmpty(bucket) ? _defaultBucket : bucket;

                IEnumerable<global::Google.Apis.Storage.v1.Data.Object> objects;

                try
                {
                    // The key is passed as a name prefix, so "a.txt" lists both "a.txt" and
                    // "a.txt.bak"; the exact-name filter below narrows this to the object itself.
                    objects = _client.ListObjects(bucket, key);
                }
                catch (ArgumentException ex)
                {
                    // An ArgumentException about the bucket argument is reported as the file not
                    // existing; any other ArgumentException is rethrown and then wrapped by the
                    // outer catch.
                    if (ex.ParamName == "bucket")
                    {
                        return false;
                    }

                    throw;
                }

                // Object names are unique within a bucket, so a count of one means the file exists
                // and zero means it does not.
                return objects.ToList().Where(x => x.Name == key).ToList().Count == 1;
            }
            catch (Exception ex)
            {
                throw new GoogleApiException("", "exception", ex);
            }
        }

        /// <summary>
        /// Deletes the specified file name.
        /// </summary>
        /// <param name="path">The file name.</param>
        /// <returns></returns>
        public virtual void Delete(string path)
        {
            try
            {
                GoogleUtil.Log(_log, "GoogleFile.Delete", request: false, path);

                GoogleUtil.ParseKey(path, out _, out var bucket, out var extractKey);

                var key = GoogleUtil.ToGoogleFile(extractKey);

                bucket = string.IsNullOrEmpty(bucket) ? _defaultBucket : bucket;

                try
                {
                    // No existence check is made first; any error the client raises here is
                    // wrapped like the rest.
                    _client.DeleteObject(bucket, key);
                }
                catch (ArgumentException ex)
                {
                    throw new GoogleApiException("", "argexception", ex);
                }
            }
            catch (Exception ex)
            {
                throw new GoogleApiException("", "exception", ex);
            }
        }

        /// <summary>
        /// Gets the attributes.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public FileAttributes GetAttributes(string fileName)
        {
            // Thrown outside any try block, so callers get NotSupportedException directly rather
            // than a GoogleApiException; SetAttributes behaves the same way.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sets the attributes.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="fileAttributes">The file attributes.</param>
        /// <returns></returns>
        public void SetAttributes(string fileName, FileAttributes fileAttributes)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the information.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public virtual FsFileInfo GetInfo(string fileName)
        {
            try
            {
                GoogleUtil.Log(_log, "GoogleFile.GetInfo", request: true, fileName);
                GoogleUtil.ParseKey(fileName, out _, out var bucket, out var extractKey);

                var key = GoogleUtil.ToGoogleFile(extractKey);
                
                bucket = string.IsNullOrEmpty(bucket) ? _defaultBucket : bucket;

                global::Google.Apis.Storage.v1.Data.Object o;

                try
                {
                    // Fetches the object's metadata only, not its content.
                    o = _client.GetObject(bucket, key);
                }
                catch (ArgumentException ex)
                {
                    throw new GoogleApiException("", "argexception", ex);
                }

                // Timestamps stay null when the service leaves them out, a missing size becomes 0
                // and the unsigned size is cast to long; FullName is rebuilt from the stored
                // object name in the same form as the fileName given.
                return new FsFileInfo
                {
                    CreationTimeUtc = o.TimeCreatedDateTimeOffset?.UtcDateTime,
                    LastWriteTimeUtc = o.UpdatedDateTimeOffset?.UtcDateTime,
                    FullName = GoogleUtil.WinPathToGooglePath(GoogleUtil.ToWinRelativePath(o.Name), fileName),
                    Length = (long)(o.Size ?? 0)
                };
            }
            catch (Exception e)
            {
                throw new GoogleApiException("", "exception", e);
            }
        }

        /// <summary>
        /// Reads all bytes.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public byte[] ReadAllBytes(string path)
        {
            try
            {
                GoogleUtil.Log(_log, "GoogleFile.ReadAllBytes", request: true, path);

                GoogleUtil.ParseKey(path, out _, out var bucket, out var extractKey);

                var key = GoogleUtil.ToGoogleFile(extractKey);

                bucket = string.IsNullOrEmpty(bucket) ? _defaultBucket : bucket;

                // The buffer is disposed on return, but ToArray hands back a separate copy of its
                // bytes.
                using (var stream = new MemoryStream())
                {
                    try
                    {
                        _client.DownloadObject(bucket, key, stream);
                    }
                    catch (ArgumentException ex)
                    {
                        throw new GoogleApiException("", "argexception", ex);
                    }

                    stream.Position = 0;
                    // ToArray copies the entire buffer whatever the Position, so the result is
                    // exactly the downloaded bytes.
                    return stream.ToArray();
                }
            }
            catch (Exception ex)
            {
                throw new GoogleApiException("", "exception", ex);
            }
        }

        /// <summary>
        /// Reads all text.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public string ReadAllText(string path)
        {
            return ReadAllText(path, Encoding.UTF8);
        }

        public virtual string ReadAllText(string path, Encoding encoding)
        {
            try
            {
                GoogleUtil.Log(_log, "GoogleFile.ReadAllText", request: true, path, encoding);

                GoogleUtil.ParseKey(path, out _, out var bucket, out var extractKey);

                var key = GoogleUtil.ToGoogleFile(extractKey);

                bucket = string.IsNullOrEmpty(bucket) ? _defaultBucket : bucket;

                using (var stream = new MemoryStream())
                {
                    try
                    {
                        _client.DownloadObject(bucket, key, stream);
                    }
                    catch (ArgumentException ex)
                    {
                        throw new GoogleApiException("", "argexception", ex);
                    }

                    // StreamReader reads from the current position, which the download left at the
                    // end, so the rewind is required here.
                    stream.Position = 0;

                    // This StreamReader constructor also detects a byte order mark, which then
                    // takes precedence over the encoding passed in.
                    using (var reader = new StreamReader(stream, encoding))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new GoogleApiException("", "exception", ex);
            }
        }

        /// <summary>
        /// Writes all bytes.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public void WriteAllBytes(string path, byte[] bytes)
        {
            try
            {
                // Only the placeholder "bytes" is logged, not the data itself.
                GoogleUtil.Log(_log, "GoogleFile.WriteAllText", request: false, path, "bytes");

                GoogleUtil.ParseKey(path, out _, out var bucket, out var extractKey);

                var key = GoogleUtil.ToGoogleFile(extractKey);

                bucket = string.IsNullOrEmpty(bucket) ? _defaultBucket : bucket;

                // Unlike Upload, no overwrite check is made; a null array fails when the
                // MemoryStream is built and is wrapped like other failures.
                using (var byteStream = new MemoryStream(bytes))
                {
                    try
                    {
                        _client.UploadObject(bucket, key, contentType: null, byteStream);
                    }
                    catch (ArgumentException ex)
                    {
                        throw new GoogleApiException("", "argexception", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new GoogleApiException("", "exception", ex);
            }
        }

        /// <summary>
        /// Writes all text.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="contents">The contents.</param>
        /// <returns></returns>
        public void WriteAllText(string path, string contents)
        {
            WriteAllText(path, contents, Encoding.UTF8);
        }

        /// <summary>
        /// Writes all text.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="contents">The contents.</param>
        /// <param name="encoding">The encoding.</param>
        /// <returns></returns>
        public virtual void WriteAllText(string path, string contents, Encoding encoding)
        {
            try
            {
                GoogleUtil.Log(_log, "GoogleFile.WriteAllText", request: false, path, "contents", encoding);

                GoogleUtil.ParseKey(path, out _, out var bucket, out var extractKey);

                var key = GoogleUtil.ToGoogleFile(extractKey);

                bucket = string.IsNullOrEmpty(bucket) ? _defaultBucket : bucket;

                // Encoding.GetBytes never emits a byte order mark, so the stored object holds only
                // the encoded text; null contents or a null encoding fail here and are wrapped.
                using (var memoryStream = new MemoryStream(encoding.GetBytes(contents)))
                {
                    try
                    {
                        _client.UploadObject(bucket, key, contentType: null, memoryStream);
                    }
                    catch (ArgumentException ex)
                    {
                        throw new GoogleApiException("", "argexception", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new GoogleApiException("", "exception", ex);
            }
        }

        /// <summary>
        ///     Benchmarks the upload.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="runs">The runs.</param>
        /// <param name="sizes">The sizes.</param>
        /// <returns></returns>
        public void BenchUpload(string path, int runs, string sizes)
        {
            // Benchmark and tuning operations are not supported and throw directly, without the
            // GoogleApiException wrapping.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Benchmarks the download.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="runs">The runs.</param>
        /// <param name="sizes">The sizes.</param>
        /// <returns></returns>
        public void BenchDownload(string path, int runs, string sizes)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Tunes the upload.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="runs">The runs.</param>
        /// <param name="fileSize">The size of the file.</param>
        /// <param name="concurrencies">The concurrencies.</param>
        /// <param name="transferSizes">The transfer sizes.</param>
        /// <returns></returns>
        public void TuneUpload(string path, int runs, int fileSize, string concurrencies, string transferSizes)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Tunes the download.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="runs">The runs.</param>
        /// <param name="fileSize">The size of the file.</param>
        /// <param name="concurrencies">The concurrencies.</param>
        /// <param name="transferSizes">The transfer sizes.</param>
        /// <returns></returns>
        public void TuneDownload(string path, int runs, int fileSize, string concurrencies,
            string transferSizes)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Configures the specified credential.
        /// </summary>
        /// <param name="credential">The credential.</param>
        /// <param name="configuration">Configuration</param>
        public void Credentials(GoogleCredential credential, GoogleConfiguration configuration = null)
        {
            // Rebuilds the client from the new credential, and a null configuration keeps the
            // current one; an unusable credential leaves the client null while the previous
            // default bucket stays.
            Initialize(credential, configuration ?? _configuration);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Static, so a caller can supply its own logger, default bucket and client; it resolves
        /// the source the same way as the instance methods and writes the object to a local file.
        /// </summary>
        internal static void Download(string sourceFileName, string destFileName, bool overwrite, ILog log,
            string defaultBucket, StorageClient client)
        {
            try
            {
                GoogleUtil.Log(log, "GoogleFile.Download", request: true, sourceFileName, destFileName,
                    overwrite);

                GoogleUtil.ParseKey(sourceFileName, out _, out var bucket, out var extractKey);

                var key = GoogleUtil.ToGoogleFile(extractKey);

                bucket = string.IsNullOrEmpty(bucket) ? defaultBucket : bucket;

                // Path.GetDirectoryName returns null for a root path, and the ?? turns that into
                // "" so it is handled like a bare file name.
                var directory = Path.GetDirectoryName(destFileName) ?? "";

                // The local target folder is created first so that opening the FileStream does not
                // fail on a missing directory. A bare file name has none: the working folder is used.
                if (directory != "" && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // With overwrite true, FileMode.Create truncates an existing local file; with
                // false, CreateNew throws an IOException if the file exists, and that is wrapped
                // like other failures.
                using (var stream = new FileStream(destFileName, overwrite ? FileMode.Create : FileMode.CreateNew))
                {
                    try
                    {
                        // The object is written straight into the local file stream rather than
                        // buffered in memory first.
                        client.DownloadObject(bucket, key, stream);
                    }
                    catch (ArgumentException ex)
                    {
                        throw new GoogleApiException("", "argexception", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new GoogleApiException("", "exception", ex);
            }
        }

        /// <summary>
        /// Parses the credential's JSON as a service-account credential, creates the client from it
        /// and takes the credential's default bucket.
        /// </summary>
        internal void Initialize(GoogleCredential credential, GoogleConfiguration configuration)
        {
            _configuration = configuration;

            // A NullGoogleCredential, a null credential or empty JSON leaves no client and returns
            // before the default bucket is touched.
            if (credential is NullGoogleCredential || string.IsNullOrEmpty(credential?.CredentialsJson))
            {
                _client = null;

                return;
            }

            try
            {
                var json = global::Google.Apis.Auth.OAuth2.CredentialFactory.FromJson<
                    global::Google.Apis.Auth.OAuth2.ServiceAccountCredential>(credential.CredentialsJson);

                var googleCredential = json.ToGoogleCredential();

                _client = StorageClient.Create(googleCredential);

                // Set only after the client has been created, so a parse or creation failure
                // leaves the earlier default bucket in place.
                _defaultBucket = credential.DefaultBucket;
            }
            catch
            {
                // Any parse or client-creation error is swallowed and leaves the client null; the
                // failure shows only when an operation is called later.
                _client = null;
            }
        }

        #endregion
    }
}
