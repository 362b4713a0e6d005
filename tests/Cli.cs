using System.Diagnostics;
using BrisaTec.Sys.Io.Cloud.Program;

namespace BrisaTec.Sys.Io.Cloud.Tests;

/// <summary>
/// Runs the built program as a user does, in a scratch folder of its own, and gives its exit code
/// and output. Each cloud store is reached through the stand-in that stubs/standins.sh started.
/// </summary>
internal sealed class Cli : IDisposable
{
    public Cli()
    {
        Folder = Directory.CreateTempSubdirectory("cloud-io-").FullName;
    }

    /// <summary>A scratch folder, also the program's working folder.</summary>
    public string Folder { get; }

    /// <summary>A fresh folder in the store's test bucket, e.g. S3://test-bucket/5f3c...</summary>
    public static string CloudFolder(string store)
    {
        var bucket = store == "AZ" ? "test-container" : "test-bucket";
        return $"{store}://{bucket}/{Guid.NewGuid():N}";
    }

    /// <summary>The options that give the program the stand-in's credentials.</summary>
    public static string[] Credentials(string store) => store switch
    {
        "S3" => new[] { "/S3AccessKey", Setting("S3_ACCESS_KEY"), "/S3SecretKey", Setting("S3_SECRET_KEY"), "/S3ServiceUrl", Setting("S3_SERVICE_URL") },
        "AZ" => new[] { "/AzSasUri", Setting("AZ_SAS_URI") },
        "GS" => new[] { "/GoCredFile", Setting("GCS_CRED_FILE") },
        _ => Array.Empty<string>()
    };

    /// <summary>Runs the program on a store's path with that store's credentials.</summary>
    public Result On(string store, params string[] args) => Prompted(null, args.Concat(Credentials(store)).ToArray());

    public Result Run(params string[] args) => Prompted(null, args);

    /// <summary>Runs the program with input for its console prompts.</summary>
    public Result Prompted(string input, params string[] args)
    {
        var start = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = Folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        start.ArgumentList.Add(typeof(Arguments).Assembly.Location);
        foreach (var arg in args) start.ArgumentList.Add(arg);

        // The Google client always calls storage.googleapis.com: the stand-in is its proxy, and
        // these two reach the program's process only.
        start.Environment["HTTPS_PROXY"] = Environment.GetEnvironmentVariable("GCS_PROXY") ?? "";
        start.Environment["SSL_CERT_FILE"] = Environment.GetEnvironmentVariable("GCS_CERT_FILE") ?? "";
        // A time zone other than UTC, as on most users' machines: times the program prints stay UTC.
        start.Environment["TZ"] = "Asia/Tokyo";

        using var process = Process.Start(start)!;
        process.StandardInput.Write(input ?? "");
        process.StandardInput.Close();
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return new Result((sbyte)process.ExitCode, output, error.Result);
    }

    public string Local(string name) => Path.Combine(Folder, name);

    public void Dispose() => Directory.Delete(Folder, true);

    private static string Setting(string name) =>
        Environment.GetEnvironmentVariable(name) ?? throw new InvalidOperationException(
            $"{name} is not set: run the tests through stubs/standins.sh (see README)");

    /// <summary>The exit code as the program returned it (-1, 0 or 1), and its output.</summary>
    public sealed record Result(int Code, string Out, string Error)
    {
        public string[] Lines => Out.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }
}
