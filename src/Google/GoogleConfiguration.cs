/*
 * Empty settings type for Google storage; it has no members at all.
 */
namespace BrisaTec.Sys.Io.Cloud.Google
{
    public class GoogleConfiguration
    {
        public GoogleConfiguration() { }
    }
}
