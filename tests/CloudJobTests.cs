/*
 * Each test starts the command-line program through Cli once for every store, using a fresh folder
 * from Cli.CloudFolder, and checks the exit code, standard output and standard error. A job is a
 * command, a subcommand, then /Option value pairs. A failure exits with -1. Fixtures are written
 * through the program itself, so a broken WriteText also shows up in later assertions.
 */
using Amazon.S3;
using Amazon.S3.Model;

namespace BrisaTec.Sys.Io.Cloud.Tests;

/// <summary>
/// Every File and Directory job on S3://, AZ:// and GS:// paths, run through the program against
/// the stand-ins: moto for S3, Azurite for Azure and stubs/gcs-standin.js for Google.
/// </summary>
public class CloudJobTests
{
    [Theory]
    [InlineData("S3")]
    [InlineData("AZ")]
    [InlineData("GS")]
    public void FileJobs(string store)
    {
        // Cli is disposed when the test ends. Its Local paths lie inside cli.Folder, which is also
        // the working folder for bare names.
        using var cli = new Cli();
        var folder = Cli.CloudFolder(store);
        var text = folder + "/dir/text.txt";

        // The é checks that text written and read without /Encoding goes through the same default
        // encoding both ways.
        Assert.Equal(0, cli.On(store, "File", "WriteText", "/File", text, "/Contents", "héllo").Code);
        Assert.Equal("héllo", cli.On(store, "File", "ReadText", "/File", text).Out);
        Assert.Equal(0, cli.On(store, "File", "WriteText", "/File", folder + "/utf16.txt", "/Contents", "héllo", "/Encoding", "utf-16").Code);
        // ReadBytes prints the raw content as base64, so the expected string is the UTF-16 bytes
        // as stored, compared as is.
        Assert.Equal("aADpAGwAbABvAA==", cli.On(store, "File", "ReadBytes", "/File", folder + "/utf16.txt").Out);
        // Reading with the same /Encoding gives back the original text.
        Assert.Equal("héllo", cli.On(store, "File", "ReadText", "/File", folder + "/utf16.txt", "/Encoding", "utf-16").Out);

        // /Contents of WriteBytes is base64; "AQID" is the three bytes 1, 2 and 3, as the local
        // test checks on disk.
        Assert.Equal(0, cli.On(store, "File", "WriteBytes", "/File", folder + "/bytes.bin", "/Contents", "AQID").Code);
        Assert.Equal("AQID", cli.On(store, "File", "ReadBytes", "/File", folder + "/bytes.bin").Out);

        // Exists gives its answer twice: as exit code 1 or 0, and as "True" or "False" on output.
        Assert.Equal((1, "True"), Exists(cli, store, text));
        Assert.Equal((0, "False"), Exists(cli, store, folder + "/dir/none.txt"));
        // A folder is no file, nor is a name that only begins another one.
        Assert.Equal((0, "False"), Exists(cli, store, folder + "/dir"));
        Assert.Equal((0, "False"), Exists(cli, store, folder + "/dir/text"));

        // GetInfo prints the creation time, then the full path, then the size in bytes. "héllo" is
        // 6 bytes in UTF-8 because é takes two.
        var info = cli.On(store, "File", "GetInfo", "/File", text).Lines;
        Assert.Equal(new[] { text, "6" }, info.Skip(1));
        // The creation time only has to lie within ten minutes of now, which leaves room for clock
        // differences between the test and the store.
        Assert.True(DateTime.TryParse(info[0], out var created) && Math.Abs((DateTime.UtcNow - created).TotalMinutes) < 10);

        // No /Overwrite is needed here because copy.txt does not exist yet.
        Assert.Equal(0, cli.On(store, "File", "Copy", "/Source", text, "/Destination", folder + "/copy.txt").Code);
        Assert.Equal("héllo", cli.On(store, "File", "ReadText", "/File", folder + "/copy.txt").Out);

        File.WriteAllText(cli.Local("up.txt"), "uploaded");
        // Upload creates the object under the new "up" folder, and Download creates the local
        // "down" folder as well.
        Assert.Equal(0, cli.On(store, "File", "Upload", "/Source", cli.Local("up.txt"), "/Destination", folder + "/up/up.txt").Code);
        Assert.Equal(0, cli.On(store, "File", "Download", "/Source", folder + "/up/up.txt", "/Destination", cli.Local("down/up.txt")).Code);
        Assert.Equal("uploaded", File.ReadAllText(cli.Local("down/up.txt")));

        // Without /Overwrite an existing local file is kept.
        File.WriteAllText(cli.Local("down/up.txt"), "kept");
        // The refused download exits with -1 and leaves the local file untouched.
        Assert.Equal(-1, cli.On(store, "File", "Download", "/Source", folder + "/copy.txt", "/Destination", cli.Local("down/up.txt")).Code);
        Assert.Equal("kept", File.ReadAllText(cli.Local("down/up.txt")));
        // The same download with /Overwrite replaces the local file with copy.txt's content.
        Assert.Equal(0, cli.On(store, "File", "Download", "/Source", folder + "/copy.txt", "/Destination", cli.Local("down/up.txt"), "/Overwrite").Code);
        Assert.Equal("héllo", File.ReadAllText(cli.Local("down/up.txt")));
        // A bare name is a file in the working folder.
        Assert.Equal(0, cli.On(store, "File", "Download", "/Source", folder + "/copy.txt", "/Destination", "copy.txt").Code);
        Assert.Equal("héllo", File.ReadAllText(cli.Local("copy.txt")));

        Assert.Equal(0, cli.On(store, "File", "Delete", "/File", folder + "/copy.txt").Code);
        Assert.Equal((0, "False"), Exists(cli, store, folder + "/copy.txt"));
        // Reading a deleted file fails with -1 rather than printing empty text.
        Assert.Equal(-1, cli.On(store, "File", "ReadText", "/File", folder + "/copy.txt").Code);
    }

