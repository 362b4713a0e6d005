/*
 * Entry point of a command-line tool for file and folder operations on S3, Azure and Google Cloud
 * Storage. Main parses the arguments, logs a header with the version and start time, and
 * dispatches through RunCommand. It then logs the timing and the result, and returns that result
 * as the exit code. File and Directory commands go to their command classes, which share the
 * static Log, while Help and Version are answered here. Any exception that escapes a command is
 * logged and turned into exit code -1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace BrisaTec.Sys.Io.Cloud.Program
{
    class Program
    {
        /// <summary>
        /// Shared by Main, the help output and every command object, so all diagnostics go through
        /// one logger.
        /// </summary>
        internal static ILog Log = new Log();
        
        public static int Main(string[] args)
        {
            try
            {
                // Timing covers argument parsing and the command run, but not process start-up.
                var localTimer = new Stopwatch();
                localTimer.Start();

                var arguments = new Arguments(args);

                Log.Debug($"application : Renvetor Cloud IO v{GetVersion()}");
                Log.Debug($"start time  : {DateTime.Now:yyyy-MM-dd HH:mm:ss fff}");
                // Echoes the parsed arguments to the debug writer before any work starts, so the
                // log of a failed run still shows its input.
                arguments.Print(Log.DebugWriter);

                int resultCode = RunCommand(arguments);

                localTimer.Stop();
                Log.Debug($"finish time : {DateTime.Now:yyyy-MM-dd HH:mm:ss fff}");
                Log.Debug($"duration    : {localTimer.Elapsed}");
                Log.Debug($"result      : {resultCode}");
                // The command's code becomes the process exit status; it is 0 when Help or Version
                // ran.
                return resultCode;
            }
            catch (Exception e)
            {
                // Interpolating the exception calls ToString, so the log gets the full type,
                // message and stack trace.
                Log.Error($"unhandled error : {e}");
                // Marks a run that threw, including one with an unrecognized command.
                return -1;
            }
        }

        /// <summary>
        /// Dispatches on the parsed command; retCode stays 0 for Help and Version.
        /// </summary>
        public static int RunCommand(Arguments arguments)
        {
            int retCode = 0;

            switch(arguments.Command)
            {
                case Command.Help:
                    // Help goes to the debug writer, not straight to the console.
                    PrintHelp(Log.DebugWriter);
                    break;
                case Command.Version:
                    Console.Write(GetVersion());
                    break;
                case Command.File:
                    // Each run gets a new command object that shares the static Log, and its
                    // return value becomes the exit code.
                    retCode = new CommandFile(Log).Run(arguments);
                    break;
                case Command.Directory:
                    retCode = new CommandDirectory(Log).Run(arguments);
                    break;
                default:
                    // Caught in Main, logged, and turned into -1.
                    throw new ArgumentException($"unrecognized command:{arguments.Command}");
            }

            return retCode;
        }

        private static string GetVersion()
        {
            // Assembly version followed by a fixed " .net" suffix, which gives the
            // "Major.Minor.Release.Build framework" form the help describes.
            return typeof(Program).GetTypeInfo().Assembly.GetName().Version + " .net";
        }

        /// <summary>
        /// The text is all literals and is not generated from Command or the argument parser, so a
        /// new command or switch needs a matching entry here.
        /// </summary>
        private static void PrintHelp(TextWriter writer)
        {
            writer.WriteLine("Usage: garretec-cloud-io [command] [subcommand] [arguments]");
            writer.WriteLine("Provides file io access to s3, azure, and google cloud storage");
            // Each cloud path starts with a provider scheme (S3, AZ or GS), followed by the bucket
            // or container and then the object name.
            writer.WriteLine("Cloud paths must be in the form of");
            writer.WriteLine("   S3://<bucket>/<key>  example: S3://examplebucket/folder1/test1.txt");
            writer.WriteLine("   AZ://<blobcontainer>/<blobname>  example: AZ://example-container/folder1/test1.txt");
            writer.WriteLine("   GS://<bucket>/<objectname>  example: GS://example-bucket-perm/folder1/test1.txt");
            writer.WriteLine("Credentials can be provided via these command line switches (insecure!), or provided via command prompt after launching exe");
            writer.WriteLine("   /S3AccessKey <accesskey> /S3SecretKey <secretkey> [/S3ServiceUrl <optionalserviceurl>]");
            writer.WriteLine("   /AzAccountName <accountname> /AzAccountKey <accountkey> [/AzEndpointSuffix <optionalsuffix>]");
            writer.WriteLine("   /AzSasUri <sasuri>");
            writer.WriteLine("   /AzMaximumConcurrency <int>");
            writer.WriteLine("   /AzInitialTransferSizeMb <int>");
            writer.WriteLine("   /AzMaximumTransferSizeMb <int>");
            // Google takes its credential from a file or a mem: name rather than from inline
            // values on the command line.
            writer.WriteLine("   /GoCredFile <localjsoncredfile or mem:memmappedfile>");
            writer.WriteLine("Commands:");
            writer.WriteLine("   Help");
            writer.WriteLine("      Display help");
            writer.WriteLine("      Usage: garretec-cloud-io Help");
            writer.WriteLine("   Version");
            writer.WriteLine("      Display version info");
            writer.WriteLine("      Usage: garretec-cloud-io version");
            writer.WriteLine("      Returns: Major.Minor.Release.Build framework");
            writer.WriteLine("   File");
            writer.WriteLine("      Execute file functions");
            writer.WriteLine("      Usage: garretec-cloud-io File [subcommand] [arguments]");
            writer.WriteLine("   Directory");
            writer.WriteLine("      Execute directory functions");
            writer.WriteLine("      Usage: garretec-cloud-io Directory [subcommand] [arguments]");
            // Each subcommand entry gives its purpose, then the exact switches, then the output
            // format where there is one.
            writer.WriteLine("File Subcommands:");
            writer.WriteLine("   File Copy");
            writer.WriteLine("      Copy a cloud file to another cloud location (intra cloud not supported)");
            writer.WriteLine("      Usage: garretec-cloud-io File Copy /Source <cloudfile1> /Destination <cloudfile2> [/Overwrite]");
            writer.WriteLine("   File Download");
            writer.WriteLine("      Download a cloud file");
            writer.WriteLine("      Usage: garretec-cloud-io File Download /Source <cloudfile> /Destination <localfile> [/Overwrite]");
            writer.WriteLine("   File Upload");
            writer.WriteLine("      Upload a cloud file");
            writer.WriteLine("      Usage: garretec-cloud-io File Upload /Source <localfile> /Destination <cloudfile> [/Overwrite]");
            writer.WriteLine("   File Exists");
            writer.WriteLine("      Determine if a cloud file exists");
            writer.WriteLine("      Usage: garretec-cloud-io File Exists /File <cloudfile>");
            writer.WriteLine("      Returns: True or False");
            writer.WriteLine("   File Delete");
            writer.WriteLine("      Delete a cloud file");
            writer.WriteLine("      Usage: garretec-cloud-io File Delete /File <cloudfile>");
            writer.WriteLine("   File GetInfo");
            writer.WriteLine("      Returns a cloud files info");
            writer.WriteLine("      Usage: garretec-cloud-io File GetInfo /File <cloudfile>");
            // The doubled backslashes print a literal \r\n, showing that the fields come back on
            // separate lines in this order.
            writer.WriteLine("      Returns: CreationTimeUtc\\r\\nFullName\\r\\nLength");
            writer.WriteLine("   File ReadBytes");
            writer.WriteLine("      Returns a cloud files bytes as a base 64 encoded string");
            writer.WriteLine("      Usage: garretec-cloud-io File ReadBytes /File <cloudfile>");
            writer.WriteLine("      Returns: base64encodedstring");
            writer.WriteLine("   File ReadText");
            writer.WriteLine("      Returns a cloud files text");
            writer.WriteLine("      Usage: garretec-cloud-io File ReadText /File <cloudfile> [/Encoding <utf-8, etc>]");
            writer.WriteLine("      Returns: string");
            writer.WriteLine("   File WriteBytes");
            writer.WriteLine("      Writes a cloud file");
            writer.WriteLine("      Usage: garretec-cloud-io File WriteBytes /File <cloudfile> /Contents <base64encoded>");
            writer.WriteLine("   File WriteText");
            writer.WriteLine("      Writes a cloud file");
            writer.WriteLine("      Usage: garretec-cloud-io File WriteText /File <cloudfile> /Contents <string> [/Encoding <utf-8, etc>]");
            writer.WriteLine("   File BenchUpload");
            writer.WriteLine("      Performs an file upload benchmark test");
            writer.WriteLine("      Usage: garretec-cloud-io File BenchUpload /Path <cloudpath>");
            // Runs and Sizes are optional, and their defaults are stated inline.
            writer.WriteLine("             [/Runs <int>] (number of times to test against a given size, default 3)");
            writer.WriteLine("             [/Sizes <x,y,z> (sizes of files to test in MB, default \"1,2,4,8,16,32,64\")]");
            writer.WriteLine("   File BenchDownload");
            writer.WriteLine("      Performs an file download benchmark test");
            writer.WriteLine("      Usage: garretec-cloud-io File BenchDownload /Path <cloudpath>");
            writer.WriteLine("             [/Runs <int>] (number of times to test against a given size, default 3)");
            writer.WriteLine("             [/Sizes <x,y,z> (sizes of files to test in MB, default \"1,2,4,8,16,32,64\")]");
            writer.WriteLine("   File TuneUpload");
            // The tune commands sweep combinations of concurrency and transfer size for a single
            // file size.
            writer.WriteLine("      Runs multiple uploads with different tuning settings (only azure is currently supported)");
            writer.WriteLine("      Usage: garretec-cloud-io File TuneUpload /Path <cloudpath>");
            writer.WriteLine("             [/Runs <int>] (number of times to test against a given set of tuning parameters, default 3)");
            writer.WriteLine("             [/FileSize <x> (size of file to test in MB, default 64)]");
            writer.WriteLine("             [/Concurrencies <x,y,z> (max number of parrallel threads that may be used, default \"1,2,4,8,16,32\")]");
            writer.WriteLine("             [/TransferSizes <x,y,z> (max size of a transfer in MB, default \"1,2,4,8,16,32\")]");
            writer.WriteLine("   File TuneDownload");
            writer.WriteLine("      Runs multiple downloads with different tuning settings (only azure is currently supported)");
            writer.WriteLine("      Usage: garretec-cloud-io File TuneDownload /Path <cloudpath>");
            writer.WriteLine("             [/Runs <int>] (number of times to test against a given set of tuning parameters, default 3)");
            writer.WriteLine("             [/FileSize <x> (size of file to test in MB, default 64)]");
            writer.WriteLine("             [/Concurrencies <x,y,z> (max number of parrallel threads that may be used, default \"1,2,4,8,16,32\")]");
            writer.WriteLine("             [/TransferSizes <x,y,z> (max size of a transfer in MB, default \"1,2,4,8,16,32\")]");
            writer.WriteLine("Directory Subcommands:");
            writer.WriteLine("   Directory Download");
            writer.WriteLine("      Download the contents of a cloud folder");
            writer.WriteLine("      Usage: garretec-cloud-io Directory Download /Source <cloudfolder> /Destination <localfolder>");
            writer.WriteLine("   Directory Create");
            // For Google this matches GoogleDirectory.CreateDirectory, which writes an empty
            // marker object.
            writer.WriteLine("      Create a cloud folder (note that most cloud providers dirs are virtual, so this is all trickery)");
            writer.WriteLine("      Usage: garretec-cloud-io Directory Create /Folder <cloudfolder>");
            writer.WriteLine("   Directory Delete");
            writer.WriteLine("      Delete a cloud folder");
            // For Google, without /Recursive a folder that still holds items is left untouched and
            // no error is raised.
            writer.WriteLine("      Usage: garretec-cloud-io Directory Delete /Folder <cloudfolder> [/Recursive]");
            writer.WriteLine("   Directory Exists");
            writer.WriteLine("      Test if a cloud folder exists");
            writer.WriteLine("      Usage: garretec-cloud-io Directory Exists /Folder <cloudfolder>");
            writer.WriteLine("      Returns: True or False");
            writer.WriteLine("   Directory GetInfo");
            writer.WriteLine("      Returns a cloud files info");
            writer.WriteLine("      Usage: garretec-cloud-io Directory GetInfo /Folder <cloudfolder>");
            writer.WriteLine("      Returns: CreationTimeUtc\\r\\nFullName");
            writer.WriteLine("   Directory GetFolders");
            writer.WriteLine("      Searchs for folders");
            // The two accepted values are the names of System.IO.SearchOption.
            writer.WriteLine("      Usage: garretec-cloud-io Directory GetFolders /Folder <cloudfolder> [/SearchPattern <pattern>] [/SearchOption TopDirectoryOnly or AllDirectories] ");
            writer.WriteLine("      Returns: folder1\\r\\nfolder2\\r\\nfolderN\\r\\n");
            writer.WriteLine("   Directory GetFiles");
            writer.WriteLine("      Searchs for files");
            writer.WriteLine("      Usage: garretec-cloud-io Directory GetFiles /Folder <cloudfolder> [/SearchPattern <pattern>] [/SearchOption TopDirectoryOnly or AllDirectories] ");
            writer.WriteLine("      Returns: file1\\r\\nfile2\\r\\nfileN\\r\\n");
            writer.WriteLine("   Directory GetRegion");
            // For Google, GoogleDirectory.GetRegion always returns an empty string.
            writer.WriteLine("      Returns the region associationed with a cloud folder (S3 only)");
            writer.WriteLine("      Usage: garretec-cloud-io Directory GetRegion /Folder <cloudfolder>");
            writer.WriteLine("      Returns: region name");
            writer.WriteLine("   Directory GetBuckets");
            writer.WriteLine("      Returns buckets (or containers) associated with the provided credentials");
            writer.WriteLine("      Note: A folder shouldnt really be required, but the pathing info tells us which cloud to query");
            // For Google, the result is every bucket in the project named by the credential JSON.
            writer.WriteLine("      Usage: garretec-cloud-io Directory GetBuckets /Folder <cloudfolder>");
            writer.WriteLine("      Returns: bucket1\\r\\nbucket2\\r\\nbucketN\\r\\n");
        }
    }
}
