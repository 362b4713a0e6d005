/*
 * Runs the file subcommands. Run checks the options each subcommand needs, lets Credential.Assign
 * configure the provider chosen from one relevant path, then dispatches to the cloud file system's
 * File operations. The file system starts with null credentials and default configuration, so that
 * assignment has to come first. Reads print to standard output, with binary data as base64, and
 * writes take their data from Contents.
 */
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;

namespace BrisaTec.Sys.Io.Cloud.Program;

internal class CommandFile
{
    private readonly Cloud.ICloudFileSystem _cloudFileSystem;
    private readonly ILog _log;

    /// <summary>
    /// Leaves _log null, so validation errors and debug results are not written anywhere.
    /// </summary>
    public CommandFile()
    {
        _cloudFileSystem = FileSystemFactory.Cloud(
            new NullS3Credential(),
            new S3Configuration(),
            new NullAzureCredential(),
            new AzureConfiguration(),
            new NullGoogleCredential(),
            new GoogleConfiguration(),
            null);
    }

    public CommandFile(ILog log)
    {
        _log = log;
        _cloudFileSystem = FileSystemFactory.Cloud(
            new NullS3Credential(),
            new S3Configuration(),
            new NullAzureCredential(),
            new AzureConfiguration(),
            new NullGoogleCredential(),
            new GoogleConfiguration(), log);
    }

