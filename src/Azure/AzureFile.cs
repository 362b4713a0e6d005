using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;

namespace BrisaTec.Sys.Io.Cloud.Azure;

/// <summary>
/// implements IFile and IAzureFile interfaces for azure cloud.
/// their by mixin azure file methods.
/// </summary>
public class AzureFile : IAzureFile
{
    private readonly ILog _log;
    private AzureConfiguration _configuration;
    private AzureCredential _credential;
    private string _defaultContainer;

    /// <summary>
    /// constructor.
    /// </summary>
    /// <param name="credential">azure credentials</param>
    /// <param name="configuration">configuration</param>
    /// <param name="log">logging interface</param>
    public AzureFile(AzureCredential credential, AzureConfiguration configuration, ILog log = null)
    {
        // store off default container in internal container variable which will be updated when credentials get re-set.
        _credential = credential;
        _configuration = configuration;
        _log = log;
        // Keys without a container resolve to this default in every method.
        _defaultContainer = credential.DefaultContainer;
    }

    /// <summary>
    /// update credentials.
    /// </summary>
    /// <param name="credential">azure credentials</param>
    /// <param name="configuration">configuration</param>
    public void Credentials(AzureCredential credential, AzureConfiguration configuration = null)
    {
        _credential = credential;
        // A null configuration keeps the one already held, so only the credentials change.
        _configuration = configuration ?? _configuration;
        // The default container follows the new credentials, so later relative keys resolve
        // against the new container.
        _defaultContainer = credential.DefaultContainer;
    }

    /// <inheritdoc/>
    public virtual void Copy(string sourceFileName, string destFileName, bool overwrite)
    {
        // log
        AzureUtil.Log(_log, "AzureFile.Copy", true, sourceFileName, destFileName, overwrite);
        AzureUtil.LogCreds(_log, _credential, _configuration);

        // setup source..
        AzureUtil.ParseKey(sourceFileName, out _, out string sourceContainer, out string sourceBlobName);
        string sourceFileAzure = AzureUtil.ToAzureFile(sourceBlobName);
        // Missing source and destination containers each fall back to the default container on
        // their own.
        sourceContainer = string.IsNullOrEmpty(sourceContainer) ? _defaultContainer : sourceContainer;

        // epoch dest-info..
        AzureUtil.ParseKey(destFileName, out _, out string destContainer, out string destBlobName);
        string destFileAzure = AzureUtil.ToAzureFile(destBlobName);
        destContainer = string.IsNullOrEmpty(destContainer) ? _defaultContainer : destContainer;

        // run an async copy command on blobclients from the client..
        var connectionString = AzureUtil.BuildConnectionString(_credential, _configuration);
        var source = new BlobContainerClient(connectionString, sourceContainer).GetBlobClient(sourceFileAzure);
        var dest = new BlobContainerClient(connectionString, destContainer).GetBlobClient(destFileAzure);
        if (!overwrite && dest.Exists().Value)
            throw new IOException("The destination file already exists and overwrite is false.");
        // Only starts the copy on the service side and waits for that request to be accepted.
        dest.StartCopyFromUriAsync(source.Uri).Wait();
    }

    /// <inheritdoc/>
    public virtual void Download(string sourceFileName, string destFileName, bool overwrite)
    {
        // log..
        AzureUtil.Log(_log, "AzureFile.Download", true, sourceFileName, destFileName, overwrite);
        AzureUtil.LogCreds(_log, _credential, _configuration);

        // wrap static method..
        Download(sourceFileName, destFileName, overwrite, _defaultContainer, _credential, _configuration);
    }

