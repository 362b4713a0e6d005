/*
 * Null-object credential; GoogleDirectory.Initialize leaves the client null when given one.
 */
namespace BrisaTec.Sys.Io.Cloud.Google
{
    public class NullGoogleCredential : GoogleCredential
    {
        public NullGoogleCredential() { }
    }
}
