namespace BrisaTec.Sys.Io.Cloud.Program;

/// <summary>
/// The first argument: the commands that Program.PrintHelp lists.
/// </summary>
internal enum Command
{
    Help,
    Version,
    File,
    Directory
}