    /// <summary>
    /// Static form so callers that hold credentials and configuration, but no instance, can
    /// download with the same container fallback and transfer settings.
    /// </summary>
    internal static void Download(string sourceFileName, string destFileName, bool overwrite, string defaultContainer,
        AzureCredential credential, AzureConfiguration configuration)
    {
        // our source..
        AzureUtil.ParseKey(sourceFileName, out _, out string container, out string blobName);
        string blobKey = AzureUtil.ToAzureFile(blobName);
        // An empty container in the key falls back to the default container, which always tracks
        // the most recently set credentials.
        container = string.IsNullOrEmpty(container) ? defaultContainer : container;
        var blobClient = new BlobContainerClient(AzureUtil.BuildConnectionString(credential, configuration), container)
            .GetBlobClient(blobKey);

        // ensure dirs present..
        string fileDir = Path.GetDirectoryName(destFileName) ?? "";
        // A bare file name yields an empty directory, and creating an empty path would throw, so
        // the directory is only made when a path part exists and is missing.
        if (!string.IsNullOrEmpty(fileDir) && !Directory.Exists(fileDir))
        {
            Directory.CreateDirectory(fileDir);
        }

        // our dest..
        using var stream = new FileStream(destFileName, overwrite ? FileMode.Create : FileMode.CreateNew,
            FileAccess.Write);

        // method way..
        var task = blobClient.DownloadToAsync(stream, new BlobDownloadToOptions
            {
                // no hash validation..
                TransferValidation = new DownloadTransferValidationOptions
                {
                    ChecksumAlgorithm = StorageChecksumAlgorithm.None
                },
                // we can now tweak the transfer options; because we can now be smart about any azure downloads..
                TransferOptions = new StorageTransferOptions
                {
                    MaximumConcurrency = configuration.MaximumConcurrency > 0
                        ? configuration.MaximumConcurrency
                        : null,
                    InitialTransferSize = configuration.InitialTransferSizeMb > 0
                        ? configuration.InitialTransferSizeMb * 1024 * 1024
                        : null,
                    MaximumTransferSize = configuration.MaximumTransferSizeMb > 0
                        ? configuration.MaximumTransferSizeMb * 1024 * 1024
                        : null
                }
            });
        try
        {
            // Blocks the caller until the whole download has been written into the file stream,
            // which must stay open until then because it is disposed when the method returns.
            task.Wait();
        }
        catch (AggregateException ex)
        {
            // Unwraps the single failure from the blocking wait so callers catch the storage
            // exception itself rather than an AggregateException; the wrapper is rethrown only
            // when it carries no inner exception.
            throw ex.InnerException ?? ex;
        }
    }

    /// <inheritdoc/>
    public virtual void Upload(string sourceFileName, string destFileName, bool overwrite)
    {
        // log..
        AzureUtil.Log(_log, "AzureFile.Upload", false, sourceFileName, destFileName, overwrite);
        AzureUtil.LogCreds(_log, _credential, _configuration);

        // epoch dest-info..
        AzureUtil.ParseKey(destFileName, out _, out string container, out string blobName);
        string blobKey = AzureUtil.ToAzureFile(blobName);
        container = string.IsNullOrEmpty(container) ? _defaultContainer : container;
        var blobClient = new BlobContainerClient(AzureUtil.BuildConnectionString(_credential, _configuration), container)
            .GetBlobClient(blobKey);
        if (!overwrite && blobClient.Exists().Value)
            throw new IOException("The destination file already exists and overwrite is false.");

        // run an async copy command on blobclients from the client..
        using var stream = new FileStream(sourceFileName, FileMode.Open, FileAccess.Read);

        // we can now tweak the transfer options; because we can now be smart about any azure uploads..
        var task = blobClient.UploadAsync(stream, new BlobUploadOptions
            {
                TransferValidation = new UploadTransferValidationOptions
                {
                    ChecksumAlgorithm = StorageChecksumAlgorithm.None
                },
                TransferOptions = new StorageTransferOptions
                {
                    MaximumConcurrency = _configuration.MaximumConcurrency > 0
                        ? _configuration.MaximumConcurrency
                        : null,
                    InitialTransferSize = _configuration.InitialTransferSizeMb > 0
                        ? _configuration.InitialTransferSizeMb * 1024 * 1024
                        : null,
                    MaximumTransferSize = _configuration.MaximumTransferSizeMb > 0
                        ? _configuration.MaximumTransferSizeMb * 1024 * 1024
                        : null
                },
            });
        try
        {
            // The source file stream must stay open until the upload finishes, so the wait happens
            // before the stream is disposed at the end of the method.
            task.Wait();
        }
        catch (AggregateException ex)
        {
            // Same unwrapping as the download, so an upload failure surfaces as the storage
            // exception.
            throw ex.InnerException ?? ex;
        }
    }

    /// <inheritdoc/>
    public virtual Stream CreateWriteFileStream(string path)
    {
        // log..
        AzureUtil.Log(_log, "AzureFile.CreateWriteFileStream", false, path);
        AzureUtil.LogCreds(_log, _credential, _configuration);

        // epoch file info..
        AzureUtil.ParseKey(path, out _, out string container, out string blobName);
        string blobKey = AzureUtil.ToAzureFile(blobName);
        string connectionString = AzureUtil.BuildConnectionString(_credential, _configuration);
        container = string.IsNullOrEmpty(container) ? _defaultContainer : container;
        var blob = new BlobContainerClient(connectionString, container)
            .GetBlobClient(blobKey);
        // Nothing is sent at this point; the returned stream owns the blob client and does all
        // writing itself.
        return new AzureWriteStream(blob, StorageChecksumAlgorithm.None);
    }

