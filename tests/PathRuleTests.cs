/*
 * Calls the static path helpers and the IPath classes directly, without running the program.
 * Scheme detection must ignore case, and parsing must keep the prefix as typed. Conversions
 * between keys, relative paths and full paths are checked with worked inputs, and so are wildcard
 * matching on the last segment and both forms of the Azure connection string.
 */
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;

namespace BrisaTec.Sys.Io.Cloud.Tests;

/// <summary>
/// The path rules of S3Util, AzureUtil and GoogleUtil and of the path classes built on them, and
/// the Azure connection string.
/// </summary>
public class PathRuleTests
{
    [Fact]
    public void SchemesAndParsing()
    {
        // Case does not matter in the scheme. A path that only holds "gs" as a folder name is not
        // Google, and null gives false instead of throwing.
        Assert.True(S3Util.IsS3("s3://b/k"));
        Assert.True(AzureUtil.IsAzure("Az://c/k"));
        Assert.True(GoogleUtil.IsGoogle("GS://b"));
        Assert.False(S3Util.IsS3("GS://b/k"));
        Assert.False(GoogleUtil.IsGoogle("/tmp/gs/b"));
        Assert.False(AzureUtil.IsAzure(null));

        // The prefix keeps the scheme's spelling and its "://".
        S3Util.ParseKey("s3://bucket/dir/a.txt", out var prefix, out var bucket, out var key);
        Assert.Equal(("s3://", "bucket", "dir/a.txt"), (prefix, bucket, key));
        // The bucket ends at a backslash as well as at a slash, but the key keeps its backslashes
        // as typed.
        GoogleUtil.ParseKey(@"GS://bucket\dir\a.txt", out prefix, out bucket, out key);
        Assert.Equal(("GS://", "bucket", @"dir\a.txt"), (prefix, bucket, key));
        // A path with no key part gives an empty key.
        AzureUtil.ParseKey("AZ://container", out prefix, out bucket, out key);
        Assert.Equal(("AZ://", "container", ""), (prefix, bucket, key));

        // Without the scheme there is no bucket: all of it is the key, as GooglePath expects.
        GoogleUtil.ParseKey("dir/a.txt", out prefix, out bucket, out key);
        Assert.Equal(("", "", "dir/a.txt"), (prefix, bucket, key));
    }

    [Fact]
    public void KeysAndFolders()
    {
        // Backslashes become slashes and the leading separator is dropped.
        Assert.Equal("dir/a.txt", S3Util.ToAmazonPath(@"\dir\a.txt"));
        // The leading slash is dropped, but a trailing slash stays, so folder keys survive.
        Assert.Equal("dir/sub/", AzureUtil.ToAzureFile("/dir/sub/"));
        Assert.Equal("dir/a.txt", GoogleUtil.ToGoogleFile("dir/a.txt"));
        // A doubled trailing backslash becomes a single trailing slash.
        Assert.Equal("dir/", GoogleUtil.ToGooglePath(@"dir\\"));
        Assert.Equal("", GoogleUtil.ToGooglePath(""));
        // The reverse conversion turns slashes into backslashes.
        Assert.Equal(@"dir\sub\a.txt", GoogleUtil.ToWinRelativePath("dir/sub/a.txt"));
    }

    [Fact]
    public void FullPathsKeepTheFormTyped()
    {
        // The relative path replaces the key after the bucket, and the result keeps initialPath's
        // lower-case scheme and backslashes.
        Assert.Equal(@"gs://b\dir\sub\a.txt", GoogleUtil.WinPathToGooglePath(@"dir\sub\a.txt", @"gs://b\dir"));
        // With slashes in initialPath the result uses slashes, and its trailing slash is not
        // carried over.
        Assert.Equal("GS://b/dir/sub", GoogleUtil.WinPathToGooglePath(@"dir\sub", "GS://b/dir/"));
        Assert.Equal("AZ://c/other/a.txt", AzureUtil.WinPathToAzurePath(@"other\a.txt", "AZ://c/dir"));
        // The drive-style "b:\" is replaced by the initial path, and backslashes become slashes.
        Assert.Equal("S3://b/dir/a.txt", S3Util.S3InfoFullNameToPath(@"b:\dir\a.txt", "b", "S3://b"));
        // An empty key gives the bucket root alone, and the key of initialPath is dropped.
        Assert.Equal("GS://b", GoogleUtil.ToSameAsInitialPath("", "GS://b/a.txt"));
    }

    [Fact]
    public void PathClassesFollowTheSameRules()
    {
        // Each implementation is paired with its scheme, and all of them must give the same
        // answers.
        IPath[] paths = { new S3Path(), new AzurePath(), new GooglePath() };
        foreach (var (path, scheme) in paths.Zip(new[] { "S3", "AZ", "GS" }))
        {
            Assert.Equal($"{scheme}://b/dir/f.txt", path.Combine($"{scheme}://b/dir", "f.txt"));
            // Combining onto a bucket root adds exactly one slash.
            Assert.Equal($"{scheme}://b/f.txt", path.Combine($"{scheme}://b", "f.txt"));
            Assert.Equal($"{scheme}://b/dir", path.GetDirectoryName($"{scheme}://b/dir/f.txt"));
            Assert.Equal("f.txt", path.GetFileName($"{scheme}://b/dir/f.txt"));
            // GetFileName also works on a path without a scheme.
            Assert.Equal("a", path.GetFileName("/tmp/a"));
            path.Parse($"{scheme}://b/dir/f.txt", out var cloud, out var bucket, out var key);
            // Parse gives the scheme without its "://".
            Assert.Equal((scheme, "b", "dir/f.txt"), (cloud, bucket, key));
        }
    }

    [Fact]
    public void WildCardsMatchTheLastSegmentIgnoringCase()
    {
        var names = new[] { @"dir\a.txt", @"dir\a.txt.bak", @"dir\b.TXT", @"txt\c", "ab" };
        // Case is ignored, so b.TXT matches. The pattern must match the whole name, so a.txt.bak
        // fails, and "txt\c" fails because only its last segment "c" is tested.
        Assert.Equal(new[] { @"dir\a.txt", @"dir\b.TXT" }, GoogleUtil.WildCardMatch("*.txt", names, true));
        // "?" stands for exactly one character, so only "ab" matches; the last segment "a.txt" is
        // too long.
        Assert.Equal(new[] { "ab" }, GoogleUtil.WildCardMatch("a?", names, false));
        // "*" returns every name, in the original order.
        Assert.Equal(names, GoogleUtil.WildCardMatch("*", names, false));
    }

    [Fact]
    public void AzureConnectionStrings()
    {
        var sas = new AzureCredential { AzureSasUri = "http://127.0.0.1:10000/devstoreaccount1?sv=2020-12-06&sig=abc%3D" };
        // The endpoint is everything before the '?', and the signature is everything after it,
        // with the '?' left out.
        Assert.Equal("BlobEndpoint=http://127.0.0.1:10000/devstoreaccount1;SharedAccessSignature=sv=2020-12-06&sig=abc%3D",
            AzureUtil.BuildConnectionString(sas, new AzureConfiguration()));

        var account = new AzureCredential { AccountName = "acct", AccountKey = "a2V5" };
        Assert.Equal("DefaultEndpointsProtocol=https;AccountName=acct;AccountKey=a2V5;EndpointSuffix=core.windows.net",
            AzureUtil.BuildConnectionString(account, new AzureConfiguration()));
    }
}