    [Theory]
    [InlineData("S3")]
    [InlineData("AZ")]
    [InlineData("GS")]
    public void BenchJobsReportAndLeaveNoScratchFiles(string store)
    {
        using var cli = new Cli();
        var folder = Cli.CloudFolder(store);
        // The folder is created first, so the bench jobs have a place to write their scratch
        // objects.
        Assert.Equal(0, cli.On(store, "Directory", "Create", "/Folder", folder).Code);

        // /Sizes is a comma list of sizes in megabytes, reported as "Size: 1Mb", and /Runs is the
        // number of runs per size.
        var upload = cli.On(store, "File", "BenchUpload", "/Path", folder, "/Sizes", "1", "/Runs", "1");
        Assert.Equal(0, upload.Code);
        Assert.Contains("Report - Upload", upload.Out);
        Assert.Contains("Size: 1Mb", upload.Out);

        // With "1,2" both sizes are timed; the report must include the 2 MB one.
        var download = cli.On(store, "File", "BenchDownload", "/Path", folder, "/Sizes", "1,2", "/Runs", "1");
        Assert.Equal(0, download.Code);
        Assert.Contains("Report - Download", download.Out);
        Assert.Contains("Size: 2Mb", download.Out);

        // The recursive listing must be empty in the store, and no local scratch file may remain
        // in cli.Folder.
        Assert.Empty(cli.On(store, "Directory", "GetFiles", "/Folder", folder, "/SearchOption", "AllDirectories").Lines);
        Assert.Empty(Directory.GetFiles(cli.Folder, "*", SearchOption.AllDirectories));
    }