    /// <inheritdoc/>
    public virtual Stream OpenReadFileStream(string path)
    {
        // log..
        AzureUtil.Log(_log, "AzureFile.OpenReadFileStream", true, path);
        AzureUtil.LogCreds(_log, _credential, _configuration);

        // epoch file info..
        AzureUtil.ParseKey(path, out _, out string container, out string blobName);
        string blobKey = AzureUtil.ToAzureFile(blobName);
        string connectionString = AzureUtil.BuildConnectionString(_credential, _configuration);
        container = string.IsNullOrEmpty(container) ? _defaultContainer : container;

        // stream it..
        var blob = new BlobContainerClient(connectionString, container)
            .GetBlobClient(blobKey);
        // Passing false means the read stream does not pin the blob version, so changes to the
        // blob while reading are not guarded against.
        var blobOptions = new BlobOpenReadOptions(false)
        {
            // no hash validation..
            TransferValidation = new DownloadTransferValidationOptions
            {
                ChecksumAlgorithm = StorageChecksumAlgorithm.None
            }
        };
        // The returned stream reads lazily from the blob; the caller owns it and must dispose it.
        return blob.OpenRead(blobOptions);
    }

    /// <inheritdoc/>
    public virtual bool Exists(string path)
    {
        // log..
        AzureUtil.Log(_log, "AzureFile.Exists", true, path);
        AzureUtil.LogCreds(_log, _credential, _configuration);

        // epoch file info..
        AzureUtil.ParseKey(path, out _, out string container, out string blobName);
        string blobKey = AzureUtil.ToAzureFile(blobName);
        // An empty blob name means the path pointed at a container or folder, which holds no blob
        // of its own, so it is reported as not existing without calling the service.
        if (string.IsNullOrEmpty(blobKey)) // <= directory is a null blob in azure.
            return false;
        string connectionString = AzureUtil.BuildConnectionString(_credential, _configuration);
        container = string.IsNullOrEmpty(container) ? _defaultContainer : container;

        // look..
        var filtered = new BlobContainerClient(connectionString, container)
            .GetBlobs(BlobTraits.None, BlobStates.None, blobKey); // <= prefix listing; exact name checked below.
        try
        {
            // The listing matches by prefix, so a key such as "a/b" would also return "a/bc"; only
            // an exact name match counts as existing.
            return filtered.Count(x => x.Name == blobKey) > 0;
        }
        catch (global::Azure.RequestFailedException ex)
        {
            // azure throws errors if blob or container paths included a dir that juse does not exist.
            // so what we will do is imitate not throwing if we find this error code and instead return false..
            if (ex.Status == 400)
            {
                // A status of 400 is treated as "not found" so that probing a path under a folder
                // that does not exist reads as false instead of failing the caller.
                return false;
            }
            else
            {
                // otherwise our error is fatal..
                throw;
            }
        }
    }

    /// <inheritdoc/>
    public virtual void Delete(string path)
    {
        // log..
        AzureUtil.Log(_log, "AzureFile.Delete", false, path);
        AzureUtil.LogCreds(_log, _credential, _configuration);

        // epoch file info..
        AzureUtil.ParseKey(path, out _, out string container, out string blobName);
        string blobKey = AzureUtil.ToAzureFile(blobName);
        string connectionString = AzureUtil.BuildConnectionString(_credential, _configuration);
        container = string.IsNullOrEmpty(container) ? _defaultContainer : container;

        // look..
        var blobClient = new BlobContainerClient(connectionString, container)
            .GetBlobClient(blobKey);

        // delete..
        blobClient.Delete();
    }

    /// <summary>
    /// get file attributes
    ///    NOT SUPPORTED !!
    /// </summary>
    public FileAttributes GetAttributes(string fileName)
    {
        // not supported..
        throw new NotSupportedException();
    }

    /// <summary>
    /// set file attributes
    ///    NOT SUPPORTED !!
    /// </summary>
    public void SetAttributes(string fileName, FileAttributes fileAttributes)
    {
        // not supported..
        throw new NotSupportedException();
    }

    /// <summary>
    /// get file info
    /// </summary>
    /// <param name="fileName">filepath</param>
    /// <returns>file info</returns>
    public virtual FsFileInfo GetInfo(string fileName)
    {
        // log..
        AzureUtil.Log(_log, "AzureFile.GetInfo", true, fileName);
        AzureUtil.LogCreds(_log, _credential, _configuration);

        // epoch file info..
        AzureUtil.ParseKey(fileName, out _, out string container, out string blobName);
        string blobKey = AzureUtil.ToAzureFile(blobName);
        string connectionString = AzureUtil.BuildConnectionString(_credential, _configuration);
        container = string.IsNullOrEmpty(container) ? _defaultContainer : container;

        // grab..
        var blobClient = new BlobContainerClient(connectionString, container)
            .GetBlobClient(blobKey);
        // Throws if the blob does not exist, since properties are fetched straight from the
        // service.
        var props = blobClient.GetProperties().Value;

        // build thier file object..
        return new FsFileInfo
        {
            CreationTimeUtc = props.CreatedOn.UtcDateTime,
            LastWriteTimeUtc = props.LastModified.UtcDateTime,
            FullName = AzureUtil.WinPathToAzurePath(AzureUtil.ToWinRelativePath(blobClient.Name), fileName),
            Length = props.ContentLength
        };
    }

