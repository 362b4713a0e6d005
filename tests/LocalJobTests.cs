/*
 * Runs the program with Cli.Run on paths inside cli.Folder, with no store credentials, so every
 * job goes to the Win implementations. The tests check exit codes, output and the files on disk.
 * The Exists helper is also used by the cloud tests, which append a store's credential arguments
 * to it.
 */
using System.Text;

namespace BrisaTec.Sys.Io.Cloud.Tests;

/// <summary>
/// Help, Version, and the File and Directory jobs on local paths, which route to WinFile and
/// WinDirectory.
/// </summary>
public class LocalJobTests
{
    [Fact]
    public void HelpAndVersion()
    {
        using var cli = new Cli();

        // Help exits with 0 but writes its text to standard error.
        var help = cli.Run("Help");
        Assert.Equal(0, help.Code);
        Assert.Contains("Usage: garretec-cloud-io File Copy /Source", help.Error);

        // Without arguments, and for a command without its subcommand, Help is printed too.
        Assert.Contains("Directory Subcommands:", cli.Run().Error);
        Assert.Contains("Directory Subcommands:", cli.Run("File").Error);

        // The command name "version" is accepted in lower case. It prints a four-part number
        // followed by " .net".
        var version = cli.Run("version");
        Assert.Equal(0, version.Code);
        Assert.Matches(@"^\d+\.\d+\.\d+\.\d+ \.net$", version.Out);
    }

