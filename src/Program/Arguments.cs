/*
 * Turns a command-line array into a settings object for the cloud file tool: a command, a
 * subcommand and named options. Initialize parses the first two arguments as enums and stops
 * early, leaving Command at Help, when either is missing or unparsable. Only after both parse does
 * it ask ArgumentParser for the named options. Paths then get environment variables expanded,
 * numbers and flags fall back to 0 or false, and Encoding and SearchOption stay null when absent
 * or invalid. Print echoes the settings, skipping unset values and masking secret keys.
 */
using System.Text;
using BrisaTec.Sys.Io.Cloud.Framework;

namespace BrisaTec.Sys.Io.Cloud.Program;

#pragma warning disable CS8618
/// <summary>
/// Properties are public and settable because Credential.Assign writes prompted credentials back
/// into them after parsing.
/// </summary>
internal class Arguments
{
    /// <summary>
    /// Passed to ArgumentParser as its list of option prefixes.
    /// </summary>
    internal static readonly string[] ValidPrefixes = { "/", "-", "--" };

    /// <summary>
    /// Only Command is set, so every other property, RawArgs included, keeps its default.
    /// </summary>
    public Arguments()
    {
        Command = Command.Help;
    }

    /// <summary>
    /// Options are parsed only when the first argument is File or Directory and the second is a
    /// valid subcommand. Version needs nothing more; otherwise Command stays Help and every other
    /// property keeps its default.
    /// </summary>
    public Arguments(string[] args)
    {
        // Set here as well as at the end of Initialize because the early returns there skip that
        // later assignment; without this line RawArgs would stay null for a Help or Version
        // result.
        RawArgs = args;
        Command = Command.Help; // Default command if not provided
        Initialize(args);
    }

    public string[] RawArgs { get; set; }
    public Command Command { get; set; }
    public Subcommand Subcommand { get; set; }
    public string File { get; set; }
    public string Path { get; set; }
    /// <summary>
    /// Runs, Size and the Az* integers read 0 when their option was missing or not an integer, so 0
    /// also means not given.
    /// </summary>
    public int Runs { get; set; }
    public string Sizes { get; set; }
    public int Size { get; set; }
    public string Source { get; set; }
    public string Destination { get; set; }
    public bool Overwrite { get; set; }
    /// <summary>
    /// Null unless an Encoding option was given.
    /// </summary>
    public Encoding? Encoding { get; set; }
    public string Contents { get; set; }
    public bool Help { get; set; }
    public string Folder { get; set; }
    public bool Recursive { get; set; }
    public string SearchPattern { get; set; }
    /// <summary>
    /// Null when the option was missing or matched no enum name; CommandDirectory then falls back
    /// to TopDirectoryOnly.
    /// </summary>
    public SearchOption? SearchOption { get; set; }

    public string S3AccessKey { get; set; }
    public string S3SecretKey { get; set; }
    public string S3ServiceUrl { get; set; }

    public string AzAccountName { get; set; }
    public string AzAccountKey { get; set; }
    public string AzSasUri { get; set; }
    public int AzMaximumConcurrency { get; set; }
    public int AzInitialTransferSizeMb { get; set; }
    public int AzMaximumTransferSizeMb { get; set; }
    public string AzEndpointSuffix { get; set; }


    public string GoCredFile { get; set; }
    public string Concurrencies { get; set; }
    public string TransferSizes { get; set; }

