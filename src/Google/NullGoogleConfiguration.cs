/*
 * Null-object subtype of GoogleConfiguration that adds nothing of its own.
 */
namespace BrisaTec.Sys.Io.Cloud.Google
{
    public class NullGoogleConfiguration : GoogleConfiguration
    {
        public NullGoogleConfiguration() { }
    }
}
