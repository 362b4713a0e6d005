namespace BrisaTec.Sys.Io.Cloud.Program;

/// <summary>
/// The second argument: the File and Directory subcommands that Program.PrintHelp lists.
/// </summary>
internal enum Subcommand
{
    Copy,
    Download,
    Upload,
    Exists,
    Delete,
    GetInfo,
    ReadBytes,
    ReadText,
    WriteBytes,
    WriteText,
    BenchUpload,
    BenchDownload,
    TuneUpload,
    TuneDownload,
    Create,
    GetFolders,
    GetFiles,
    GetRegion,
    GetBuckets
}
