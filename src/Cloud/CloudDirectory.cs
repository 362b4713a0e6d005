/*
 * Gives one directory API over S3, Azure, Google and local Windows storage. Each call inspects its
 * path, picks the matching provider directory injected in the constructor, and forwards the same
 * arguments unchanged, returning that provider's result. The Credentials overloads pass straight
 * to the provider of that credential type, so settings land on the shared provider objects. The
 * router keeps no state of its own beyond the four provider references.
 */
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Win;
using Ninject;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;
using System.Collections.Generic;
using System.IO;

namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    public class CloudDirectory: ICloudDirectory
    {
        private readonly IAzureDirectory _azureDirectory;
        private readonly IGoogleDirectory _googleDirectory;
        private readonly IS3Directory _s3Directory;
        private readonly IWinDirectory _winDirectory;

        /// <summary>
        /// All four providers are needed; a null one fails only when some path routes to it.
        /// </summary>
        public CloudDirectory(IS3Directory s3Directory, IAzureDirectory azureDirectory, IGoogleDirectory googleDirectory, IWinDirectory winDirectory)
        {
            _s3Directory = s3Directory;
            _azureDirectory = azureDirectory;
            _googleDirectory = googleDirectory;
            _winDirectory = winDirectory;
        }

        /// <summary>
        /// Only S3 paths have a region here; every other path, including Azure and Google ones,
        /// returns null. S3Directory.GetRegion parses the bucket from the path itself.
        /// </summary>
        public string GetRegion(string path)
        {
            if (S3Util.IsS3(path))
            {
                return _s3Directory.GetRegion(path);
            }
            return null;
        }

        public List<string> GetBuckets(string path)
        {
            return Route(path).GetBuckets(path);
        }

        public void Download(string sourcePath, string destPath)
        {
            // Routed by the source path only, so the provider that owns the source decides how
            // destPath is written.
            Route(sourcePath).Download(sourcePath, destPath);
        }

        public void CreateDirectory(string path)
        {
            Route(path).CreateDirectory(path);
        }

        public void Delete(string path)
        {
            Route(path).Delete(path);
        }

        public void Delete(string path, bool recursive)
        {
            Route(path).Delete(path, recursive);
        }

        public bool Exists(string path)
        {
            return Route(path).Exists(path);
        }

        public string[] GetDirectories(string path)
        {
            return Route(path).GetDirectories(path);
        }

        public string[] GetDirectories(string path, string searchPattern)
        {
            return Route(path).GetDirectories(path, searchPattern);
        }

        /// <summary>
        /// The SearchOption value is passed through as is; how far a provider descends is up to
        /// that provider.
        /// </summary>
        public string[] GetDirectories(string path, string searchPattern, SearchOption searchOption)
        {
            return Route(path).GetDirectories(path, searchPattern, searchOption);
        }

        public string[] GetFiles(string path)
        {
            return Route(path).GetFiles(path);
        }

        public string[] GetFiles(string path, string searchPattern)
        {
            return Route(path).GetFiles(path, searchPattern);
        } 

        public string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return Route(path).GetFiles(path, searchPattern, searchOption);
        }

        public FileAttributes GetAttributes(string path)
        {
            return Route(path).GetAttributes(path);
        }

        public void SetAttributes(string path, FileAttributes fileAttributes)
        {
            Route(path).SetAttributes(path, fileAttributes);
        }

        public FsDirectoryInfo GetInfo(string path)
        {
            return Route(path).GetInfo(path);
        }


        //-----------

        public void Credentials(S3Credential credential, S3Configuration configuration = null)
        {
            _s3Directory.Credentials(credential, configuration);
        }

        /// <summary>
        /// Same pass-through for Azure; the AzureConfiguration defaults apply only if the caller
        /// supplies an instance.
        /// </summary>
        public void Credentials(AzureCredential credential, AzureConfiguration configuration = null)
        {
            _azureDirectory.Credentials(credential, configuration);
        }
        public void Credentials(GoogleCredential credential, GoogleConfiguration configuration = null)
        {
            _googleDirectory.Credentials(credential, configuration);
        }

        //-----------
        private IDirectory Route(string path)
        {
            // Order matters when a path could match more than one test: S3 is tried first, then
            // Azure, then Google, and anything unmatched, including plain local paths, goes to the
            // Windows provider.
            if (S3Util.IsS3(path)) return _s3Directory;
            if (AzureUtil.IsAzure(path)) return _azureDirectory;
            if (GoogleUtil.IsGoogle(path)) return _googleDirectory;
            return _winDirectory; 
        }




    }
}
