/*
 * Sets credentials on the cloud file system for the provider the given path belongs to, testing
 * S3, then Azure, then Google, and leaving them alone for a path none of these accept. Missing
 * values are asked for on the console and stored back into Arguments. The provider's credentials
 * and configuration are then built from those values.
 */
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;

namespace BrisaTec.Sys.Io.Cloud.Program;

internal static class Credential
{
    public static void Assign(string path, Arguments arguments, Cloud.ICloudFileSystem cloudFileSystem)
    {
        // s3

        // it is unfortunately necessary to input key and secret here interactively...
        // or tell ms to build a append-able, topology-able, +S3 file system

        if (S3Util.IsS3(path))
        {
            // Console.ReadLine returns null once input has ended, so a key can still be null or
            // empty after the prompt.
            if (string.IsNullOrEmpty(arguments.S3AccessKey))
            {
                Console.Write("Input S3AccessKey: ");
                arguments.S3AccessKey = Console.ReadLine();
            }

            if (string.IsNullOrEmpty(arguments.S3SecretKey))
            {
                Console.Write("Input S3SecretKey: ");
                arguments.S3SecretKey = Console.ReadLine();
            }

            var configuration = new S3Configuration();
            // S3Configuration keeps its own service URL unless one was given.
            if (!String.IsNullOrEmpty(arguments.S3ServiceUrl))
            {
                configuration.ServiceUrl = arguments.S3ServiceUrl;
            }

            S3Credential credential = new S3Credential
            {
                AccessKey = arguments.S3AccessKey,
                SecretKey = arguments.S3SecretKey
            };

            cloudFileSystem.S3FileSystem.Credentials(credential, configuration);
        }
        // azure

        else if (AzureUtil.IsAzure(path))
        {
            if (string.IsNullOrEmpty(arguments.AzAccountName) && string.IsNullOrEmpty(arguments.AzSasUri))
            {
                Console.Write("Input AzAccounName or AzSasUri: ");
                var input = Console.ReadLine() ?? "";

                if (input.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ||
                    input.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                {
                    arguments.AzSasUri = input;
                }
                else
                {
                    arguments.AzAccountName = input;
                }
            }

            // An account key is asked for only when there is no SAS URI, e.g. right after an
            // account name was typed above.
            if (string.IsNullOrEmpty(arguments.AzSasUri) && string.IsNullOrEmpty(arguments.AzAccountKey))
            {
                Console.Write("Input AzAccountKey: ");
                arguments.AzAccountKey = Console.ReadLine();
            }

            var azureCredential = new AzureCredential
            {
                AccountName = arguments.AzAccountName,
                AccountKey = arguments.AzAccountKey,
                AzureSasUri = arguments.AzSasUri
            };

            // Concurrency and transfer sizes take effect with or without an endpoint suffix; the
            // suffix keeps its default unless given.
            var azureConfiguration = new AzureConfiguration
            {
                MaximumConcurrency = arguments.AzMaximumConcurrency,
                InitialTransferSizeMb = arguments.AzInitialTransferSizeMb,
                MaximumTransferSizeMb = arguments.AzMaximumTransferSizeMb
            };
            if (!string.IsNullOrEmpty(arguments.AzEndpointSuffix))
            {
                azureConfiguration.EndpointSuffix = arguments.AzEndpointSuffix;
            }
            cloudFileSystem.AzureFileSystem.Credentials(azureCredential, azureConfiguration);
        }
        // google
        else if (GoogleUtil.IsGoogle(path))
        {
            // A typed path gets the same environment variable expansion as one given on the
            // command line.
            if (string.IsNullOrEmpty(arguments.GoCredFile))
            {
                Console.Write("Input GoCredFile: ");
                arguments.GoCredFile = Console.ReadLine();
                if (arguments.GoCredFile != null)
                {
                    arguments.GoCredFile = Environment.ExpandEnvironmentVariables(arguments.GoCredFile);
                }
            }

            // Reading through MemFile means a "mem:" path reads a named shared-memory map instead
            // of a file on disk.
            var credentialsJson = MemFile.ReadAllTextFrom(arguments.GoCredFile ?? "");

            var credential = new GoogleCredential
            {
                CredentialsJson = credentialsJson
            };
            // Only the credentials JSON is passed; the configuration argument is null.
            cloudFileSystem.GoogleFileSystem.Credentials(credential, null);
        }
    }
}