    /// <summary>
    /// read all bytes from a file.
    /// </summary>
    /// <param name="path">file path</param>
    /// <returns>bytes</returns>
    public byte[] ReadAllBytes(string path)
    {
        // log..
        AzureUtil.Log(_log, "AzureFile.ReadAllBytes", true, path);
        AzureUtil.LogCreds(_log, _credential, _configuration);

        // epoch file info..
        AzureUtil.ParseKey(path, out _, out string container, out string blobName);
        string blobKey = AzureUtil.ToAzureFile(blobName);
        string connectionString = AzureUtil.BuildConnectionString(_credential, _configuration);
        container = string.IsNullOrEmpty(container) ? _defaultContainer : container;

        // grab..
        var blobClient = new BlobContainerClient(connectionString, container)
            .GetBlobClient(blobKey);

        // read to memory..
        using var stream = new MemoryStream();
        // method way..
        var task = blobClient.DownloadToAsync(stream, new BlobDownloadToOptions
            {
                // no hash validation..
                TransferValidation = new DownloadTransferValidationOptions
                {
                    ChecksumAlgorithm = StorageChecksumAlgorithm.None
                },
                // we can now tweak the transfer options; because we can now be smart about any azure downloads..
                TransferOptions = new StorageTransferOptions
                {
                    MaximumConcurrency = _configuration.MaximumConcurrency > 0
                        ? _configuration.MaximumConcurrency
                        : null,
                    InitialTransferSize = _configuration.InitialTransferSizeMb > 0
                        ? _configuration.InitialTransferSizeMb * 1024 * 1024
                        : null,
                    MaximumTransferSize = _configuration.MaximumTransferSizeMb > 0
                        ? _configuration.MaximumTransferSizeMb * 1024 * 1024
                        : null
                }
            });
        try
        {
            task.Wait();
        }
        catch (AggregateException ex)
        {
            throw ex.InnerException ?? ex;
        }
        // The memory stream holds the whole blob, so large blobs are held fully in memory; ToArray
        // copies all bytes regardless of position.
        stream.Position = 0;

        // done..
        return stream.ToArray();
    }

    /// <summary>
    /// read all text from a file using utf8 encoding.
    /// </summary>
    /// <param name="path">file path</param>
    /// <returns>text</returns>
    public string ReadAllText(string path) => ReadAllText(path, Encoding.UTF8);

    /// <summary>
    /// read all text from a file.
    /// </summary>
    /// <param name="path">file path</param>
    /// <param name="encoding">encoding</param>
    /// <returns>text</returns>
    public virtual string ReadAllText(string path, Encoding encoding)
    {
        // log..
        AzureUtil.Log(_log, "AzureFile.ReadAllText", true, path);
        AzureUtil.LogCreds(_log, _credential, _configuration);

        // epoch file info..
        AzureUtil.ParseKey(path, out _, out string container, out string blobName);
        string blobKey = AzureUtil.ToAzureFile(blobName);
        string connectionString = AzureUtil.BuildConnectionString(_credential, _configuration);
        container = string.IsNullOrEmpty(container) ? _defaultContainer : container;

        // grab..
        var blobClient = new BlobContainerClient(connectionString, container)
            .GetBlobClient(blobKey);

        // read to memory..
        using var stream = new MemoryStream();
        var task = blobClient.DownloadToAsync(stream, new BlobDownloadToOptions
            {
                // no hash validation..
                TransferValidation = new DownloadTransferValidationOptions
                {
                    ChecksumAlgorithm = StorageChecksumAlgorithm.None
                },
                // we can now tweak the transfer options; because we can now be smart about any azure downloads..
                TransferOptions = new StorageTransferOptions
                {
                    MaximumConcurrency = _configuration.MaximumConcurrency > 0
                        ? _configuration.MaximumConcurrency
                        : null,
                    InitialTransferSize = _configuration.InitialTransferSizeMb > 0
                        ? _configuration.InitialTransferSizeMb * 1024 * 1024
                        : null,
                    MaximumTransferSize = _configuration.MaximumTransferSizeMb > 0
                        ? _configuration.MaximumTransferSizeMb * 1024 * 1024
                        : null
                }
            });
        try
        {
            task.Wait();
        }
        catch (AggregateException ex)
        {
            throw ex.InnerException ?? ex;
        }
        // The download leaves the position at the end, so it must be rewound or the reader would
        // return an empty string.
        stream.Position = 0;
        // The reader honours a byte order mark in the data over the given encoding when one is
        // present.
        using var reader = new StreamReader(stream, encoding);

        // done..
        return reader.ReadToEnd();
    }