    [Theory]
    [InlineData("S3")]
    [InlineData("AZ")]
    [InlineData("GS")]
    public void DirectoryJobs(string store)
    {
        using var cli = new Cli();
        var folder = Cli.CloudFolder(store);
        // Writing sub/c.txt and sub/deep/d.txt is enough to make those folders exist; only "empty"
        // needs an explicit Create because it holds no file.
        foreach (var name in new[] { "a.txt", "b.log", "sub/c.txt", "sub/deep/d.txt" })
            Assert.Equal(0, cli.On(store, "File", "WriteText", "/File", $"{folder}/{name}", "/Contents", name).Code);
        Assert.Equal(0, cli.On(store, "Directory", "Create", "/Folder", folder + "/empty").Code);

        // Directory Exists runs through the local helper with the store's credential arguments
        // appended.
        Assert.Equal((1, "True"), LocalJobTests.Exists(cli, folder + "/empty", Cli.Credentials(store)));
        Assert.Equal((1, "True"), LocalJobTests.Exists(cli, folder + "/sub", Cli.Credentials(store)));
        // "su" is only a prefix of "sub" and must not count as a folder.
        Assert.Equal((0, "False"), LocalJobTests.Exists(cli, folder + "/su", Cli.Credentials(store)));
        // The second line of GetInfo is the folder's full path.
        Assert.Equal(folder + "/empty", cli.On(store, "Directory", "GetInfo", "/Folder", folder + "/empty").Lines[1]);

        // Without a search option only the direct subfolders come back, so "sub/deep" is absent
        // here.
        Assert.Equal(new[] { folder + "/empty", folder + "/sub" },
            cli.On(store, "Directory", "GetFolders", "/Folder", folder).Lines);
        // With AllDirectories the pattern "d*" reaches sub/deep; it is matched against the last
        // segment.
        Assert.Equal(new[] { folder + "/sub/deep" },
            cli.On(store, "Directory", "GetFolders", "/Folder", folder, "/SearchPattern", "d*", "/SearchOption", "AllDirectories").Lines);
        // Matching ignores case, so "*.TXT" finds a.txt. Only the top level is searched, which
        // leaves sub/c.txt out.
        Assert.Equal(new[] { folder + "/a.txt" },
            cli.On(store, "Directory", "GetFiles", "/Folder", folder, "/SearchPattern", "*.TXT").Lines);
        // Sorting makes the check independent of the order in which the store lists the nested
        // files.
        Assert.Equal(new[] { folder + "/a.txt", folder + "/sub/c.txt", folder + "/sub/deep/d.txt" },
            cli.On(store, "Directory", "GetFiles", "/Folder", folder, "/SearchPattern", "*.txt", "/SearchOption", "AllDirectories").Lines.Order());

        // The download rebuilds the store's relative paths under the local "copy" folder.
        Assert.Equal(0, cli.On(store, "Directory", "Download", "/Source", folder, "/Destination", cli.Local("copy")).Code);
        Assert.Equal("sub/deep/d.txt", File.ReadAllText(cli.Local("copy/sub/deep/d.txt")));
        Assert.Equal("b.log", File.ReadAllText(cli.Local("copy/b.log")));

        // Without /Recursive only a folder that holds nothing else goes.
        Assert.Equal(0, cli.On(store, "Directory", "Delete", "/Folder", folder + "/sub").Code);
        // The non-recursive delete exits with 0 even though "sub" stays because it holds files.
        Assert.Equal((1, "True"), LocalJobTests.Exists(cli, folder + "/sub", Cli.Credentials(store)));
        Assert.Equal(0, cli.On(store, "Directory", "Delete", "/Folder", folder + "/empty").Code);
        Assert.Equal((0, "False"), LocalJobTests.Exists(cli, folder + "/empty", Cli.Credentials(store)));
        // A recursive delete of the test folder removes everything and cleans up after the test.
        Assert.Equal(0, cli.On(store, "Directory", "Delete", "/Folder", folder, "/Recursive").Code);
        Assert.Equal((0, "False"), LocalJobTests.Exists(cli, folder, Cli.Credentials(store)));
    }

    [Theory]
    [InlineData("S3", "test-bucket", "us-east-1")]
    [InlineData("AZ", "test-container", "")]
    [InlineData("GS", "test-bucket", "")]
    public void BucketsAndRegion(string store, string bucket, string region)
    {
        // GetBuckets lists bucket or container names. GetRegion exits with 0 for every store and
        // prints the region for S3 only.
        using var cli = new Cli();
        var folder = Cli.CloudFolder(store);

        Assert.Contains(bucket, cli.On(store, "Directory", "GetBuckets", "/Folder", folder).Lines);
        var result = cli.On(store, "Directory", "GetRegion", "/Folder", folder);
        Assert.Equal((0, region), (result.Code, result.Out));
    }

