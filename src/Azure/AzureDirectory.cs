using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Azure.Storage.Blobs;
using BrisaTec.Sys.Io.Cloud.Cloud;
using BrisaTec.Sys.Io.Cloud.Framework;
using BrisaTec.Sys.Io.Cloud.Google;

namespace BrisaTec.Sys.Io.Cloud.Azure;

/// <summary>
/// implements IDirectory and IAzureDirectory for azure cloud. folders are virtual: a folder is the
/// common prefix of its blobs, and CreateDirectory writes an empty marker blob named "folder/".
/// </summary>
public class AzureDirectory : IAzureDirectory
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
    public AzureDirectory(AzureCredential credential, AzureConfiguration configuration, ILog log = null)
    {
        _credential = credential;
        _configuration = configuration;
        _log = log;
        _defaultContainer = credential.DefaultContainer;
    }

    /// <summary>
    /// update credentials; a null configuration keeps the one already held.
    /// </summary>
    public void Credentials(AzureCredential credential, AzureConfiguration configuration = null)
    {
        _credential = credential;
        _configuration = configuration ?? _configuration;
        _defaultContainer = credential.DefaultContainer;
    }

    /// <summary>
    /// downloads every blob under the folder into the local folder, sub-folders kept.
    /// </summary>
    public virtual void Download(string sourcePath, string destPath)
    {
        if (!Directory.Exists(destPath))
            Directory.CreateDirectory(destPath);

        foreach (string sourceDirName in GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(CloudUtil.InFolder(destPath, sourceDirName.ReplaceFirstOccurrence(sourcePath, destPath)));

        foreach (string sourceFileName in GetFiles(sourcePath, "*", SearchOption.AllDirectories))
        {
            string fileName = CloudUtil.InFolder(destPath, sourceFileName.ReplaceFirstOccurrence(sourcePath, destPath));
            AzureFile.Download(sourceFileName, fileName, true, _defaultContainer, _credential, _configuration);
        }
    }

    public virtual void CreateDirectory(string path)
    {
        AzureUtil.Log(_log, "AzureDirectory.CreateDirectory", false, path);
        AzureUtil.LogCreds(_log, _credential, _configuration);

        // if there is no folder, then it is simply the container..
        string folder = ToFolder(path, out var container);
        if (string.IsNullOrEmpty(folder))
            return;

        container.GetBlobClient(folder).Upload(new BinaryData(Array.Empty<byte>()), true);
    }

    public void Delete(string path)
    {
        Delete(path, false);
    }

    /// <summary>
    /// without recursive, the folder goes only when it holds nothing but its own marker.
    /// </summary>
    public virtual void Delete(string path, bool recursive)
    {
        AzureUtil.Log(_log, "AzureDirectory.Delete", false, path, recursive);
        AzureUtil.LogCreds(_log, _credential, _configuration);

        string folder = ToFolder(path, out var container);
        var blobs = container.GetBlobs(prefix: folder).ToList();
        if (!recursive && blobs.Any(x => x.Name != folder))
            return;

        foreach (var blob in blobs)
            container.DeleteBlob(blob.Name);
    }

    public virtual bool Exists(string path)
    {
        // nulls are false and empty is true, as for google..
        if (path == null) return false;
        if (path == string.Empty) return true;

        AzureUtil.Log(_log, "AzureDirectory.Exists", true, path);
        AzureUtil.LogCreds(_log, _credential, _configuration);

        string folder = ToFolder(path, out var container);
        if (!container.Exists().Value)
            return false;

        return string.IsNullOrEmpty(folder) || container.GetBlobs(prefix: folder).Any();
    }

    public string[] GetDirectories(string path)
    {
        return GetDirectories(path, "*", SearchOption.TopDirectoryOnly);
    }

    public string[] GetDirectories(string path, string searchPattern)
    {
        return GetDirectories(path, searchPattern, SearchOption.TopDirectoryOnly);
    }

    public virtual string[] GetDirectories(string path, string searchPattern, SearchOption searchOption)
    {
        AzureUtil.Log(_log, "AzureDirectory.GetDirectories", true, path, searchPattern, searchOption);
        AzureUtil.LogCreds(_log, _credential, _configuration);

        string folder = ToFolder(path, out var container);
        List<string> names = container.GetBlobs(prefix: folder).Select(x => x.Name).ToList();
        names.Remove(folder);

        // sub-folders are the prefixes of the blob names below the folder..
        List<string> subFolders = GoogleDirectory.GetSubFoldersUpTo(folder, names).ToList();
        if (searchOption == SearchOption.TopDirectoryOnly)
        {
            int pieceCount = folder.Count(x => x == '/') + 1;
            subFolders = subFolders.Where(x => x.Count(y => y == '/') == pieceCount).ToList();
        }

        return CloudUtil.WildCardMatch(searchPattern, subFolders.Select(x => AzureUtil.ToWinRelativePath(x.TrimEnd('/'))), false)
            .Select(x => AzureUtil.WinPathToAzurePath(x, path)).ToArray();
    }

    public string[] GetFiles(string path)
    {
        return GetFiles(path, "*", SearchOption.TopDirectoryOnly);
    }

    public string[] GetFiles(string path, string searchPattern)
    {
        return GetFiles(path, searchPattern, SearchOption.TopDirectoryOnly);
    }

    public virtual string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
    {
        AzureUtil.Log(_log, "AzureDirectory.GetFiles", true, path, searchPattern, searchOption);
        AzureUtil.LogCreds(_log, _credential, _configuration);

        string folder = ToFolder(path, out var container);
        var files = container.GetBlobs(prefix: folder).Select(x => x.Name).Where(x => !x.EndsWith("/"));
        if (searchOption == SearchOption.TopDirectoryOnly)
            files = files.Where(x => x.IndexOf('/', folder.Length) < 0);

        return CloudUtil.WildCardMatch(searchPattern, files.Select(AzureUtil.ToWinRelativePath), true)
            .Select(x => AzureUtil.WinPathToAzurePath(x, path)).ToArray();
    }

    public FileAttributes GetAttributes(string path)
    {
        throw new NotSupportedException();
    }

    public void SetAttributes(string path, FileAttributes fileAttributes)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// the folder's times are those of its marker blob.
    /// </summary>
    public virtual FsDirectoryInfo GetInfo(string path)
    {
        AzureUtil.Log(_log, "AzureDirectory.GetInfo", true, path);
        AzureUtil.LogCreds(_log, _credential, _configuration);

        string folder = ToFolder(path, out var container);
        var props = container.GetBlobClient(folder).GetProperties().Value;

        return new FsDirectoryInfo
        {
            CreationTimeUtc = props.CreatedOn.UtcDateTime,
            FullName = AzureUtil.WinPathToAzurePath(AzureUtil.ToWinRelativePath(folder), path)
        };
    }

    public string GetRegion(string bucketName)
    {
        AzureUtil.Log(_log, "AzureDirectory.GetRegion", true, bucketName);

        return string.Empty;
    }

    /// <summary>
    /// the account's containers.
    /// </summary>
    public List<string> GetBuckets(string initialPath)
    {
        AzureUtil.Log(_log, "AzureDirectory.GetBuckets", true, initialPath);
        AzureUtil.LogCreds(_log, _credential, _configuration);

        return new BlobServiceClient(AzureUtil.BuildConnectionString(_credential, _configuration))
            .GetBlobContainers().Select(x => x.Name).ToList();
    }

    /// <summary>
    /// the folder's blob prefix ("dir/sub/", or "" for the container) and its container.
    /// </summary>
    private string ToFolder(string path, out BlobContainerClient container)
    {
        AzureUtil.ParseKey(path, out _, out string containerName, out string blobName);
        containerName = string.IsNullOrEmpty(containerName) ? _defaultContainer : containerName;
        // the folder marker's name ends in '/', which the client trims unless told not to..
        container = new BlobContainerClient(AzureUtil.BuildConnectionString(_credential, _configuration), containerName,
            new BlobClientOptions { TrimBlobNameSlashes = false });
        return CloudUtil.ToFolderKey(blobName);
    }
}