    /// <summary>
    /// Returns -1 when a required option is empty, 1 or 0 for Exists, and 0 for everything else; a
    /// wrong command or a subcommand not handled below throws.
    /// </summary>
    public int Run(Arguments arguments)
    {
        if (arguments.Command != Command.File)
        {
            throw new ArgumentException($"command should be {Command.File}");
        }

        // Transfers need Source and Destination, writes need File and Contents, and benchmarks and
        // tuning need Path; every other subcommand, including Exists, Delete, GetInfo and the
        // reads, needs File.
        switch (arguments.Subcommand)
        {
            case Subcommand.Copy:
            case Subcommand.Download:
            case Subcommand.Upload:
                if (!ValidateArg(arguments.Source, nameof(arguments.Source))) return -1;
                if (!ValidateArg(arguments.Destination, nameof(arguments.Destination))) return -1;
                break;
            case Subcommand.WriteBytes:
            case Subcommand.WriteText:
                if (!ValidateArg(arguments.File, nameof(arguments.File))) return -1;
                if (!ValidateArg(arguments.Contents, nameof(arguments.Contents))) return -1;
                break;
            case Subcommand.BenchUpload:
            case Subcommand.BenchDownload:
            case Subcommand.TuneUpload:
            case Subcommand.TuneDownload:
                if (!ValidateArg(arguments.Path, nameof(arguments.Path))) return -1;
                break;
            default:
                if (!ValidateArg(arguments.File, nameof(arguments.File))) return -1;
                break;
        }

        string path;
        // Upload takes its credentials from Destination, while Copy and Download use Source, so a
        // Copy configures only the provider of its source.
        switch (arguments.Subcommand)
        {
            case Subcommand.Copy:
            case Subcommand.Download:
                path = arguments.Source;
                break;
            case Subcommand.Upload:
                path = arguments.Destination;
                break;
            case Subcommand.BenchUpload:
            case Subcommand.BenchDownload:
            case Subcommand.TuneUpload:
            case Subcommand.TuneDownload:
                path = arguments.Path;
                break;
            default:
                path = arguments.File;
                break;
        }
        Credential.Assign(path, arguments, _cloudFileSystem);


        int result = 0;

        bool boolResult;
        switch (arguments.Subcommand)
        {
            case Subcommand.Copy:
                _cloudFileSystem.File.Copy(arguments.Source, arguments.Destination, arguments.Overwrite);
                break;
            case Subcommand.Download:
                _cloudFileSystem.File.Download(arguments.Source, arguments.Destination, arguments.Overwrite);
                break;
            case Subcommand.Upload:
                _cloudFileSystem.File.Upload(arguments.Source, arguments.Destination, arguments.Overwrite);
                break;
            case Subcommand.Exists:
                boolResult = _cloudFileSystem.File.Exists(arguments.File);
                // Prints True or False with no newline and returns 1 or 0.
                result = boolResult ? 1 : 0;
                _log?.Debug($"result: {boolResult}");
                Console.Write(boolResult);
                break;
            case Subcommand.Delete:
                _cloudFileSystem.File.Delete(arguments.File);
                break;
            case Subcommand.GetInfo:
                var info = _cloudFileSystem.File.GetInfo(arguments.File);
                _log?.Debug("result:");
                _log?.Debug(info.CreationTimeUtc);
                _log?.Debug(info.FullName);
                _log?.Debug(info.Length);
                Console.WriteLine(info.CreationTimeUtc);
                Console.WriteLine(info.FullName);
                // Length is written without a trailing newline, after the creation time and full
                // name lines.
                Console.Write(info.Length);
                break;
            case Subcommand.ReadBytes:
                var bytes = _cloudFileSystem.File.ReadAllBytes(arguments.File);
                // Base64 keeps binary content printable, and WriteBytes accepts the same form, so
                // this output can be passed back as Contents.
                var base64String = Convert.ToBase64String(bytes);
                _log?.Debug("result: " + base64String);
                Console.Write(base64String);
                break;
            case Subcommand.ReadText:
                // Without an Encoding option the overload that takes no encoding is called,
                // leaving the choice to the file system.
                var text = arguments.Encoding == null
                    ? _cloudFileSystem.File.ReadAllText(arguments.File)
                    : _cloudFileSystem.File.ReadAllText(arguments.File, arguments.Encoding);
                _log?.Debug("result: " + text);
                Console.Write(text);
                break;
            case Subcommand.WriteBytes:
                // Contents must be base64: "AQID" becomes the three bytes 1, 2, 3, and text that
                // is not base64 makes Convert throw FormatException.
                var data = Convert.FromBase64String(arguments.Contents);
                _cloudFileSystem.File.WriteAllBytes(arguments.File, data);
                break;
            case Subcommand.WriteText:
                if (arguments.Encoding == null)
                {
                    _cloudFileSystem.File.WriteAllText(arguments.File, arguments.Contents);
                }
                else
                {
                    _cloudFileSystem.File.WriteAllText(arguments.File, arguments.Contents, arguments.Encoding);
                }

                break;
            case Subcommand.BenchUpload:
                // Runs is 0 when not given; Sizes, Concurrencies and TransferSizes are handed over
                // as the raw option strings.
                _cloudFileSystem.File.BenchUpload(arguments.Path, arguments.Runs, arguments.Sizes);
                break;
            case Subcommand.BenchDownload:
                _cloudFileSystem.File.BenchDownload(arguments.Path, arguments.Runs, arguments.Sizes);
                break;
            case Subcommand.TuneUpload:
                _cloudFileSystem.File.TuneUpload(arguments.Path, arguments.Runs, arguments.Size,
                    arguments.Concurrencies, arguments.TransferSizes);
                break;
            case Subcommand.TuneDownload:
                _cloudFileSystem.File.TuneDownload(arguments.Path, arguments.Runs, arguments.Size,
                    arguments.Concurrencies, arguments.TransferSizes);
                break;
            // Directory subcommands such as GetBuckets reach this point after File was validated
            // and credentials were assigned.
            default:
                throw new ArgumentException($"unrecognized subcommand:{arguments.Subcommand}");
        }

        return result;
    }

    /// <summary>
    /// Null and empty both fail; with no log the caller only gets false.
    /// </summary>
    private bool ValidateArg(string value, string name)
    {
        if (string.IsNullOrEmpty(value))
        {
            _log?.Error($"parameter {name + " is required"}");
            return false;
        }
        return true;
    }
}