    /// <summary>
    /// Each early return leaves only Command set, to Help or Version; the option values are
    /// assigned together at the end, so either all of them are set or all keep their defaults.
    /// </summary>
    private void Initialize(string[] args)
    {
        Command = Command.Help; // Default command if not provided
        // check if no arguments, set Command as Help and return
        if (args == null || args.Length == 0)
        {
            return;
        }
        // Try to parse the first argument as a Command
        if (!Enum.TryParse(args.FirstOrDefault(), true, out Command command) || command == Command.Help)
        {
            // Matching ignores case, so "FILE" and "file" both parse; an explicit Help returns
            // here with nothing else read.
            return;
        }
        // Version takes no subcommand
        if (command == Command.Version)
        {
            // Returning here means any further arguments, even a help flag, are ignored for
            // Version.
            Command = command;
            return;
        }
        // Assuing file and directory functions
        // We also have Subcommand
        if (!Enum.TryParse(args.Skip(1).FirstOrDefault(), true, out Subcommand subcommand))
        {
            // The subcommand must be the second argument: for args {"file"} FirstOrDefault yields
            // null, TryParse fails, and the result is Help, not File.
            return;
        }

        // The parser gets the whole array, command and subcommand included, and compares option
        // names without regard to case.
        var argumentParser = new ArgumentParser(ValidPrefixes, args, StringComparison.InvariantCultureIgnoreCase);

        // The leading true marks the flag options Overwrite, Help and Recursive; each result is a
        // string, and the code below treats null as not given.
        var file = argumentParser.Parse(false, "File", "F");
        var path = argumentParser.Parse(false, "Path", "P");
        var runs = argumentParser.Parse(false, "Runs", "R");
        var sizes = argumentParser.Parse(false, "Sizes", "Z");
        // Help documents Size as FileSize; its short name is "ZE" because "Z" already belongs to Sizes.
        var size = argumentParser.Parse(false, "FileSize", "Size", "ZE");
        var source = argumentParser.Parse(false, "Source", "S");
        var destination = argumentParser.Parse(false, "Destination", "D");
        var overwrite = argumentParser.Parse(true, "Overwrite", "O");
        var encoding = argumentParser.Parse(false, "Encoding", "E");
        var contents = argumentParser.Parse(false, "Contents", "C");
        var help = argumentParser.Parse(true, "Help", "H");

        var folder = argumentParser.Parse(false, "Folder", "L");
        var recursive = argumentParser.Parse(true, "Recursive", "R");
        var searchPattern = argumentParser.Parse(false, "SearchPattern", "SP");
        var searchOption = argumentParser.Parse(false, "SearchOption", "SO");
        var s3AccessKey = argumentParser.Parse(false, "S3AccessKey", "S3A");
        var s3SecretKey = argumentParser.Parse(false, "S3SecretKey", "S3S");
        var s3ServiceUrl = argumentParser.Parse(false, "S3ServiceUrl", "S3U");

        var azAccountName = argumentParser.Parse(false, "AzAccountName", "AZN");
        var azAccountKey = argumentParser.Parse(false, "AzAccountKey", "AZK");
        var azSasUri = argumentParser.Parse(false, "AzSasUri", "AZS");
        var azMaximumConcurrency = argumentParser.Parse(false, "AzMaximumConcurrency", "AZMC");
        var azInitialTransferSizeMb = argumentParser.Parse(false, "AzInitialTransferSizeMb", "AZITS");
        var azMaximumTransferSizeMb = argumentParser.Parse(false, "AzMaximumTransferSizeMb", "AZMTS");
        var azEndpointSuffix = argumentParser.Parse(false, "AzEndpointSuffix", "AZE");
        var goCredFile = argumentParser.Parse(false, "GoCredFile", "GOC");
        var concurrencies = argumentParser.Parse(false, "Concurrencies", "CON");
        var transferSizes = argumentParser.Parse(false, "TransferSizes", "TS");


        // blind vaiable, ignore it: a lone third argument is the file, unless it is an option
        if (args.Length == 3 && file == null && overwrite == null && help == null && recursive == null)
        {
            // Example: {"file", "exists", "report.txt"} has three items and no File option, so
            // File becomes "report.txt"; the flag checks stop this when the third item was
            // recognized as one of those flags.
            file = args.Skip(2).FirstOrDefault();
        }

        if (file != null)
        {
            // Expands %NAME% references, e.g. "%TEMP%\out.txt" becomes the value of TEMP followed
            // by \out.txt; Path, Source, Destination, GoCredFile and Folder get the same
            // treatment, but Contents and SearchPattern do not.
            file = Environment.ExpandEnvironmentVariables(file);
        }

        if (path != null)
        {
            path = Environment.ExpandEnvironmentVariables(path);
        }

        // int.TryParse also fails on null, so an absent FileSize gives 0, and so does text such as
        // "10MB".
        if (!int.TryParse(size, out var intSize))
        {
            intSize = 0; // Default value if parsing fails
        }

        if (!int.TryParse(runs, out var intRuns))
        {
            intRuns = 0; // Default value if parsing fails
        }

        if (source != null)
        {
            source = Environment.ExpandEnvironmentVariables(source);
        }

        if (destination != null)
        {
            destination = Environment.ExpandEnvironmentVariables(destination);
        }

        if (goCredFile != null)
        {
            goCredFile = Environment.ExpandEnvironmentVariables(goCredFile);
        }

        if (folder != null)
        {
            folder = Environment.ExpandEnvironmentVariables(folder);
        }

        // bool.TryParse accepts only true or false, in any case, so any other string from the
        // parser leaves the flag false.
        if (!bool.TryParse(overwrite, out var boolOverwrite))
        {
            boolOverwrite = false; // Default
        }

        Encoding myEncoding = null;
        // Encoding.GetEncoding throws for a name it does not know, so an unknown Encoding option
        // makes the constructor throw instead of falling back.
        if (!string.IsNullOrEmpty(encoding))
        {
            // Get as encoding
            myEncoding = Encoding.GetEncoding(encoding);
        }

        if (!bool.TryParse(help, out var boolHelp))
        {
            boolHelp = false; // Default
        }

        // Unlike the early returns, a help flag still lets every option below be assigned; only
        // Command becomes Help, and Subcommand is kept.
        if (boolHelp)
        {
            // Set command to Help if help is true
            command = Command.Help;
        }

        if (!bool.TryParse(recursive, out var boolRecursive))
        {
            boolRecursive = false; // Default
        }

        SearchOption? mySearchOption = null;
        // With ignoreCase true, "alldirectories" maps to AllDirectories; null or unknown text
        // leaves the value null.
        if (Enum.TryParse(searchOption, true, out SearchOption parsedSearchOption))
        {
            mySearchOption = parsedSearchOption;
        }

        // Credential.Assign hands these Azure values to AzureConfiguration even when they are 0.
        if (!int.TryParse(azMaximumConcurrency, out var azMaxConcurrency))
        {
            azMaxConcurrency = 0;
        }

        if (!int.TryParse(azInitialTransferSizeMb, out var azInitialTransferSize))
        {
            azInitialTransferSize = 0;
        }

        if (!int.TryParse(azMaximumTransferSizeMb, out var azMaxTransferSize))
        {
            azMaxTransferSize = 0;
        }

        // Assign values to properties
        RawArgs = args;
        Command = command;
        Subcommand = subcommand;
        File = file;
        Path = path;
        Runs = intRuns;
        Sizes = sizes;
        Size = intSize;
        Source = source;
        Destination = destination;
        Overwrite = boolOverwrite;
        Encoding = myEncoding;
        Contents = contents;
        Help = boolHelp;
        Folder = folder;
        Recursive = boolRecursive;
        SearchPattern = searchPattern;
        SearchOption = mySearchOption;
        S3AccessKey = s3AccessKey;
        S3SecretKey = s3SecretKey;
        S3ServiceUrl = s3ServiceUrl;
        AzAccountName = azAccountName;
        AzAccountKey = azAccountKey;
        AzSasUri = azSasUri;
        AzMaximumConcurrency = azMaxConcurrency;
        AzInitialTransferSizeMb = azInitialTransferSize;
        AzMaximumTransferSizeMb = azMaxTransferSize;
        AzEndpointSuffix = azEndpointSuffix;
        GoCredFile = goCredFile;
        Concurrencies = concurrencies;
        TransferSizes = transferSizes;
    }

