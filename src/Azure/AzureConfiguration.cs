/*
 * Holds Azure endpoint and transfer settings; defaults are https on core.windows.net with SAS off,
 * and the three numeric tuning values start at zero.
 */
using System;


namespace BrisaTec.Sys.Io.Cloud.Azure
{
    public class AzureConfiguration
    {
        public AzureConfiguration()
        {
            EndpointSuffix = "core.windows.net";
            EndpointProtocol = "https";
            UseSas = false;
        }


        public string EndpointSuffix { get; set; }
        public string EndpointProtocol { get; set; }
        public bool UseSas { get; set; }
        public int MaximumConcurrency { get; set; }
        public int InitialTransferSizeMb { get; set; }
        public int MaximumTransferSizeMb { get; set; }

        public bool UseHttps
        {
            // The check ignores case, so "HTTPS" also counts; any other protocol, or null, gives
            // false.
            get { return "https".Equals(EndpointProtocol, StringComparison.OrdinalIgnoreCase);}
        }
    }
}
