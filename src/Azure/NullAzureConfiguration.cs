/*
 * Subclass whose type alone marks an unset Azure configuration.
 */
namespace BrisaTec.Sys.Io.Cloud.Azure
{
    public class NullAzureConfiguration: AzureConfiguration
    {
        public NullAzureConfiguration() { }

    }
}