    /// <summary>
    /// Writes one line for each value that is set; empty strings, zero numbers, false flags and a
    /// null Encoding or SearchOption are skipped, while args and command are always written.
    /// </summary>
    public void Print(TextWriter writer)
    {
        writer.WriteLine("args        : " + string.Join(" ", RawArgs));
        writer.WriteLine($"command     : {Command}");
        if (!string.IsNullOrEmpty(File))
        {
            writer.WriteLine("file        : " + File);
        }
        if (!string.IsNullOrEmpty(Path))
        {
            writer.WriteLine("path        : " + Path);
        }
        if (Runs != 0)
        {
            writer.WriteLine($"runs        : {Runs}");
        }
        if (!string.IsNullOrEmpty(Sizes))
        {
            writer.WriteLine("sizes       : " + Sizes);
        }
        if (Size != 0)
        {
            writer.WriteLine($"size        : {Size}");
        }
        if (!string.IsNullOrEmpty(Source))
        {
            writer.WriteLine("source      : " + Source);
        }
        if (!string.IsNullOrEmpty(Destination))
        {
            writer.WriteLine("destination : " + Destination);
        }
        if (Overwrite)
        {
            writer.WriteLine($"overwrite   : {Overwrite}");
        }
        if (Encoding != null)
        {
            writer.WriteLine($"encoding    : {Encoding}");
        }
        if (!string.IsNullOrEmpty(Contents))
        {
            writer.WriteLine("contents    : " + Contents);
        }
        if (Help)
        {
            writer.WriteLine($"help        : {Help}");
        }
        if (!string.IsNullOrEmpty(Folder))
        {
            writer.WriteLine("folder      : " + Folder);
        }
        if (Recursive)
        {
            writer.WriteLine($"recursive   : {Recursive}");
        }
        if (!string.IsNullOrEmpty(SearchPattern))
        {
            writer.WriteLine("srchpattern : " + SearchPattern);
        }
        if (SearchOption != null)
        {
            writer.WriteLine($"srchoption  : {SearchOption}");
        }

        if (!string.IsNullOrEmpty(S3AccessKey))
        {
            writer.WriteLine("s3accesskey  : " + S3AccessKey);
        }
        if (!string.IsNullOrEmpty(S3SecretKey))
        {
            // TakeLast is StringExtensions.TakeLast here, so the last five characters are printed.
            writer.WriteLine("s3secretkey  : xxxxx" + S3SecretKey.TakeLast(5));
        }
        if (!string.IsNullOrEmpty(S3ServiceUrl))
        {
            writer.WriteLine("s3ServiceUrl : " + S3ServiceUrl);
        }
        if (!string.IsNullOrEmpty(AzAccountName))
        {
            writer.WriteLine("azacctname  : " + AzAccountName);
        }
        if (!string.IsNullOrEmpty(AzAccountKey))
        {
            // Same masking as the S3 secret: a fixed xxxxx prefix followed by the key's last five
            // characters.
            writer.WriteLine("azacctkey   : xxxxx" + AzAccountKey.TakeLast(5));
        }
        if (!string.IsNullOrEmpty(AzSasUri))
        {
            // The SAS URI is written only after MaskSasUri has processed it.
            writer.WriteLine("azsasuri    : " + AzSasUri.MaskSasUri());
        }
        // The Azure tuning numbers appear only when nonzero, matching their 0 default.
        if (AzMaximumConcurrency != 0)
        {
            writer.WriteLine($"AzMaximumConcurrency   : {AzMaximumConcurrency}");
        }
        if (AzInitialTransferSizeMb != 0)
        {
            writer.WriteLine($"AzInitialTransferSizeMb : {AzInitialTransferSizeMb}");
        }
        if (AzMaximumTransferSizeMb != 0)
        {
            writer.WriteLine($"AzMaximumTransferSizeMb  : {AzMaximumTransferSizeMb}");
        }
        if (!string.IsNullOrEmpty(AzEndpointSuffix))
        {
            writer.WriteLine("azendpoint  : " + AzEndpointSuffix);
        }
        if (!string.IsNullOrEmpty(GoCredFile))
        {
            writer.WriteLine("gocredfile  : " + GoCredFile);
        }
    }
}
#pragma warning restore CS8618
