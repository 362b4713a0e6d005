using System.IO;

namespace BrisaTec.Sys.Io.Cloud
{
    /// <summary>
    /// Debug and error output shared by the commands and every store.
    /// </summary>
    public interface ILog
    {
        TextWriter DebugWriter { get; }

        TextWriter ErrorWriter { get; }

        void Debug(object obj);

        void Error(object obj);
    }
}