    /// <summary>
    /// write all bytes to a file.
    /// </summary>
    /// <param name="path">file path</param>
    /// <param name="bytes">bytes</param>
    public void WriteAllBytes(string path, byte[] bytes)
    {
        // log..
        AzureUtil.Log(_log, "AzureFile.WriteAllText", false, path);
        AzureUtil.LogCreds(_log, _credential, _configuration);

        // wrap static..
        WriteAllBytes(path, bytes, _defaultContainer, _credential, _configuration);
    }

    /// <summary>
    /// Static form used by the instance method and by WriteAllText, so all text and byte writes
    /// share one upload path and the same transfer settings.
    /// </summary>
    internal static void WriteAllBytes(string path, byte[] bytes, string defaultContainer, AzureCredential credential,
        AzureConfiguration configuration)
    {
        // epoch file info..
        AzureUtil.ParseKey(path, out _, out string container, out string blobName);
        string blobKey = AzureUtil.ToAzureFile(blobName);
        string connectionString = AzureUtil.BuildConnectionString(credential, configuration);
        container = string.IsNullOrEmpty(container) ? defaultContainer : container;

        // open the blobclient..
        var blobClient = new BlobContainerClient(connectionString, container)
            .GetBlobClient(blobKey);

        // upload..
        var task = blobClient.UploadAsync(new BinaryData(bytes), new BlobUploadOptions
            {
                TransferValidation = new UploadTransferValidationOptions
                {
                    ChecksumAlgorithm = StorageChecksumAlgorithm.None
                },
                TransferOptions = new StorageTransferOptions
                {
                    MaximumConcurrency = configuration.MaximumConcurrency > 0
                        ? configuration.MaximumConcurrency
                        : null,
                    InitialTransferSize = configuration.InitialTransferSizeMb > 0
                        ? configuration.InitialTransferSizeMb * 1024 * 1024
                        : null,
                    MaximumTransferSize = configuration.MaximumTransferSizeMb > 0
                        ? configuration.MaximumTransferSizeMb * 1024 * 1024
                        : null
                }
            });
        try
        {
            task.Wait();
        }
        catch (AggregateException ex)
        {
            // Unwraps the failure so callers see the storage exception rather than an
            // AggregateException.
            throw ex.InnerException ?? ex;
        }
    }

    /// <summary>
    /// Encodes the text first and reuses the byte upload, so the blob holds exactly the encoded
    /// bytes.
    /// </summary>
    internal static void WriteAllText(string path, string contents, Encoding encoding, string defaultContainer,
        AzureCredential credential, AzureConfiguration configuration)
    {
        // we'll just wrap the byte version..
        WriteAllBytes(path, encoding.GetBytes(contents), defaultContainer, credential, configuration);
    }

    /// <summary>
    /// write all text to a file.
    /// </summary>
    /// <param name="path">file path</param>
    /// <param name="contents">text</param>
    public void WriteAllText(string path, string contents)
    {
        // Plain text writes always use UTF8.
        WriteAllText(path, contents, Encoding.UTF8);
    }

    /// <summary>
    /// write all text to a file.
    /// </summary>
    /// <param name="path">file path</param>
    /// <param name="contents">text</param>
    /// <param name="encoding">encoding</param>
    public virtual void WriteAllText(string path, string contents, Encoding encoding)
    {
        // Goes through the instance byte writer, so the write is logged and uses the default
        // container and current credentials.
        this.WriteAllBytes(path, encoding.GetBytes(contents));
    }

    /// <summary>
    /// bench upload method for benching with run faster..
    ///    uses _Console_ for output..
    /// </summary>
    /// <param name="path">source file path</param>
    /// <param name="runs">number of uploads to bench each setting on</param>
    /// <param name="sizes">file sizes to test</param>
    public void BenchUpload(string path, int runs, string sizes)
    {
        // not supported..
        throw new NotSupportedException();
    }

    /// <summary>
    /// bench download method for benching with run faster..
    ///    uses _Console_ for output..
    /// </summary>
    /// <param name="path">source file path</param>
    /// <param name="runs">number of uploads to bench each setting on</param>
    /// <param name="sizes">file sizes to test</param>
    public void BenchDownload(string path, int runs, string sizes)
    {
        // not supported..
        throw new NotSupportedException();
    }

