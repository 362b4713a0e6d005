/*
 * Exposes S3 objects through a file-like API built on the AWS SDK, blocking on each async SDK call
 * until it finishes. Every operation first logs the call and the credentials, which also stops the
 * operation when no network is available. It then splits the path into bucket and key and uses the
 * credential's default bucket when the path names none. Each request goes to the main client first
 * and is repeated through a second client that forces path-style addressing when the first fails
 * with an S3 error. Initialize builds both clients, and Credentials rebuilds them. Stream writes
 * are buffered in a local temporary file and uploaded when the stream is disposed.
 */
using BrisaTec.Sys.Io.Cloud.Framework;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Nito.AsyncEx;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;


#pragma warning disable S125

namespace BrisaTec.Sys.Io.Cloud.AmazonS3
{
#pragma warning disable CRR0029
#pragma warning disable CS3001
#pragma warning disable CS3003
#pragma warning disable CS3008
#pragma warning disable CS8600
#pragma warning disable CS8602
#pragma warning disable CS8604


    /// <summary>
    /// Implements both IS3File and IFile over two SDK clients. Each instance's operations are bound
    /// to the credential and configuration given at construction or to the last call to
    /// Credentials.
    /// </summary>
    public class S3File : IS3File, IFile
    {
        #region Member Variables

        /// <summary>
        /// Optional logger. Each use goes through a null-conditional call, so a null logger turns
        /// logging off.
        /// </summary>
        readonly ILog _log;
        /// <summary>
        /// Main client, tried first by every operation. It stays null when Initialize rejects the
        /// credentials or fails to build a client.
        /// </summary>
        IAmazonS3 _client = null;
        /// <summary>
        /// Fallback client, used only after the main client throws an S3 error. When Initialize
        /// builds it, it always forces path-style addressing, so requests name the bucket in the
        /// URL path.
        /// </summary>
        IAmazonS3 _clientPathStyle = null;

        /// <summary>
        /// Supplies the service URL and the timeout values. Credentials replaces it only when a
        /// non-null configuration is passed.
        /// </summary>
        S3Configuration _configuration;
        /// <summary>
        /// Holds the access key, secret key and default bucket. LogCreds reads it, so it must be
        /// non-null by the time an operation runs.
        /// </summary>
        S3Credential _credential;
        /// <summary>
        /// Bucket used whenever a parsed path yields a null or empty bucket. It is copied from the
        /// credential each time Initialize assigns clients.
        /// </summary>
        string _defaultBucket;

        /// <summary>
        /// Holds the configured read/write timeout converted from milliseconds. For example, a
        /// value of 30000 becomes 30 seconds.
        /// </summary>
        TimeSpan _readWriteTimeout;
        TimeSpan _timeout;

        #endregion


        #region Constructor

        /// <summary>
        /// Stores the settings, then hands any injected clients to Initialize. When either injected
        /// client is non-null, both are used as given and no SDK client is built. Otherwise clients
        /// are built from the credential and configuration.
        /// </summary>
        [CLSCompliant(false)]
        public S3File(S3Credential credential, S3Configuration configuration, ILog log = null, IAmazonS3 client= null,
            IAmazonS3 clientPathStyle= null)
        {
            _credential = credential;
            _configuration = configuration;
            _log = log;
            Initialize(client, clientPathStyle);
            //exceptions in constructor may invalidate an IoC container
        }

        #endregion


        /// <summary>
        /// Copies an object inside S3 with a server-side CopyObject request, so no data passes
        /// through this process. Source and destination may be in different buckets.
        /// </summary>
        public virtual void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            S3Util.Log(_log, "S3File.Copy", true, sourceFileName, destFileName, overwrite);
            LogCreds();

            // The first output of ParseKey is discarded. Only the bucket and key parts are used.
            S3Util.ParseKey(sourceFileName, out _, out string sourceBucket, out string sourceKey);
            sourceKey = S3Util.ToAmazonPath(sourceKey);
            sourceBucket = string.IsNullOrEmpty(sourceBucket) ? _defaultBucket : sourceBucket;
            S3Util.ParseKey(destFileName, out _, out string destinationBucket, out string destinationKey);
            destinationKey = S3Util.ToAmazonPath(destinationKey);
            destinationBucket = string.IsNullOrEmpty(destinationBucket) ? _defaultBucket : destinationBucket;

