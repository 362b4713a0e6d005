/*
 * Carries an Azure account name and key or a SAS URI, plus a default container that starts empty
 * rather than null.
 */
namespace BrisaTec.Sys.Io.Cloud.Azure
{
    public class AzureCredential
    {
        public AzureCredential()
        {
            DefaultContainer = "";
        }

        public string AccountName { get; set; }
        public string AccountKey { get; set; }
        public string AzureSasUri { get; set; }
        public string DefaultContainer{ get; set; }
    }
}