    [Fact]
    public void AzureTuneJobsReportTheGridAndLeaveNoScratchFiles()
    {
        using var cli = new Cli();
        var folder = Cli.CloudFolder("AZ");

        // The same grid and checks apply to both directions.
        foreach (var job in new[] { "TuneUpload", "TuneDownload" })
        {
            // File size 1, concurrencies 1 and 2, transfer size 1 and one run give a grid of two
            // combinations.
            var result = cli.On("AZ", "File", job, "/Path", folder, "/FileSize", "1", "/Concurrencies", "1,2", "/TransferSizes", "1", "/Runs", "1");
            Assert.Equal(0, result.Code);
            Assert.Contains("fileSize      : 1", result.Out);
            // Besides the grid row for concurrency 2 and transfer size 1, a row with -1 for both
            // values must appear, and the report ends with a "tuned Concurrency:" line.
            Assert.Contains("Concurrency: -1 TransferSize: -1 Average:", result.Out);
            Assert.Contains("Concurrency: 2 TransferSize: 1 Average:", result.Out);
            Assert.Contains("tuned Concurrency:", result.Out);
        }

        // Like the bench jobs, the tune jobs must leave nothing behind in the store or in
        // cli.Folder.
        Assert.Empty(cli.On("AZ", "Directory", "GetFiles", "/Folder", folder, "/SearchOption", "AllDirectories").Lines);
        Assert.Empty(Directory.GetFiles(cli.Folder, "*", SearchOption.AllDirectories));
    }

    [Theory]
    [InlineData("S3")]
    [InlineData("GS")]
    public void TuneJobsAreAzureOnly(string store)
    {
        using var cli = new Cli();
        // Only /FileSize is given; S3 and Google reject the job anyway.
        var result = cli.On(store, "File", "TuneUpload", "/Path", Cli.CloudFolder(store), "/FileSize", "1");
        Assert.Equal(-1, result.Code);
        // The exception's type name appears in standard error.
        Assert.Contains("NotSupportedException", result.Error);
    }

    [Theory]
    [InlineData("S3")]
    [InlineData("AZ")]
    [InlineData("GS")]
    public void CopyAndUploadKeepAnExistingTargetWithoutOverwrite(string store)
    {
        using var cli = new Cli();
        var folder = Cli.CloudFolder(store);
        // The setup writes do not check their exit codes; a failed write shows up in the later
        // reads.
        cli.On(store, "File", "WriteText", "/File", folder + "/a.txt", "/Contents", "a");
        cli.On(store, "File", "WriteText", "/File", folder + "/b.txt", "/Contents", "b");
        File.WriteAllText(cli.Local("up.txt"), "up");

        // Copy inside the store refuses an existing target, and its error names an IOException.
        var refused = cli.On(store, "File", "Copy", "/Source", folder + "/a.txt", "/Destination", folder + "/b.txt");
        Assert.Equal(-1, refused.Code);
        Assert.Contains("IOException: The destination file already exists", refused.Error);
        Assert.Equal(-1, cli.On(store, "File", "Upload", "/Source", cli.Local("up.txt"), "/Destination", folder + "/b.txt").Code);
        // After both refusals b.txt still holds its original content.
        Assert.Equal("b", cli.On(store, "File", "ReadText", "/File", folder + "/b.txt").Out);

        // With /Overwrite both Copy and Upload replace the target.
        Assert.Equal(0, cli.On(store, "File", "Copy", "/Source", folder + "/a.txt", "/Destination", folder + "/b.txt", "/Overwrite").Code);
        Assert.Equal("a", cli.On(store, "File", "ReadText", "/File", folder + "/b.txt").Out);
        Assert.Equal(0, cli.On(store, "File", "Upload", "/Source", cli.Local("up.txt"), "/Destination", folder + "/b.txt", "/Overwrite").Code);
        Assert.Equal("up", cli.On(store, "File", "ReadText", "/File", folder + "/b.txt").Out);
    }