    /// <summary>
    /// tune upload method for tuning with run faster..
    ///    uses _Console_ for output..
    /// </summary>
    /// <param name="path">source file path</param>
    /// <param name="runs">number of uploads to tune each setting on</param>
    /// <param name="fileSize">file size to test</param>
    /// <param name="concurrencies">concurrencies to test</param>
    /// <param name="transferSizes">transfer sizes to test</param>
    public void TuneUpload(string path, int runs, int fileSize, string concurrencies, string transferSizes)
    {
        // normalize..
        if (string.IsNullOrEmpty(concurrencies))
            concurrencies = "1,2,4,8,16,32";
        if (string.IsNullOrEmpty(transferSizes))
            transferSizes = "1,2,4,8,16,32";
        if (runs <= 0)
            runs = 3;
        if (fileSize <= 0)
            fileSize = 64;

        // process variables..
        var concurrenciesList = concurrencies.Split(',').Select(int.Parse).ToList();
        var transferSizesList = transferSizes.Split(',').Select(int.Parse).ToList();

        // create a temp file..
        Console.WriteLine("");
        Console.WriteLine($@"*** creating test file ***");
        Console.WriteLine("");
        var timer = Stopwatch.StartNew();
        var genTimer = Stopwatch.StartNew();
        // The temp folder is named after the runtime type and is wiped first, so a previous run
        // leaves no stale test file.
        string tempDir = Path.Combine("c:\\windows\\temp", GetType().Name);
        if (Directory.Exists(tempDir))
            Directory.Delete(tempDir, true);
        Directory.CreateDirectory(tempDir);
        string tempFileName = Path.Combine(tempDir, $"temp_{fileSize}.txt");
        // The remote test file reuses the local file name under the given path, so each run writes
        // the same blob.
        string tempAzureFile = CPath.Combine(path, CPath.GetFileName(tempFileName));
        BrisaTec.Sys.Io.Cloud.Cloud.CloudFile.GenerateRandomFile(tempFileName, fileSize);
        genTimer.Stop();

        // loop through each concurrency and transfer size..
        var result = new List<TuneResult>();

        // defaults..
        Console.WriteLine("");
        Console.WriteLine($@"*** testing defaults ***");
        Console.WriteLine("");
        // Setting all three values to -1 makes every transfer option null, so the first row
        // measures the library defaults.
        _configuration.MaximumConcurrency = -1;
        _configuration.InitialTransferSizeMb = -1;
        _configuration.MaximumTransferSizeMb = -1;
        var singleRes = new TuneResult
        {
            Concurrency = -1,
            TransferSize = -1
        };

        // store it off..
        result.Add(singleRes);
        // The remote file is removed before each run so each timing covers a fresh upload.
        for (int run = 0; run < runs; run++)
        {
            // remove file if remote exists..
            if (Exists(tempAzureFile))
                Delete(tempAzureFile);

            // upload and record duration..
            var subTimer = Stopwatch.StartNew();
            Upload(tempFileName, tempAzureFile, true);
            subTimer.Stop();
            // Timings are whole milliseconds per run; the average of, say, 120, 100 and 110 is
            // 110.
            singleRes.Durations.Add(subTimer.ElapsedMilliseconds);
        }

        // avg..
        singleRes.Average = singleRes.Durations.Average();
        double singleAverage = singleRes.Average;

        // loop..
        foreach (int concurrency in concurrenciesList)
        {
            // The tuning changes the shared configuration, so every later transfer by this
            // instance keeps the last settings tried.
            _configuration.MaximumConcurrency = concurrency;
            foreach (int transferSize in transferSizesList)
            {
                // Initial and maximum transfer size are tuned together, so each pair in the grid
                // uses one size for both; the grid has concurrency count times size count rows, 36
                // with the built in lists.
                _configuration.InitialTransferSizeMb = transferSize;
                _configuration.MaximumTransferSizeMb = transferSize;

                // get it..
                var thisRes = new TuneResult
                {
                    Concurrency = concurrency,
                    TransferSize = transferSize
                };

                // store it off..
                result.Add(thisRes);
                Console.WriteLine("");
                Console.WriteLine($@"*** testing concurrency {concurrency} transfersize {transferSize} ***");
                Console.WriteLine("");
                for (int run = 0; run < runs; run++)
                {
                    // remove file if remote exists..
                    if (Exists(tempAzureFile))
                        Delete(tempAzureFile);

                    // upload and record duration..
                    var subTimer = Stopwatch.StartNew();
                    Upload(tempFileName, tempAzureFile, true);
                    subTimer.Stop();
                    thisRes.Durations.Add(subTimer.ElapsedMilliseconds);
                }

                // avg..
                thisRes.Average = thisRes.Durations.Average();
            }
        }

        // clean up..
        Console.WriteLine("");
        Console.WriteLine($@"*** cleaning up ***");
        Console.WriteLine("");
        if (Directory.Exists(tempDir))
            Directory.Delete(tempDir, true);
        if (Exists(tempAzureFile))
            Delete(tempAzureFile);

        // report..
        timer.Stop();
        var report = new StringBuilder();
        report.AppendLine("");
        report.AppendLine(@"---------------------------------------------------------------------------");
        report.AppendLine($"Report - Tune Upload");
        report.AppendLine($"path          : {path}");
        report.AppendLine($"runs          : {runs}");
        report.AppendLine($"fileSize      : {fileSize}");
        report.AppendLine($"concurrencies : {concurrencies}");
        report.AppendLine($"transferSizes : {transferSizes}");
        report.AppendLine($"FileGen       : {BrisaTec.Sys.Io.Cloud.Cloud.CloudFile.FormatTime(genTimer.ElapsedMilliseconds)}");
        report.AppendLine($"Total         : {BrisaTec.Sys.Io.Cloud.Cloud.CloudFile.FormatTime(timer.ElapsedMilliseconds)}");
        report.AppendLine("");

        // append result strings..
        foreach (var res in result)
        {
            report.AppendLine(
                $"Concurrency: {res.Concurrency} TransferSize: {res.TransferSize} Average: {BrisaTec.Sys.Io.Cloud.Cloud.CloudFile.FormatTime(res.Average)}");
            report.AppendLine(
                $"   runs: {string.Join(",", res.Durations.Select(BrisaTec.Sys.Io.Cloud.Cloud.CloudFile.FormatTime))}");
        }

        // find min-average..
        double optimumAverage = result.Min(x => x.Average);
        // Ties go to the earliest row, which is the defaults row when it shares the lowest
        // average.
        var optimumRes = result.FirstOrDefault(x => x.Average == optimumAverage)!;
        string success = optimumAverage <= singleAverage ? "faster" : "slower";
        // With a best average of 80 ms and a default of 100 ms this prints 20.
        double performance = optimumAverage <= singleAverage
            ? (1 - optimumAverage / singleAverage) * 100
            : (optimumAverage / singleAverage - 1) * 100;
        report.AppendLine($"tuned Concurrency: {optimumRes.Concurrency} TransferSize: {optimumRes.TransferSize}");
        report.AppendLine($"tuned settings are {performance}% {success} than default.");
        report.AppendLine("");
        report.AppendLine(@"---------------------------------------------------------------------------");
        Console.WriteLine(report.ToString());
    }