            // A HEAD request through the metadata call detects an existing destination. If the
            // call succeeds, the object exists, and an IOException is thrown instead of copying. A
            // NotFound error lets the copy go ahead.
            if (!overwrite)
            {
                var metaDataRequest = new GetObjectMetadataRequest()
                {
                    BucketName = destinationBucket,
                    Key = destinationKey
                };

                try
                {
                    try
                    {
                        _ = _client.GetObjectMetadataAsync(metaDataRequest).GetAwaiter().GetResult();
                        // IOException is not an AmazonS3Exception, so none of the catch clauses
                        // below intercept it, and it reaches the caller.
                        throw new IOException("The destination file already exists and overwrite is false.");
                    }
                    catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
                    {
                        //file not found, do nothing
                    }
                    catch (AmazonS3Exception)
                    {
                        try
                        {
                            _ = _clientPathStyle.GetObjectMetadataAsync(metaDataRequest).GetAwaiter().GetResult();
                            throw new IOException("The destination file already exists and overwrite is false.");
                        }
                        catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
                        {
                            //file not found, do nothing
                        }
                    }
                }
                catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    //file not found, do nothing
                }
            }

            var copyObjectRequest = new CopyObjectRequest()
            {
                SourceBucket = sourceBucket,
                SourceKey = sourceKey,
                DestinationBucket = destinationBucket,
                DestinationKey = destinationKey
            };

