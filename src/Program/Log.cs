/*
 * Sends both debug and error output to standard error, leaving standard output for command
 * results.
 */
namespace BrisaTec.Sys.Io.Cloud.Program;

internal class Log : ILog
{
    public TextWriter DebugWriter => Console.Error;
    public TextWriter ErrorWriter => Console.Error;

    public void Debug(object obj)
    {
        Console.Error.WriteLine(obj);
    }

    public void Error(object obj)
    {
        Console.Error.WriteLine(obj);
    }
}
