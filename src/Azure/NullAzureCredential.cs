/*
 * Its type alone marks a missing Azure credential for FixedCloudFileSystem's checks.
 */
namespace BrisaTec.Sys.Io.Cloud.Azure
{
    public class NullAzureCredential: AzureCredential
    {
        public NullAzureCredential() { }
    }
}
