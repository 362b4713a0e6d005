/*
 * Builds S3 stores from the credential values that Cli holds, without going through the command
 * line. One test checks that a FixedCloudFileSystem sends S3 paths to the store and local paths to
 * the Win file system. The other checks the S3 clients that AmazonS3ClientProvider hands out
 * through Ninject.
 */
using Amazon.S3;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Cloud;
using BrisaTec.Sys.Io.Cloud.Google;
using Ninject;

namespace BrisaTec.Sys.Io.Cloud.Tests;

/// <summary>
/// The public classes that a library user joins by hand: FixedCloudFileSystem and the Ninject
/// provider of S3 clients, against moto.
/// </summary>
public class LibraryTests
{
    /// <summary>
    /// A new credential is made on every read, so no test can change one that another test uses.
    /// </summary>
    private static S3Credential Credential => new() { AccessKey = Cli.Credentials("S3")[1], SecretKey = Cli.Credentials("S3")[3] };

    private static S3Configuration Configuration => new() { ServiceUrl = Cli.Credentials("S3")[5] };

    [Fact]
    public void FixedCloudFileSystemUsesTheStoreWithARealCredential()
    {
        // A random folder keeps concurrent or repeated runs apart in the shared bucket.
        var key = Guid.NewGuid().ToString("N") + "/a.txt";
        var s3 = Fixed(Credential);

        s3.File.WriteAllText("S3://test-bucket/" + key, "fixed");
        // The text is read back through a separately built S3 file system, which shows that the
        // write reached the store.
        Assert.Equal("fixed", FileSystemFactory.S3(Credential, Configuration).File.ReadAllText("S3://test-bucket/" + key));

        using var cli = new Cli();
        // Local paths go to the Win file system whatever S3 credential is given, here a
        // NullS3Credential.
        var local = Fixed(new NullS3Credential());
        local.File.WriteAllText(cli.Local("a.txt"), "local");
        Assert.Equal("local", File.ReadAllText(cli.Local("a.txt")));
    }

    /// <summary>S3 with the given credential; no Azure or Google credential.</summary>
    private static FixedCloudFileSystem Fixed(S3Credential s3Credential) =>
        new(FileSystemFactory.Win(), FileSystemFactory.S3(Credential, Configuration),
            FileSystemFactory.Azure(new NullAzureCredential(), new AzureConfiguration()),
            FileSystemFactory.Google(new NullGoogleCredential(), new GoogleConfiguration()),
            s3Credential, new NullAzureCredential(), new NullGoogleCredential());

    [Fact]
    public void AmazonS3ClientProviderHandsOutWorkingClients()
    {
        using var kernel = new StandardKernel();
        // Each Get asks the provider for a client built from this credential and configuration.
        kernel.Bind<AmazonS3Client>().ToProvider(new AmazonS3ClientProvider(Credential, Configuration));
        // Listing the buckets through the kernel's client shows that it reaches the endpoint.
        var buckets = kernel.Get<AmazonS3Client>().ListBucketsAsync().GetAwaiter().GetResult().Buckets;
        Assert.Contains(buckets, x => x.BucketName == "test-bucket");

        // An access key that is only whitespace makes the provider return a NullAmazonS3Client
        // instead of a working client.
        var blank = new AmazonS3ClientProvider(new S3Credential { AccessKey = " ", SecretKey = "x" }, Configuration);
        Assert.IsType<NullAmazonS3Client>(blank.Create());
        // Each provider keeps its own credential, and without a configuration takes the default one.
        Assert.IsNotType<NullAmazonS3Client>(kernel.Get<AmazonS3Client>());
        Assert.IsNotType<NullAmazonS3Client>(new AmazonS3ClientProvider(Credential).Create());
    }
}
