/*
 * Runs the directory subcommands against a cloud file system that FileSystemFactory builds with
 * null credentials and default configuration. Run first checks the command and the options it
 * requires, then lets Credential.Assign set credentials for the provider the path belongs to, and
 * only then calls the matching directory operation. Results go to standard output; debug and error
 * text go to the optional log.
 */
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;

namespace BrisaTec.Sys.Io.Cloud.Program;

internal class CommandDirectory
{
    /// <summary>
    /// Built in the constructor with placeholder credentials, so Credential.Assign must run before
    /// any operation to give the provider in use real ones.
    /// </summary>
    private readonly Cloud.ICloudFileSystem _cloudFileSystem;
    private readonly ILog _log;

    /// <summary>
    /// This constructor leaves _log null, so nothing is logged.
    /// </summary>
    public CommandDirectory()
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

    public CommandDirectory(ILog log)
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
    /// Returns -1 when a required option is missing, 1 or 0 for Exists, and 0 otherwise; a wrong
    /// command or an unsupported subcommand throws instead.
    /// </summary>
    public int Run(Arguments arguments)
    {
        if (arguments.Command != Command.Directory)
        {
            throw new ArgumentException($"command should be {Command.Directory}");
        }

        // Download reads Source and writes Destination; every other subcommand works on Folder
        // alone.
        if (arguments.Subcommand == Subcommand.Download)
        {
            if (!ValidateArg(arguments.Source, nameof(arguments.Source))) return -1;
            if (!ValidateArg(arguments.Destination, nameof(arguments.Destination))) return -1;
        }
        else
        {
            if (!ValidateArg(arguments.Folder, nameof(arguments.Folder))) return -1;
        }

        // Credentials are chosen from this single path, so for Download only the provider of
        // Source is configured.
        string path = arguments.Subcommand == Subcommand.Download ? arguments.Source : arguments.Folder;
        Credential.Assign(path, arguments, _cloudFileSystem);


        int result = 0;

        bool boolResult;
        FsDirectoryInfo fsDirectoryInfoResult;
        string strResult;
        switch (arguments.Subcommand)
        {
            case Subcommand.Download:
                _cloudFileSystem.Directory.Download(arguments.Source, arguments.Destination);
                break;
            case Subcommand.Create:
                _cloudFileSystem.Directory.CreateDirectory(arguments.Folder);
                break;
            case Subcommand.Exists:
                boolResult = _cloudFileSystem.Directory.Exists(arguments.Folder);
                // Console.Write prints True or False with no newline, while the return value
                // carries 1 or 0.
                result = boolResult ? 1 : 0;
                _log?.Debug($"result: {boolResult}");
                Console.Write(boolResult);
                break;
            case Subcommand.Delete:
                _cloudFileSystem.Directory.Delete(arguments.Folder, arguments.Recursive);
                break;
            case Subcommand.GetFiles:
                // Without options, GetFiles and GetFolders use the pattern "*" and search the top
                // level only.
                foreach (var file in _cloudFileSystem.Directory.GetFiles(arguments.Folder, arguments.SearchPattern ?? "*", arguments.SearchOption ?? SearchOption.TopDirectoryOnly))
                {
                    Console.WriteLine(file);
                }
                break;
            case Subcommand.GetFolders:
                foreach (var folder in _cloudFileSystem.Directory.GetDirectories(arguments.Folder, arguments.SearchPattern ?? "*", arguments.SearchOption ?? SearchOption.TopDirectoryOnly))
                {
                    Console.WriteLine(folder);
                }
                break;
            case Subcommand.GetInfo:
                fsDirectoryInfoResult = _cloudFileSystem.Directory.GetInfo(arguments.Folder);
                _log?.Debug("result:");
                _log?.Debug(fsDirectoryInfoResult.CreationTimeUtc);
                _log?.Debug(fsDirectoryInfoResult.FullName);
                Console.WriteLine(fsDirectoryInfoResult.CreationTimeUtc);
                Console.WriteLine(fsDirectoryInfoResult.FullName);
                break;
            case Subcommand.GetRegion:
                strResult = _cloudFileSystem.Directory.GetRegion(arguments.Folder);
                _log?.Debug("result: " + strResult);
                Console.Write(strResult);
                break;
            case Subcommand.GetBuckets:
                foreach (var bucket in _cloudFileSystem.Directory.GetBuckets(arguments.Folder))
                {
                    Console.WriteLine(bucket);
                }
                break;
            // File subcommands such as Copy end up here after credentials have already been
            // assigned.
            default:
                throw new ArgumentException($"unrecognized subcommand:{arguments.Subcommand}");
        }

        return result;
    }

    /// <summary>
    /// Null and empty both fail; the error is logged only when a log was supplied.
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