            // If the main client fails with an S3 error, the same request object is sent again
            // through the path-style client. A second failure propagates.
            try
            {
                _client.CopyObjectAsync(copyObjectRequest).GetAwaiter().GetResult();
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode != HttpStatusCode.OK)
            {
                _clientPathStyle.CopyObjectAsync(copyObjectRequest).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Downloads an S3 object to a local file with the SDK's TransferUtility, falling back to
        /// the path-style client on an S3 error.
        /// </summary>
        public virtual void Download(string sourceFileName, string destFileName, bool overwrite)
        {
            S3Util.Log(_log, "S3File.Download", true, sourceFileName, destFileName, overwrite);
            LogCreds();

            S3Util.ParseKey(sourceFileName, out _, out string sourceBucket, out string sourceKey);
            sourceKey = S3Util.ToAmazonPath(sourceKey);
            sourceBucket = string.IsNullOrEmpty(sourceBucket) ? _defaultBucket : sourceBucket;

            // The overwrite check looks at the local destination before any network call. It
            // throws even when the S3 source does not exist.
            if (System.IO.File.Exists(destFileName) && !overwrite)
            {
                throw new System.IO.IOException("The destination file already exists and overwrite is false.");
            }

            // Missing parent folders are created. A bare file name such as "a.txt" has an empty
            // directory name, so nothing is created and the file goes to the working directory.
            var folder = Path.GetDirectoryName(destFileName);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            try
            {
                // The utility is disposed after each attempt, and the retry gets a new one built
                // on the other client.
                using (var utility = new TransferUtility(_client))
                {
                    utility.DownloadAsync(new TransferUtilityDownloadRequest()
                    {
                        BucketName = sourceBucket,
                        Key = sourceKey,
                        FilePath = destFileName
                    }).GetAwaiter().GetResult();
                }
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode != HttpStatusCode.OK)
            {
                using (var utility = new TransferUtility(_clientPathStyle))
                {
                    utility.DownloadAsync(new TransferUtilityDownloadRequest()
                    {
                        BucketName = sourceBucket,
                        Key = sourceKey,
                        FilePath = destFileName
                    }).GetAwaiter().GetResult();
                }
            }
        }

        /// <summary>
        /// Uploads a local file to S3 with TransferUtility. It follows the same existence check and
        /// path-style fallback as Copy, with the destination checked in S3 rather than on disk.
        /// </summary>
        public virtual void Upload(string sourceFileName, string destFileName, bool overwrite)
        {
            S3Util.Log(_log, "S3File.Upload", false, sourceFileName, destFileName, overwrite);
            LogCreds();

            S3Util.ParseKey(destFileName, out _, out string destinationBucket, out string destinationKey);
            destinationKey = S3Util.ToAmazonPath(destinationKey);
            destinationBucket = string.IsNullOrEmpty(destinationBucket) ? _defaultBucket : destinationBucket;

            // If overwrite is false, a destination that already exists makes the method throw
            // IOException before any upload starts. A NotFound result lets the upload continue,
            // and other S3 errors from the main client are checked again through the path-style
            // client.
            if (!overwrite)
            {
                var metaDataRequest = new GetObjectMetadataRequest()
                {
                    BucketName = destinationBucket,
                    Key = destinationKey
                };

                try
                {
                    try
                    {
                        _ = _client.GetObjectMetadataAsync(metaDataRequest).GetAwaiter().GetResult();
                        throw new IOException("The destination file already exists and overwrite is false.");
                    }
                    catch(AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
                    {
                        //file not found, do nothing
                    }
                    catch (AmazonS3Exception)
                    {
                        try
                        {
                            _ = _clientPathStyle.GetObjectMetadataAsync(metaDataRequest).GetAwaiter().GetResult();
                            throw new IOException("The destination file already exists and overwrite is false.");
                        }
                        catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
                        {
                            //file not found, do nothing
                        }
                    }
                }
                catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    //file not found, do nothing
                }
            }

            try
            {
                using (var utility = new TransferUtility(_client))
                {
                    utility.UploadAsync(new TransferUtilityUploadRequest()
                    {
                        BucketName = destinationBucket,
                        Key = destinationKey,
                        FilePath = sourceFileName
                    }).GetAwaiter().GetResult();
                }
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode != HttpStatusCode.OK)
            {
                using (var utility = new TransferUtility(_clientPathStyle))
                {
                    utility.UploadAsync(new TransferUtilityUploadRequest()
                    {
                        BucketName = destinationBucket,
                        Key = destinationKey,
                        FilePath = sourceFileName
                    }).GetAwaiter().GetResult();
                }
            }
        }

        /// <summary>
        /// Returns a writable stream whose content reaches S3 only when the stream is disposed.
        /// Nothing is uploaded if the caller never disposes it.
        /// </summary>
        public virtual Stream CreateWriteFileStream(string path)
        {
            S3Util.Log(_log, "S3File.CreateWriteFileStream", false, path);
            LogCreds();

            S3Util.ParseKey(path, out _, out string writeBucket, out string writeKey);
            writeKey = S3Util.ToAmazonPath(writeKey);
            writeBucket = string.IsNullOrEmpty(writeBucket) ? _defaultBucket : writeBucket;

            // Path.GetTempFileName creates a new empty temporary file and returns its path.
            // S3WriteStream opens that file, buffers writes in it, and deletes it on dispose.
            return new S3WriteStream(Path.GetTempFileName(), writeBucket, writeKey ,_client, _clientPathStyle);
        }

        /// <summary>
        /// Returns the live HTTP response stream of a GET request. The caller owns the stream and
        /// must dispose it to release the connection.
        /// </summary>
        public virtual Stream OpenReadFileStream(string path)
        {
            S3Util.Log(_log, "S3File.OpenReadFileStream", true, path);
            LogCreds();

            S3Util.ParseKey(path, out _, out string readBucket, out string readKey);
            readKey = S3Util.ToAmazonPath(readKey);
            readBucket = string.IsNullOrEmpty(readBucket) ? _defaultBucket : readBucket;

            var getObjectRequest = new GetObjectRequest() { BucketName = readBucket, Key = readKey };
            try
            {
                return _client.GetObjectAsync(getObjectRequest).GetAwaiter().GetResult().ResponseStream;
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode != HttpStatusCode.OK)
            {
                return _clientPathStyle.GetObjectAsync(getObjectRequest).GetAwaiter().GetResult().ResponseStream;
            }
        }

        /// <summary>
        /// Reports whether an object exists by sending a metadata request. It returns false for a
        /// null path or an empty key, without any network call.
        /// </summary>
        public virtual bool Exists(string path)
        {
            if (path == null)
            {
                return false;
            }

            S3Util.Log(_log, "S3File.Exists", true, path);
            LogCreds();

            S3Util.ParseKey(path, out _, out string existsBucket, out string existsKey);
            existsKey = S3Util.ToAmazonPath(existsKey);
            existsBucket = string.IsNullOrEmpty(existsBucket) ? _defaultBucket : existsBucket;

            // A path that parses to a bucket only, with an empty key, counts as not existing. No
            // request is sent.
            if (string.IsNullOrEmpty(existsKey))
            {
                return false;
            }
            var metaDataRequest = new GetObjectMetadataRequest()
            {
                BucketName = existsBucket,
                Key = existsKey
            };

            try
            {
                _ = _client.GetObjectMetadataAsync(metaDataRequest).GetAwaiter().GetResult();
                return true;
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }            
            catch (AmazonS3Exception)
            {
                try
                {
                    _ = _clientPathStyle.GetObjectMetadataAsync(metaDataRequest).GetAwaiter().GetResult();
                    return true;
                }
                catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Deletes an object. A null path returns at once, before logging or the network check.
        /// </summary>
        public virtual void Delete(string path)
        {
            if (path == null)
            {
                return;
            }

            S3Util.Log(_log, "S3File.Delete", false, path);
            LogCreds();

            S3Util.ParseKey(path, out _, out string deleteBucket, out string deleteKey);
            deleteKey = S3Util.ToAmazonPath(deleteKey);
            deleteBucket = string.IsNullOrEmpty(deleteBucket) ? _defaultBucket : deleteBucket;
            var deleteObjectRequest = new DeleteObjectRequest() { BucketName = deleteBucket, Key = deleteKey };

            try
            {
                _ = _client.DeleteObjectAsync(deleteObjectRequest).GetAwaiter().GetResult();
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode != HttpStatusCode.OK)
            {
                _ = _clientPathStyle.DeleteObjectAsync(deleteObjectRequest).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// File attributes have no S3 counterpart here. Both attribute methods always throw
        /// NotSupportedException.
        /// </summary>
        public FileAttributes GetAttributes(string fileName)
        {
            throw new NotSupportedException();
        }

        public void SetAttributes(string fileName, FileAttributes fileAttributes)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds file info from the object's metadata. Both the creation time and the last-write
        /// time take the single LastModified value, and the length is the content length.
        /// </summary>
        public virtual FsFileInfo GetInfo(string fileName)
        {
            S3Util.Log(_log, "S3File.GetInfo", true, fileName);
            LogCreds();

            S3Util.ParseKey(fileName, out _, out string infoBucket, out string infoKey);
            infoKey = S3Util.ToAmazonPath(infoKey);
            infoBucket = string.IsNullOrEmpty(infoBucket) ? _defaultBucket : infoBucket;
            var metaDataRequest = new GetObjectMetadataRequest()
            {
                BucketName = infoBucket,
                Key = infoKey
            };

            GetObjectMetadataResponse metaResponse;
            try
            {
                metaResponse = _client.GetObjectMetadataAsync(metaDataRequest).GetAwaiter().GetResult();
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode != HttpStatusCode.OK)
            {
                metaResponse = _clientPathStyle.GetObjectMetadataAsync(metaDataRequest).GetAwaiter().GetResult();
            }

            // The full name is built in a Windows-style form before S3Util converts it. For
            // example, bucket "b" and key "dir/a.txt" give "b:\dir\a.txt", which is passed
            // together with the bucket and the original file name.
            var result = new FsFileInfo
            {
                CreationTimeUtc = metaResponse.LastModified,
                LastWriteTimeUtc = metaResponse.LastModified,
                FullName = S3Util.S3InfoFullNameToPath(
                    infoBucket + @":\" + infoKey.Replace('/', '\\'),
                    infoBucket,
                    fileName),
                Length = metaResponse.ContentLength
            };

            return result;
        }

        /// <summary>
        /// Reads the whole object into memory. The response and the buffer are both disposed, so
        /// the connection is released after the copy.
        /// </summary>
        public byte[] ReadAllBytes(string path)
        {
            S3Util.Log(_log, "S3File.ReadAllBytes", true, path);
            LogCreds();

            S3Util.ParseKey(path, out _, out string readBucket, out string readKey);
            readKey = S3Util.ToAmazonPath(readKey);
            readBucket = string.IsNullOrEmpty(readBucket) ? _defaultBucket : readBucket;
            var getObjectRequest = new GetObjectRequest() { BucketName = readBucket, Key = readKey };

            GetObjectResponse getObjectResponse;
            try
            {
                getObjectResponse = _client.GetObjectAsync(getObjectRequest).GetAwaiter().GetResult();
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode != HttpStatusCode.OK)
            {
                getObjectResponse = _clientPathStyle.GetObjectAsync(getObjectRequest).GetAwaiter().GetResult();
            }

            using (getObjectResponse)
            using (var memoryStream = new MemoryStream())
            {
                getObjectResponse.ResponseStream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Uses UTF-8 as the default encoding.
        /// </summary>
        public string ReadAllText(string path)
        {
            return ReadAllText(path, Encoding.UTF8);
        }

        /// <summary>
        /// Reads the whole object as text. The StreamReader disposes the response stream when done,
        /// and because of this constructor overload a byte order mark in the data can override the
        /// given encoding.
        /// </summary>
        public virtual string ReadAllText(string path, System.Text.Encoding encoding)
        {
            S3Util.Log(_log, "S3File.ReadAllText", true, path, encoding);
            LogCreds();

            S3Util.ParseKey(path, out _, out string readBucket, out string readKey);
            readKey = S3Util.ToAmazonPath(readKey);
            readBucket = string.IsNullOrEmpty(readBucket) ? _defaultBucket : readBucket;

            var readRequest = new GetObjectRequest() { BucketName = readBucket, Key = readKey };
            GetObjectResponse readResponse;
            try
            {
                readResponse = _client.GetObjectAsync(readRequest).GetAwaiter().GetResult();
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode != HttpStatusCode.OK)
            {
                readResponse = _clientPathStyle.GetObjectAsync(readRequest).GetAwaiter().GetResult();
            }

            using (var reader = new StreamReader(readResponse.ResponseStream, encoding))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Uploads a byte array as the object's full content with a single PutObject request. A
        /// null array makes the MemoryStream constructor throw before any request is sent.
        /// </summary>
        public void WriteAllBytes(string path, byte[] bytes)
        {
            S3Util.Log(_log, "S3File.WriteAllBytes", false, path, "bytes");
            LogCreds();

            S3Util.ParseKey(path, out _, out string writeBucket, out string writeKey);
            writeKey = S3Util.ToAmazonPath(writeKey);
            writeBucket = string.IsNullOrEmpty(writeBucket) ? _defaultBucket : writeBucket;

            try
            {
                using (var ms = new MemoryStream(bytes))
                {
                    ms.Position = 0;
                    var writeRequest = new PutObjectRequest()
                    {
                        BucketName = writeBucket,
                        Key = writeKey,
                        InputStream = ms
                    };
                    _client.PutObjectAsync(writeRequest).GetAwaiter().GetResult();
                }
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode != HttpStatusCode.OK)
            {
                using (var ms = new MemoryStream(bytes))
                {
                    ms.Position = 0;
                    var writeRequest = new PutObjectRequest()
                    {
                        BucketName = writeBucket,
                        Key = writeKey,
                        InputStream = ms
                    };
                    _clientPathStyle.PutObjectAsync(writeRequest).GetAwaiter().GetResult();
                }
            }
        }

        /// <summary>
        /// Uses UTF-8 as the default encoding.
        /// </summary>
        public void WriteAllText(string path, string contents)
        {
            WriteAllText(path, contents, Encoding.UTF8);
        }

        /// <summary>
        /// Encodes the text and uploads it as the object's content. Encoding.GetBytes writes no
        /// byte order mark, so the stored object holds only the encoded characters.
        /// </summary>
        public virtual void WriteAllText(string path, string contents, System.Text.Encoding encoding)
        {
            S3Util.Log(_log, "S3File.WriteAllText", false, path, "contents", encoding);
            LogCreds();

            S3Util.ParseKey(path, out _, out string writeBucket, out string writeKey);
            writeKey = S3Util.ToAmazonPath(writeKey);
            writeBucket = string.IsNullOrEmpty(writeBucket) ? _defaultBucket : writeBucket;

            try
            {
                using (var ms = new MemoryStream(encoding.GetBytes(contents)))
                {
                    ms.Position = 0;
                    var writeRequest = new PutObjectRequest()
                    {
                        BucketName = writeBucket,
                        Key = writeKey,
                        InputStream = ms
                    };
                    _client.PutObjectAsync(writeRequest).GetAwaiter().GetResult();
                }
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode != HttpStatusCode.OK)
            {
                using (var ms = new MemoryStream(encoding.GetBytes(contents)))
                {
                    ms.Position = 0;
                    var writeRequest = new PutObjectRequest()
                    {
                        BucketName = writeBucket,
                        Key = writeKey,
                        InputStream = ms
                    };
                    _clientPathStyle.PutObjectAsync(writeRequest).GetAwaiter().GetResult();
                }
            }
        }

        /// <summary>
        /// The benchmark and tuning methods are not implemented for S3. Each of the four always
        /// throws NotSupportedException.
        /// </summary>
        public void BenchUpload(string path, int runs, string sizes)
        {
            throw new NotSupportedException();
        }

        public void BenchDownload(string path, int runs, string sizes)
        {
            throw new NotSupportedException();
        }

        public void TuneUpload(string path, int runs, int fileSize, string concurrencies, string transferSizes)
        {
            throw new NotSupportedException();
        }

        public void TuneDownload(string path, int runs, int fileSize, string concurrencies, string transferSizes)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Swaps in new credentials and, when given, a new configuration. It then rebuilds both SDK
        /// clients, replacing any clients injected at construction.
        /// </summary>
        public void Credentials(S3Credential credential, S3Configuration configuration = null)
        {
            _credential = credential;
            if (configuration != null)
            {
                _configuration = configuration;
            }
            Initialize();
        }

        //in its own method so moq can mock out the initialization of the internal amazon clients, making the constructor testable
        internal void Initialize(IAmazonS3 client = null, IAmazonS3 clientPathStyle = null)
        {
            // Injected clients win. Both fields are overwritten even if only one client was
            // passed, so the other becomes null, and no timeouts are computed.
            if (client != null || clientPathStyle != null)
            {
                _client = client;
                _clientPathStyle = clientPathStyle;
                _defaultBucket = _credential.DefaultBucket;
                return;
            }

            // Leaves both clients null for null-object settings, or when exactly one of the two
            // keys is set. For example, AccessKey "A" with an empty SecretKey is rejected here.
            // When both keys are empty, the method goes on to the role-based path.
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
                // A null configuration or credential that reaches this point throws here or below.
                // The catch then leaves both clients null.
                _readWriteTimeout = TimeSpan.FromMilliseconds(_configuration.ReadWriteTimeoutMs);
                _timeout = TimeSpan.FromMilliseconds(_configuration.TimeoutMs);

                // With no access key, both clients use the SDK's default credential and region
                // resolution. Only the fallback client forces path style.
                if (string.IsNullOrEmpty(_credential.AccessKey))
                {
                    //IAM role version
                    _client = new AmazonS3Client();
                    _clientPathStyle = new AmazonS3Client(
                        new AmazonS3Config() { ForcePathStyle = true }
                        );
                }
                else
                {
                    //creds version (will not work for chinese regions)
                    var config = new AmazonS3Config
                    {
                        ServiceURL = _configuration.ServiceUrl,
                    };

                    var configPathStyle = new AmazonS3Config
                    {
                        ServiceURL = _configuration.ServiceUrl,
                        ForcePathStyle = true
                    };

                    //For a custom provider (like DigitalOcean) we must use forced path style.
                    //AFAIK, only AWS supports subdomain-style URLs. In theory it is possible
                    //to try bucket-style first, then fall back to path style if bucket-style fails.
                    //Path style has always worked for AWS so just do it that way then.
                    if (string.IsNullOrWhiteSpace(_configuration.ServiceUrl) ||
                        _configuration.ServiceUrl.ToLower().Contains("amazonaws.com"))
                    {
                        _client = new AmazonS3Client(_credential.AccessKey, _credential.SecretKey, config);
                    }
                    else
                    {
                        _client = new AmazonS3Client(_credential.AccessKey, _credential.SecretKey, configPathStyle);
                    }

                    _clientPathStyle = new AmazonS3Client(_credential.AccessKey, _credential.SecretKey, configPathStyle);
                }

                // The default bucket is set only when client construction succeeded. On failure it
                // keeps its previous value.
                _defaultBucket = _credential.DefaultBucket;
            }
            catch (Exception ex)
            {
                // Construction errors are logged at debug level and swallowed, so the constructor
                // does not throw.
                _log?.Debug($"S3File problem creating s3 client '{ex.GetType().Name}' '{ex.Message}'");
                _client = null;
                _clientPathStyle = null;
            }

        }

        /// <summary>
        /// Logs masked credentials and the service URL, then throws if no network interface is
        /// available. Every logged operation calls this before parsing its path, so it fails fast
        /// when the machine is offline.
        /// </summary>
        internal void LogCreds()
        {
            // TakeLast is StringExtensions.TakeLast here, so the last five characters are logged.
            _log?.Debug("AccessKey  : " + (string.IsNullOrEmpty(_credential.AccessKey) ? "<null>" : "xxxxx" + _credential.AccessKey.TakeLast(5)));
            // The secret key is never logged. Only whether it is present shows, as a fixed mask or
            // "<null>".
            _log?.Debug("SecretKey  : " + (string.IsNullOrEmpty(_credential.SecretKey) ? "<null>" : "xxxxx"));
            _log?.Debug("ServiceUrl : " + _configuration.ServiceUrl);

            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                throw new Exception("will not process azure request, GetIsNetworkAvailable return false");
            }
        }
    }




    #region S3 Stream

    /// <summary>
    /// A FileStream on a local temporary file that uploads the file's full contents to a fixed
    /// bucket and key when disposed, and then deletes the file.
    /// </summary>
    internal class S3WriteStream : FileStream
    {

        #region Member Variables

        private readonly string _bucket;
        private readonly string _key;
        private readonly IAmazonS3 _client;
        private readonly IAmazonS3 _clientPathStyle;
        /// <summary>
        /// Ensures the upload runs at most once, even when Dispose is called repeatedly.
        /// </summary>
        private bool _disposed;

        #endregion


        #region Constructor

        /// <summary>
        /// Opens the file with FileMode.Create and read/write access. The existing temporary file
        /// is truncated, and the stream can be read back from the start for the upload.
        /// </summary>
        public S3WriteStream(string path, string bucket, string key, IAmazonS3 client, IAmazonS3 clientPathStyle) : base(path, FileMode.Create, FileAccess.ReadWrite)
        {
            _bucket = bucket;
            _key = key;
            _client = client;
            _clientPathStyle = clientPathStyle;
        }

        #endregion


        #region Dispose Pattern

        /// <summary>
        /// The upload happens only on an explicit Dispose, not from the finalizer path. The order
        /// is flush, rewind, upload, close, then delete the temporary file.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Flushing pushes buffered writes to the file, and rewinding makes the upload
                    // send the file from its first byte.
                    Flush();
                    Position = 0;

                    try
                    {
                        // AutoCloseStream is false so the SDK does not close this stream while it
                        // is still inside its own Dispose.
                        var request = new PutObjectRequest
                        {
                            InputStream = this,
                            BucketName = _bucket,
                            Key = _key,
                            AutoCloseStream = false
                        };
                        _client.PutObjectAsync(request).GetAwaiter().GetResult();
                    }
                    catch (AmazonS3Exception)
                    {
                        Position = 0;
                        var request = new PutObjectRequest
                        {
                            InputStream = this,
                            BucketName = _bucket,
                            Key = _key,
                            AutoCloseStream = false
                        };
                        _clientPathStyle.PutObjectAsync(request).GetAwaiter().GetResult();
                    }
                }
                _disposed = true;
            }

            // The base dispose releases the file handle before the delete below, so this stream's
            // own open handle cannot block the delete.
            base.Dispose(disposing);

            // Failures while deleting the temporary file are swallowed, so cleanup never raises an
            // error after a successful upload.
            try
            {
                if (File.Exists(Name))
                {
                    File.Delete(Name);
                }
            }
            catch { }
        }

        #endregion
    }


    #endregion
}
