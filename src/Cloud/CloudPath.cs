/*
 * Routes path operations to the S3, Azure, Google or Windows path helper chosen from the path
 * text, and exposes the tests used for that choice. Tests run in the order S3, Azure, Google, with
 * anything else treated as local.
 */
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Win;
using Ninject;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;


namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    public class CloudPath: ICloudPath
    {
        private readonly IAzurePath _azurePath;
        private readonly IGooglePath _googlePath;
        private readonly IS3Path _s3Path;
        private readonly IWinPath _winPath;

        public CloudPath(IS3Path s3Path, IAzurePath azurePath, IGooglePath googlePath, IWinPath winPath)
        {
            _s3Path = s3Path;
            _azurePath = azurePath;
            _googlePath = googlePath;
            _winPath = winPath;
        }

        public bool IsCloud(string path)
        {
            // True when any cloud test matches; a path none of them accepts counts as local.
            return IsS3(path) || IsAzure(path) || IsGoogle(path);
        }

        public bool IsS3(string path)
        {
            return S3Util.IsS3(path);
        }

        public bool IsAzure(string path)
        {
            return AzureUtil.IsAzure(path);
        }

        public bool IsGoogle(string path)
        {
            return GoogleUtil.IsGoogle(path);
        }

        public string GetDirectoryName(string path)
        {
            return Route(path).GetDirectoryName(path);
        }

        public string GetFileName(string path)
        {
            return Route(path).GetFileName(path);
        }

        public string Combine(string path1, string path2)
        {
            // Only path1 decides the provider, so a cloud base combined with a relative name
            // follows that cloud's rules.
            return Route(path1).Combine(path1, path2);
        }

        public FileSystemCategory Category(string path)
        {
            return Route(path).Category(path);
        }

        /// <summary>
        /// The out values come entirely from the chosen provider's Parse.
        /// </summary>
        public void Parse(string path, out string cloud, out string bucket, out string key)
        {
            Route(path).Parse(path, out cloud, out bucket, out key);
        }

        private IPath Route(string path)
        {
            // Same order as CloudDirectory and CloudFile, so a given path maps to the same
            // provider in all three.
            if (S3Util.IsS3(path)) return _s3Path;
            if (AzureUtil.IsAzure(path)) return _azurePath;
            if (GoogleUtil.IsGoogle(path)) return _googlePath;
            return _winPath; 
        }

    }
}
