/*
 * Holds a service-account credential as raw JSON plus a default bucket name, and parses that JSON
 * on demand into a flat object whose properties mirror the key file's fields. GoogleDirectory
 * reads the JSON to build its storage client, reads DefaultBucket for paths that name no bucket,
 * and reads the parsed project id to list buckets.
 */
using Newtonsoft.Json;

namespace BrisaTec.Sys.Io.Cloud.Google
{
    public class GoogleCredential
    {
        public GoogleCredential()
        {
            // Starts as an empty string rather than null.
            DefaultBucket = "";
        }

        public string CredentialsJson { get; set; }
        public string DefaultBucket { get; set; }

        /// <summary>
        /// Parses afresh on every read, so each access returns a new object. Blank JSON or any
        /// parse failure yields null instead of throwing, so callers must check for null.
        /// </summary>
        public CredentialObj JsonCredentialObject
        {
            get
            {
                if (string.IsNullOrWhiteSpace(CredentialsJson))
                    return null;

                try
                {
                    return JsonConvert.DeserializeObject<CredentialObj>(CredentialsJson, new JsonSerializerSettings()
                    {
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                        DateFormatHandling = DateFormatHandling.MicrosoftDateFormat,
                        DateTimeZoneHandling = DateTimeZoneHandling.Local,
                    });
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Property names match the JSON keys exactly, so the deserializer binds them without
        /// attributes.
        /// </summary>
        public class CredentialObj
        {
            public string type { get; set; }
            public string project_id { get; set; }
            public string private_key_id { get; set; }
            public string private_key { get; set; }
            public string client_email { get; set; }
            public string client_id { get; set; }
            public string auth_uri { get; set; }
            public string token_uri { get; set; }
            public string auth_provider_x509_cert_url { get; set; }
            public string client_x509_cert_url { get; set; }
        }
    }
}