    /// <summary>
    /// tune download method for tuning with run faster..
    ///    uses _Console_ for output..
    /// </summary>
    /// <param name="path">source file path</param>
    /// <param name="runs">number of uploads to tune each setting on</param>
    /// <param name="fileSize">file size to test</param>
    /// <param name="concurrencies">concurrencies to test</param>
    /// <param name="transferSizes">transfer sizes to test</param>
    public void TuneDownload(string path, int runs, int fileSize, string concurrencies, string transferSizes)
    {
        // normalize..
        if (string.IsNullOrEmpty(concurrencies))
            concurrencies = "1,2,4,8,16,32";
        if (string.IsNullOrEmpty(transferSizes))
            transferSizes = "1,2,4,8,16,32";
        if (runs <= 0)
            runs = 3;
        if (fileSize <= 0)
            fileSize = 64;

        // process variables..
        var concurrenciesList = concurrencies.Split(',').Select(int.Parse).ToList();
        var transferSizesList = transferSizes.Split(',').Select(int.Parse).ToList();

        // create a temp file..
        Console.WriteLine("");
        Console.WriteLine($@"*** creating and uploading test file ***");
        Console.WriteLine("");
        var timer = Stopwatch.StartNew();
        var genTimer = Stopwatch.StartNew();
        string tempDir = Path.Combine("c:\\windows\\temp", GetType().Name);
        if (Directory.Exists(tempDir))
            Directory.Delete(tempDir, true);
        Directory.CreateDirectory(tempDir);
        string tempFileName = Path.Combine(tempDir, $"temp_{fileSize}.txt");
        string tempAzureFile = CPath.Combine(path, CPath.GetFileName(tempFileName));
        BrisaTec.Sys.Io.Cloud.Cloud.CloudFile.GenerateRandomFile(tempFileName, fileSize);
        genTimer.Stop();

        // upload full speed and skip metric for that pre-tune..
        var uploadTimer = Stopwatch.StartNew();
        // The test blob must exist before the download runs, so it is uploaded once here and timed
        // apart from the grid.
        Upload(tempFileName, tempAzureFile, true);
        uploadTimer.Stop();

        // loop through each concurrency and transfer size..
        var result = new List<TuneResult>();

        // defaults..
        Console.WriteLine("");
        Console.WriteLine($@"*** testing defaults ***");
        Console.WriteLine("");
        _configuration.MaximumConcurrency = -1;
        _configuration.InitialTransferSizeMb = -1;
        _configuration.MaximumTransferSizeMb = -1;
        var singleRes = new TuneResult
        {
            Concurrency = -1,
            TransferSize = -1
        };

        // store it off..
        result.Add(singleRes);
        // The local file is deleted before each run so every timing covers a full fresh download.
        for (int run = 0; run < runs; run++)
        {
            // remove file if local exists..
            if (System.IO.File.Exists(tempFileName))
                System.IO.File.Delete(tempFileName);

            // download and record duration..
            var subTimer = Stopwatch.StartNew();
            // Overwrite is set so the download would also replace the file if the delete were
            // skipped.
            Download(tempAzureFile, tempFileName, true);
            subTimer.Stop();
            singleRes.Durations.Add(subTimer.ElapsedMilliseconds);
        }

        // avg..
        singleRes.Average = singleRes.Durations.Average();
        double singleAverage = singleRes.Average;

        // loop..
        foreach (int concurrency in concurrenciesList)
        {
            _configuration.MaximumConcurrency = concurrency;
            foreach (int transferSize in transferSizesList)
            {
                _configuration.InitialTransferSizeMb = transferSize;
                _configuration.MaximumTransferSizeMb = transferSize;

                // get it..
                var thisRes = new TuneResult
                {
                    Concurrency = concurrency,
                    TransferSize = transferSize
                };

                // store it off..
                result.Add(thisRes);
                Console.WriteLine("");
                Console.WriteLine($@"*** testing concurrency {concurrency} transfersize {transferSize} ***");
                Console.WriteLine("");
                for (int run = 0; run < runs; run++)
                {
                    // remove file if local exists..
                    if (System.IO.File.Exists(tempFileName))
                        System.IO.File.Delete(tempFileName);

                    // download and record duration..
                    var subTimer = Stopwatch.StartNew();
                    Download(tempAzureFile, tempFileName, true);
                    subTimer.Stop();
                    thisRes.Durations.Add(subTimer.ElapsedMilliseconds);
                }

                // avg..
                thisRes.Average = thisRes.Durations.Average();
            }
        }

        // clean up..
        Console.WriteLine("");
        Console.WriteLine($@"*** cleaning up ***");
        Console.WriteLine("");
        if (Directory.Exists(tempDir))
            Directory.Delete(tempDir, true);
        // The uploaded test blob is removed as part of clean up, after the local folder.
        if (Exists(tempAzureFile))
            Delete(tempAzureFile);

        // report..
        timer.Stop();
        var report = new StringBuilder();
        report.AppendLine("");
        report.AppendLine(@"---------------------------------------------------------------------------");
        report.AppendLine($"Report - Tune Download");
        report.AppendLine($"path          : {path}");
        report.AppendLine($"runs          : {runs}");
        report.AppendLine($"fileSize      : {fileSize}");
        report.AppendLine($"concurrencies : {concurrencies}");
        report.AppendLine($"transferSizes : {transferSizes}");
        report.AppendLine($"FileGen       : {BrisaTec.Sys.Io.Cloud.Cloud.CloudFile.FormatTime(genTimer.ElapsedMilliseconds)}");
        report.AppendLine($"Upload        : {BrisaTec.Sys.Io.Cloud.Cloud.CloudFile.FormatTime(uploadTimer.ElapsedMilliseconds)}");
        report.AppendLine($"Total         : {BrisaTec.Sys.Io.Cloud.Cloud.CloudFile.FormatTime(timer.ElapsedMilliseconds)}");
        report.AppendLine("");

        // append result strings..
        foreach (var res in result)
        {
            report.AppendLine(
                $"Concurrency: {res.Concurrency} TransferSize: {res.TransferSize} Average: {BrisaTec.Sys.Io.Cloud.Cloud.CloudFile.FormatTime(res.Average)}");
            report.AppendLine(
                $"   runs: {string.Join(",", res.Durations.Select(BrisaTec.Sys.Io.Cloud.Cloud.CloudFile.FormatTime))}");
        }

        // find min-average..
        double optimumAverage = result.Min(x => x.Average);
        var optimumRes = result.FirstOrDefault(x => x.Average == optimumAverage)!;
        string success = optimumAverage <= singleAverage ? "faster" : "slower";
        double performance = optimumAverage <= singleAverage
            ? (1 - optimumAverage / singleAverage) * 100
            : (optimumAverage / singleAverage - 1) * 100;
        report.AppendLine($"tuned Concurrency: {optimumRes.Concurrency} TransferSize: {optimumRes.TransferSize}");
        report.AppendLine($"tuned settings are {performance}% {success} than default.");
        report.AppendLine("");
        report.AppendLine(@"---------------------------------------------------------------------------");
        Console.WriteLine(report.ToString());
    }

    // helper tploper class..
    public class TuneResult
    {
        public int Concurrency;
        /// <summary>
        /// Holds one elapsed time in milliseconds per run, in run order.
        /// </summary>
        public List<long> Durations = new();
        public double Average;

        // transfer sizes..
        public int TransferSize;
    }
}
