/*
 * Gives one file API over S3, Azure, Google and local Windows storage, forwarding each call to the
 * provider chosen from a path, and adds upload and download benchmarks that drive those same
 * routed calls. The benchmarks generate random local files of the requested megabyte sizes in a
 * temp folder, time each transfer with a Stopwatch, print a text report to the console and remove
 * the test files afterwards. Tuning calls and Credentials overloads go straight to the relevant
 * provider. Apart from the four injected providers the class keeps no state; each benchmark works
 * on locals only.
 */
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Win;
using Ninject;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    public class CloudFile: ICloudFile
    {
        private readonly IAzureFile _azureFile;
        private readonly IGoogleFile _googleFile;
        private readonly IS3File _s3File;
        private readonly IWinFile _winFile;

        public CloudFile(IS3File s3File, IAzureFile azureFile, IGoogleFile googleFile, IWinFile winFile)
        {
            _s3File = s3File;
            _azureFile = azureFile;
            _googleFile = googleFile;
            _winFile = winFile;
        }

        /// <summary>
        /// Copy is routed by the source path alone; the destination is given to that same provider,
        /// whatever kind of path it is.
        /// </summary>
        public void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            Route(sourceFileName).Copy(sourceFileName, destFileName, overwrite);
        }

        /// <summary>
        /// Download is routed by the source, Upload below by the destination; in both, the other
        /// side is handed to that provider as given.
        /// </summary>
        public void Download(string sourceFileName, string destFileName, bool overwrite)
        {
            Route(sourceFileName).Download(sourceFileName, destFileName, overwrite);
        }

        public void Upload(string sourceFileName, string destFileName, bool overwrite)
        {
            Route(destFileName).Upload(sourceFileName, destFileName, overwrite);
        }

        public Stream CreateWriteFileStream(string path)
        {
            return Route(path).CreateWriteFileStream(path);
        }

        public Stream OpenReadFileStream(string path)
        {
            return Route(path).OpenReadFileStream(path);
        }

        public bool Exists(string path)
        {
            return Route(path).Exists(path);
        }

        public void Delete(string path)
        {
            Route(path).Delete(path);
        }

        public FileAttributes GetAttributes(string fileName)
        {
            return Route(fileName).GetAttributes(fileName);
        }

        public void SetAttributes(string fileName, FileAttributes fileAttributes)
        {
            Route(fileName).SetAttributes(fileName, fileAttributes);
        }

        public FsFileInfo GetInfo(string fileName)
        {
            return Route(fileName).GetInfo(fileName);
        }

        public byte[] ReadAllBytes(string path)
        {
            return Route(path).ReadAllBytes(path);
        }

        public string ReadAllText(string path)
        {
            return Route(path).ReadAllText(path);
        }

        public string ReadAllText(string path, Encoding encoding)
        {
            return Route(path).ReadAllText(path, encoding);
        }

        public void WriteAllBytes(string path, byte[] bytes)
        {
            Route(path).WriteAllBytes(path, bytes);
        }

        public void WriteAllText(string path, string contents)
        {
            Route(path).WriteAllText(path, contents);
        }

        public void WriteAllText(string path, string contents, Encoding encoding)
        {
            Route(path).WriteAllText(path, contents, encoding);
        }

        /// <summary>
        /// Public entry points that only forward to the Benchmark methods, which are also public.
        /// </summary>
        public void BenchUpload(string path, int runs, string sizes)
        {
            BenchmarkUpload(path, runs, sizes);
        }

        public void BenchDownload(string path, int runs, string sizes)
        {
            BenchmarkDownload(path, runs, sizes);
        }

        //-----------

        public void Credentials(S3Credential credential, S3Configuration configuration = null)
        {
            _s3File.Credentials(credential, configuration);
        }

        public void Credentials(AzureCredential credential, AzureConfiguration configuration = null)
        {
            _azureFile.Credentials(credential, configuration);
        }
        public void Credentials(GoogleCredential credential, GoogleConfiguration configuration = null)
        {
            _googleFile.Credentials(credential, configuration);
        }

        //-----------

        private IFile Route(string path)
        {
            // Same order as the directory router: S3, Azure, Google, else local Windows.
            if (S3Util.IsS3(path)) return _s3File;
            if (AzureUtil.IsAzure(path)) return _azureFile;
            if (GoogleUtil.IsGoogle(path)) return _googleFile;
            return _winFile; 
        }


        public void BenchmarkUpload(string path, int runs, string sizes)
        {
            // Zero or negative runs fall back to 3, so every size gets at least one timing and the
            // later Average never sees an empty list.
            if (runs <= 0) runs = 3;

            // Null or empty sizes use the default list of megabyte sizes.
            if (string.IsNullOrEmpty(sizes)) sizes = "1,2,4,8,16,32,64";

            // int.Parse accepts surrounding spaces such as "1, 2" but throws on an empty or
            // non-numeric entry, for example from a trailing comma in "1,2,", before any file is
            // touched.
            List<int> sizeInMbList = sizes.Split(',').Select(int.Parse).ToList();

            // The local scratch folder is named after the runtime type, c:\windows\temp\CloudFile
            // for this class, and any existing one is wiped first so stale files never mix in.
            var tempFolder = Path.Combine(@"c:\windows\temp", GetType().Name);
            if (Directory.Exists(tempFolder)) Directory.Delete(tempFolder, true);

            Directory.CreateDirectory(tempFolder);

            try
            {
                var stopwatchTotal = Stopwatch.StartNew();

                // Test Generating files:              
                var stopwatchGeneration = Stopwatch.StartNew();
                // One entry per listed size, each with its local file path and a list collecting
                // one elapsed time per run; a repeated size shares a file name, so that file is
                // simply regenerated.
                var tests = sizeInMbList.Select(s => new
                {
                    file = Path.Combine(tempFolder, $"temp_{s}.txt"),
                    size = s,
                    results = new List<long>()
                }).ToList();

                tests.ForEach(f => GenerateRandomFile(f.file, f.size));

                stopwatchGeneration.Stop();

                // Test Upload:
                foreach (var f in tests)
                {
                    for (var i = 0; i < runs; i++)
                    {
                        var stopwatch = Stopwatch.StartNew();
                        var srcPath = f.file;
                        // The remote name is the local file name placed under path, e.g.
                        // temp_8.txt for the 8 MB entry.
                        var destPath = CPath.Combine(path, CPath.GetFileName(f.file));

                        Upload(srcPath, destPath, true);

                        // The timer stops before the remote delete, so only the upload itself is
                        // measured.
                        stopwatch.Stop();
                        f.results.Add(stopwatch.ElapsedMilliseconds);

                        // Removing the upload after each run means every timed run starts with no
                        // existing target.
                        Delete(destPath);
                    }
                }

                stopwatchTotal.Stop();

                var report = new StringBuilder();
                report.AppendLine("");
                report.AppendLine("---------------------------------------------------------------------------");
                report.AppendLine("Report - Upload");
                report.AppendLine($"path   :{path}");
                report.AppendLine($"runs   :{runs}");
                report.AppendLine($"sizes  :{sizes}");
                report.AppendLine($"FileGen:{FormatTime(stopwatchGeneration.ElapsedMilliseconds)}");

                foreach (var t in tests)
                {
                    report.AppendLine($"Size: {t.size}Mb");
                    for (var i = 0; i < t.results.Count; i++)
                    {
                        report.AppendLine($"   Iteration:{i} Time:{FormatTime(t.results[i])}");
                    }
                    // The arithmetic mean of all runs. Size is in MB and time in ms, so 8 MB
                    // averaging 2000 ms gives 8 / 2000 * 1000 = 4 MB/s, or 32 Mbps.
                    var average = t.results.AsQueryable().Average();
                    report.AppendLine($"   Average Duration :{FormatTime(average)}");
                    report.AppendLine($"   Average MB/s     :{(t.size / average * 1000).ToString("N4")}");
                    report.AppendLine($"   Average Mbps     :{(t.size / average * 8 * 1000).ToString("N4")}");
                }

                report.AppendLine($"Total:{FormatTime(stopwatchTotal.ElapsedMilliseconds)}");
                report.AppendLine("---------------------------------------------------------------------------");

                Console.WriteLine(report.ToString());
            }
            finally
            {
                // Runs on success or failure and clears only the local folder; remote objects are
                // deleted inside the loop, not here.
                if (Directory.Exists(tempFolder)) Directory.Delete(tempFolder, true);
            }
        }

        public void BenchmarkDownload(string path, int runs, string sizes)
        {
            if (runs <= 0) runs = 3;

            if (string.IsNullOrEmpty(sizes)) sizes = "1,2,4,8,16,32,64";

            List<int> sizeInMbList = sizes.Split(',').Select(int.Parse).ToList();

            var tempFolder = Path.Combine(@"c:\windows\temp", GetType().Name);
            if (Directory.Exists(tempFolder)) Directory.Delete(tempFolder, true);

            Directory.CreateDirectory(tempFolder);

            // Built before the try so the finally block can name every remote file to clean up
            // even if generation or upload fails.
            var tests = sizeInMbList.Select(s => new
            {
                file = Path.Combine(tempFolder, $"temp_{s}.txt"),
                size = s,
                results = new List<long>()
            }).ToList();

            try
            {
                var stopwatchTotal = Stopwatch.StartNew();

                // Test Generating files:              
                var stopwatchGeneration = Stopwatch.StartNew();
                tests.ForEach(f => GenerateRandomFile(f.file, f.size));                

                stopwatchGeneration.Stop();

                // Test Upload-Download:

                // Upload Files First
                var stopWatchUpload = Stopwatch.StartNew();
                // Each file is uploaded once so the download runs below have something to fetch;
                // only the total upload time is reported.
                foreach (var f in tests)
                {
                    var srcPath = f.file;
                    var destPath = CPath.Combine(path, CPath.GetFileName(f.file));

                    Upload(srcPath, destPath, true);
                }
                stopWatchUpload.Stop();

                foreach (var f in tests)
                {
                    for (var i = 0; i < runs; i++)
                    {
                        var stopwatch = Stopwatch.StartNew();
                        var srcPath = CPath.Combine(path, CPath.GetFileName(f.file));
                        // The download overwrites the local generated file, which is then deleted;
                        // later runs recreate it from the remote copy, so the remote data stays
                        // the source.
                        var destPath = f.file;
                        Download(srcPath, destPath, true);

                        stopwatch.Stop();
                        f.results.Add(stopwatch.ElapsedMilliseconds);

                        // Delete is routed by the local path here, so it removes the downloaded
                        // file, not the remote object.
                        Delete(destPath);
                    }
                }

                stopwatchTotal.Stop();

                var report = new StringBuilder();
                report.AppendLine("");
                report.AppendLine("---------------------------------------------------------------------------");
                report.AppendLine("Report - Download");
                report.AppendLine($"path   :{path}");
                report.AppendLine($"runs   :{runs}");
                report.AppendLine($"sizes  :{sizes}");
                report.AppendLine($"FileGen:{FormatTime(stopwatchGeneration.ElapsedMilliseconds)}");
                report.AppendLine($"Upload :{FormatTime(stopWatchUpload.ElapsedMilliseconds)}");

                foreach (var t in tests)
                {
                    report.AppendLine($"Size: {t.size}Mb");
                    for (var i = 0; i < t.results.Count; i++)
                    {
                        report.AppendLine($"   Iteration:{i} Time:{FormatTime(t.results[i])}");
                    }
                    // Averaging the long timings gives a double in ms, and the throughput lines
                    // use the same MB-per-ms scaling as the upload report.
                    var average = t.results.AsQueryable().Average();
                    report.AppendLine($"   Average Duration :{FormatTime(average)}");
                    report.AppendLine($"   Average MB/s     :{(t.size / average * 1000).ToString("N4")}");
                    report.AppendLine($"   Average Mbps     :{(t.size / average * 8 * 1000).ToString("N4")}");
                }

                report.AppendLine($"Total:{FormatTime(stopwatchTotal.ElapsedMilliseconds)}");
                report.AppendLine("---------------------------------------------------------------------------");

                Console.WriteLine(report.ToString());
            }
            finally
            {
                // Clean Remote Files:
                foreach (var f in tests)
                {
                    var destPath = CPath.Combine(path, CPath.GetFileName(f.file));
                    if(Exists(destPath)) Delete(destPath);
                }

                if (Directory.Exists(tempFolder)) Directory.Delete(tempFolder, true);
            }
        }

        /// <summary>
        /// Tuning is left entirely to the provider chosen by path; runs, file size and both lists
        /// pass unchanged.
        /// </summary>
        public void TuneUpload(string path, int runs, int fileSize, string concurrencies, string transferSizes)
        {
            Route(path).TuneUpload(path, runs, fileSize, concurrencies, transferSizes);
        }

        public void TuneDownload(string path, int runs, int fileSize, string concurrencies, string transferSizes)
        {
            Route(path).TuneDownload(path, runs, fileSize, concurrencies, transferSizes);
        }


        /// <summary>
        /// Converts milliseconds to seconds with two decimals in the current culture's format, e.g.
        /// 2345 ms gives 2.35s; this overload takes raw Stopwatch values.
        /// </summary>
        internal static string FormatTime(long ms)
        {
            return (ms / 1000f).ToString("n2") + "s";
        }

        /// <summary>
        /// Double overload for averages with the same scaling, e.g. 1500.5 ms gives 1.50s.
        /// </summary>
        internal static string FormatTime(double ms)
        {
            return (ms / 1000).ToString("n2") + "s";
        }

        internal static void GenerateRandomFile(string file, int sizeInMb)
        {
            // The whole file is held in memory as sizeInMb * 1048576 bytes; the int product
            // overflows from 2048 MB upward.
            var data = new byte[sizeInMb * 1024 * 1024];

            var random = new Random();
            random.NextBytes(data);

            System.IO.File.WriteAllBytes(file, data);
        }
    }
}