    [Fact]
    public void S3RecursiveDeleteOfABucketRootWithoutFolders()
    {
        // root-bucket is this test's alone: deleting a bucket's root lists it without any folder.
        using var cli = new Cli();
        Assert.Equal(0, cli.On("S3", "File", "WriteText", "/File", "S3://root-bucket/a.txt", "/Contents", "a").Code);
        // The folder is the bucket itself, with no key part.
        Assert.Equal(0, cli.On("S3", "Directory", "Delete", "/Folder", "S3://root-bucket", "/Recursive").Code);
        Assert.Equal((0, "False"), Exists(cli, "S3", "S3://root-bucket/a.txt"));
    }

    [Fact]
    public void S3ListingsGoPastTheFirstThousandKeys()
    {
        using var cli = new Cli();
        var folder = Cli.CloudFolder("S3");
        // The credential list is option and value pairs; index 1 is the access key, 3 the secret
        // key and 5 the service URL.
        var keys = Cli.Credentials("S3");
        // ForcePathStyle puts the bucket name in the URL path instead of the host name.
        using var client = new AmazonS3Client(keys[1], keys[3], new AmazonS3Config { ServiceURL = keys[5], ForcePathStyle = true });
        // 1001 objects are written straight through the SDK, eight at a time, which is faster than
        // running the program 1001 times. That is one more than the thousand keys a single S3 list
        // response returns at most.
        Parallel.For(0, 1001, new ParallelOptions { MaxDegreeOfParallelism = 8 }, i => client.PutObjectAsync(
            new PutObjectRequest { BucketName = "test-bucket", Key = $"{folder["S3://test-bucket/".Length..]}/{i}.txt", ContentBody = "" }).Wait());

        // All 1001 names must come back, so the listing has to follow on past the first page.
        Assert.Equal(1001, cli.On("S3", "Directory", "GetFiles", "/Folder", folder).Lines.Length);
        // The recursive delete must page too, or some objects would stay and Exists would still
        // report True.
        Assert.Equal(0, cli.On("S3", "Directory", "Delete", "/Folder", folder, "/Recursive").Code);
        Assert.Equal((0, "False"), LocalJobTests.Exists(cli, folder, Cli.Credentials("S3")));
    }

    [Fact]
    public void MissingCredentialsAreAskedFor()
    {
        using var cli = new Cli();
        var s3 = Cli.CloudFolder("S3") + "/a.txt";
        var azure = Cli.CloudFolder("AZ") + "/a.txt";
        var google = Cli.CloudFolder("GS") + "/a.txt";
        // These writes use the credentials that On supplies. Prompted then runs without them and
        // feeds the given text to standard input.
        cli.On("S3", "File", "WriteText", "/File", s3, "/Contents", "s3");
        cli.On("AZ", "File", "WriteText", "/File", azure, "/Contents", "az");
        cli.On("GS", "File", "WriteText", "/File", google, "/Contents", "gs");

        var keys = Cli.Credentials("S3");
        // S3 asks for the access key and the secret key on two input lines. The service URL is
        // still passed as an option. Prompts end without a newline, so the file content follows
        // them directly on output.
        var s3Result = cli.Prompted($"{keys[1]}\n{keys[3]}\n", "File", "ReadText", "/File", s3, "/S3ServiceUrl", keys[5]);
        Assert.Equal("Input S3AccessKey: Input S3SecretKey: s3", s3Result.Out);

        // Azure asks for one value, either an account name or a SAS URI.
        var azResult = cli.Prompted(Cli.Credentials("AZ")[1] + "\n", "File", "ReadText", "/File", azure);
        Assert.Equal("Input AzAccounName or AzSasUri: az", azResult.Out);

        // Google asks for its credential file.
        var gsResult = cli.Prompted(Cli.Credentials("GS")[1] + "\n", "File", "ReadText", "/File", google);
        Assert.Equal("Input GoCredFile: gs", gsResult.Out);
    }

    /// <summary>
    /// Returns the exit code and the output of a File Exists job as one pair.
    /// </summary>
    private static (int, string) Exists(Cli cli, string store, string file)
    {
        var result = cli.On(store, "File", "Exists", "/File", file);
        return (result.Code, result.Out);
    }
}
