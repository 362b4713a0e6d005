using System;
using System.Net.NetworkInformation;
using BrisaTec.Sys.Io.Cloud.Cloud;
using BrisaTec.Sys.Io.Cloud.Framework;

namespace BrisaTec.Sys.Io.Cloud.Azure
{
    /// <summary>
    /// Azure paths: AZ://container/blob. The rules are CloudUtil's.
    /// </summary>
    internal static class AzureUtil
    {
        internal const string AzureIdentifierNoColon2 = "AZ";

        public static bool IsAzure(string path) => CloudUtil.IsCloudPath(path, AzureIdentifierNoColon2);

        public static void ParseKey(string path, out string prefix, out string container, out string blobName) =>
            CloudUtil.ParseKey(path, AzureIdentifierNoColon2, out prefix, out container, out blobName);

        public static string ToAzureFile(string blobName) => CloudUtil.ToKey(blobName);

        public static string ToWinRelativePath(string blobName) => CloudUtil.ToWinRelativePath(blobName);

        public static string WinPathToAzurePath(string winRelativePath, string initialPath) =>
            CloudUtil.ToSameAsInitialPath(winRelativePath, initialPath, AzureIdentifierNoColon2);

        public static void Log(ILog log, string method, bool request, params object[] args) =>
            CloudUtil.Log(log, method, request, args);

        /// <summary>
        /// A SAS URI carries its own endpoint and authorization; otherwise the account name and key
        /// are used with the configured protocol and endpoint suffix.
        /// </summary>
        public static string BuildConnectionString(AzureCredential credential, AzureConfiguration configuration)
        {
            // A SAS URI takes precedence: when one is set, the account name and key are not used
            // at all.
            if (!string.IsNullOrEmpty(credential.AzureSasUri))
            {
                // The URI is split at its first '?': the part before it becomes the blob endpoint
                // and the part after it becomes the signature, with the '?' dropped from both.
                var query = credential.AzureSasUri.IndexOf('?');
                return $"BlobEndpoint={credential.AzureSasUri.Substring(0, query)};SharedAccessSignature={credential.AzureSasUri.Substring(query + 1)}";
            }

            // With a default AzureConfiguration this yields protocol https and suffix
            // core.windows.net.
            return $"DefaultEndpointsProtocol={configuration.EndpointProtocol};AccountName={credential.AccountName};" +
                   $"AccountKey={credential.AccountKey};EndpointSuffix={configuration.EndpointSuffix}";
        }

        public static void LogCreds(ILog log, AzureCredential credential, AzureConfiguration configuration)
        {
            // Empty or null values are logged as "<null>", and a null log skips all four lines.
            // The network check below runs either way.
            log?.Debug("AccountName : " + (string.IsNullOrEmpty(credential.AccountName) ? "<null>" : credential.AccountName));
            // Only the key's last five characters appear, behind a fixed "xxxxx".
            log?.Debug("AccountKey  : " + (string.IsNullOrEmpty(credential.AccountKey) ? "<null>" : "xxxxx" + StringExtensions.TakeLast(credential.AccountKey, 5)));
            log?.Debug("SasUri      : " + (string.IsNullOrEmpty(credential.AzureSasUri) ? "<null>" : credential.AzureSasUri.MaskSasUri()));
            log?.Debug("Suffix      : " + configuration.EndpointSuffix);

            // The check comes after the logging, so the credential lines are written even when the
            // request is refused; the refusal is a plain Exception.
            if (!NetworkInterface.GetIsNetworkAvailable())
                throw new Exception("will not process azure request, GetIsNetworkAvailable return false");
        }
    }
}
