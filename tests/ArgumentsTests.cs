using System.Text;
using BrisaTec.Sys.Io.Cloud.Program;

namespace BrisaTec.Sys.Io.Cloud.Tests;

/// <summary>
/// How Arguments reads the command line: the option forms, flags, numbers and the fallbacks to Help.
/// </summary>
public class ArgumentsTests
{
    [Fact]
    public void OptionFormsAndPrefixes()
    {
        var arguments = new Arguments(new[]
        {
            "file", "writetext", "/File", "a.txt", "-Contents:\"a b\"", "--Encoding", "utf-16", "/Destination:",
            "/S3ServiceUrl", "http://127.0.0.1:1", "--FileSize:7", "/sizes", "1,2"
        });

        Assert.Equal((Command.File, Subcommand.WriteText), (arguments.Command, arguments.Subcommand));
        Assert.Equal("a.txt", arguments.File);
        Assert.Equal("a b", arguments.Contents);
        Assert.Equal(Encoding.Unicode, arguments.Encoding);
        Assert.Equal("", arguments.Destination);
        Assert.Equal("http://127.0.0.1:1", arguments.S3ServiceUrl);
        Assert.Equal(7, arguments.Size);
        Assert.Equal("1,2", arguments.Sizes);
        Assert.Null(arguments.Source);

        // Short names work as well, and the documented /FileSize and the older /Size both reach Size.
        var shortNames = new Arguments(new[] { "Directory", "GetFiles", "-L", "S3://b/d", "/SP", "*.txt", "/SO", "alldirectories", "/ZE", "3" });
        Assert.Equal(("S3://b/d", "*.txt", SearchOption.AllDirectories, 3),
            (shortNames.Folder, shortNames.SearchPattern, shortNames.SearchOption, shortNames.Size));
    }

    [Fact]
    public void FlagsNumbersAndDefaults()
    {
        var flags = new Arguments(new[] { "Directory", "Delete", "/Folder", "d", "--recursive", "-O", "/Runs", "x" });
        Assert.True(flags.Recursive);
        Assert.True(flags.Overwrite);
        Assert.Equal(0, flags.Runs);
        Assert.Null(flags.SearchOption);

        var none = new Arguments(new[] { "File", "Copy", "/Source", "%HOME%/a", "/Runs", "4" });
        Assert.False(none.Overwrite);
        Assert.False(none.Recursive);
        Assert.Equal(4, none.Runs);
        Assert.Equal(Environment.GetEnvironmentVariable("HOME") + "/a", none.Source);

        // A third argument alone is taken as the file.
        Assert.Equal("a.txt", new Arguments(new[] { "File", "Exists", "a.txt" }).File);
        // Not when it is an option: a file named in it, or a flag.
        Assert.Equal("a.txt", new Arguments(new[] { "File", "Exists", "/File:a.txt" }).File);
        Assert.Null(new Arguments(new[] { "File", "Exists", "-O" }).File);
    }

    [Fact]
    public void CommandFallsBackToHelp()
    {
        Assert.Equal(Command.Help, new Arguments(Array.Empty<string>()).Command);
        Assert.Equal(Command.Help, new Arguments(new[] { "Nothing" }).Command);
        Assert.Equal(Command.Help, new Arguments(new[] { "File" }).Command);
        Assert.Equal(Command.Help, new Arguments(new[] { "File", "Move", "/Source", "a" }).Command);
        Assert.Equal(Command.Help, new Arguments(new[] { "File", "Exists", "/File", "a", "/Help" }).Command);
        Assert.Equal(Command.Version, new Arguments(new[] { "VERSION" }).Command);
    }
}