    [Fact]
    public void FileJobs()
    {
        using var cli = new Cli();
        var text = cli.Local("a/text.txt");

        // WriteText creates the missing parent folder "a".
        Assert.Equal(0, cli.Run("File", "WriteText", "/File", text, "/Contents", "héllo").Code);
        Assert.Equal("héllo", cli.Run("File", "ReadText", "/File", text).Out);
        Assert.Equal(0, cli.Run("File", "WriteText", "/File", text, "/Contents", "héllo", "/Encoding", "utf-16").Code);
        Assert.Equal(Encoding.Unicode.GetBytes("\uFEFFhéllo"), File.ReadAllBytes(text));
        // The byte-order mark is not part of the text that is read back.
        Assert.Equal("héllo", cli.Run("File", "ReadText", "/File", text, "/Encoding", "utf-16").Out);

        var bytes = cli.Local("b/bytes.bin");
        // "AQID" is base64 for the bytes 1, 2 and 3, which gives the size "3" that GetInfo
        // reports.
        Assert.Equal(0, cli.Run("File", "WriteBytes", "/File", bytes, "/Contents", "AQID").Code);
        Assert.Equal("AQID", cli.Run("File", "ReadBytes", "/File", bytes).Out);

        var exists = cli.Run("File", "Exists", "/File", bytes);
        Assert.Equal((1, "True"), (exists.Code, exists.Out));
        var missing = cli.Run("File", "Exists", "/File", cli.Local("none.txt"));
        Assert.Equal((0, "False"), (missing.Code, missing.Out));

        var info = cli.Run("File", "GetInfo", "/File", bytes);
        // The first line is the creation time and is skipped; the full path and the size follow.
        Assert.Equal(new[] { bytes, "3" }, info.Lines.Skip(1));

        var copy = cli.Local("c/copy.bin");
        // On local paths Copy, Upload and Download are all plain file copies, and each creates its
        // target folder.
        Assert.Equal(0, cli.Run("File", "Copy", "/Source", bytes, "/Destination", copy).Code);
        Assert.Equal(0, cli.Run("File", "Upload", "/Source", bytes, "/Destination", cli.Local("up/up.bin")).Code);
        Assert.Equal(0, cli.Run("File", "Download", "/Source", copy, "/Destination", cli.Local("down.bin")).Code);
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(cli.Local("up/up.bin")));
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(cli.Local("down.bin")));

        // Without /Overwrite an existing target is kept and the job fails.
        Assert.Equal(-1, cli.Run("File", "Copy", "/Source", text, "/Destination", copy).Code);
        // The refused copy left the earlier bytes in place.
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(copy));
        Assert.Equal(0, cli.Run("File", "Copy", "/Source", text, "/Destination", copy, "/Overwrite").Code);

        Assert.Equal(0, cli.Run("File", "Delete", "/File", copy).Code);
        Assert.False(File.Exists(copy));
    }

    [Fact]
    public void BenchJobsReportAndLeaveNoScratchFiles()
    {
        using var cli = new Cli();
        // The bench target has to exist before the jobs run.
        var target = cli.Local("bench");
        Directory.CreateDirectory(target);

        var upload = cli.Run("File", "BenchUpload", "/Path", target, "/Sizes", "1", "/Runs", "1");
        Assert.Equal(0, upload.Code);
        Assert.Contains("Report - Upload", upload.Out);
        Assert.Contains("Size: 1Mb", upload.Out);

        var download = cli.Run("File", "BenchDownload", "/Path", target, "/Sizes", "1,2", "/Runs", "1");
        Assert.Equal(0, download.Code);
        Assert.Contains("Report - Download", download.Out);
        Assert.Contains("Size: 2Mb", download.Out);

        // Directory.GetFiles counts only files, so the bench folder itself may remain as long as
        // it is empty.
        Assert.Empty(Directory.GetFiles(cli.Folder, "*", SearchOption.AllDirectories));
    }

    [Fact]
    public void DirectoryJobs()
    {
        using var cli = new Cli();
        var root = cli.Local("root");

        // Create also makes the missing "root" folder above "empty".
        Assert.Equal(0, cli.Run("Directory", "Create", "/Folder", Path.Combine(root, "empty")).Code);
        File.WriteAllText(cli.Local("root/a.txt"), "a");
        File.WriteAllText(cli.Local("root/b.log"), "b");
        Directory.CreateDirectory(cli.Local("root/sub/deep"));
        File.WriteAllText(cli.Local("root/sub/deep/c.txt"), "c");

        Assert.Equal((1, "True"), Exists(cli, root));
        Assert.Equal((0, "False"), Exists(cli, cli.Local("none")));
        // The second line of GetInfo is the full path.
        Assert.Equal(root, cli.Run("Directory", "GetInfo", "/Folder", root).Lines[1]);

        // Only the direct subfolders are listed, so root/sub/deep is absent.
        Assert.Equal(new[] { cli.Local("root/empty"), cli.Local("root/sub") },
            cli.Run("Directory", "GetFolders", "/Folder", root).Lines);
        Assert.Equal(new[] { cli.Local("root/sub/deep") },
            cli.Run("Directory", "GetFolders", "/Folder", root, "/SearchPattern", "d*", "/SearchOption", "AllDirectories").Lines);
        // Only the top level is searched, so root/sub/deep/c.txt is left out.
        Assert.Equal(new[] { cli.Local("root/a.txt") },
            cli.Run("Directory", "GetFiles", "/Folder", root, "/SearchPattern", "*.txt").Lines);
        Assert.Equal(new[] { cli.Local("root/a.txt"), cli.Local("root/sub/deep/c.txt") },
            cli.Run("Directory", "GetFiles", "/Folder", root, "/SearchPattern", "*.txt", "/SearchOption", "AllDirectories").Lines);

        // A relative source whose name comes again inside it: only the leading one is replaced.
        File.WriteAllText(cli.Local("root/sub/root.log"), "r");
        // "root" and "copy" are relative, so they are resolved against the working folder
        // cli.Folder.
        Assert.Equal(0, cli.Run("Directory", "Download", "/Source", "root", "/Destination", "copy").Code);
        Assert.Equal("c", File.ReadAllText(cli.Local("copy/sub/deep/c.txt")));
        // root/sub/root.log becomes copy/sub/root.log, so the "root" inside the file name is not
        // replaced.
        Assert.Equal("r", File.ReadAllText(cli.Local("copy/sub/root.log")));
        // Empty folders are copied as well.
        Assert.True(Directory.Exists(cli.Local("copy/empty")));

        // Without /Recursive only an empty folder goes.
        Assert.Equal(0, cli.Run("Directory", "Delete", "/Folder", root).Code);
        // The job still exits with 0 even though the folder stays.
        Assert.True(Directory.Exists(root));
        Assert.Equal(0, cli.Run("Directory", "Delete", "/Folder", cli.Local("root/empty")).Code);
        Assert.False(Directory.Exists(cli.Local("root/empty")));
        Assert.Equal(0, cli.Run("Directory", "Delete", "/Folder", root, "/Recursive").Code);
        Assert.False(Directory.Exists(root));
    }

    [Fact]
    public void MissingRequiredOptionIsReported()
    {
        using var cli = new Cli();

        // A missing /Contents fails with -1 and names the parameter on standard error.
        var file = cli.Run("File", "WriteText", "/File", cli.Local("a.txt"));
        Assert.Equal(-1, file.Code);
        Assert.Contains("parameter Contents is required", file.Error);

        var directory = cli.Run("Directory", "Download", "/Source", cli.Folder);
        Assert.Equal(-1, directory.Code);
        Assert.Contains("parameter Destination is required", directory.Error);
    }

    /// <summary>
    /// With no credential arguments it checks a local folder. Returns the exit code and the output
    /// as one pair.
    /// </summary>
    internal static (int, string) Exists(Cli cli, string folder, params string[] credentials)
    {
        var result = cli.Run(new[] { "Directory", "Exists", "/Folder", folder }.Concat(credentials).ToArray());
        return (result.Code, result.Out);
    }
}
