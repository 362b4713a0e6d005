/*
 * Reads and writes whole texts either as ordinary files or, for paths starting with "mem:", as
 * named memory-mapped files. Each named map is guarded by a named mutex whose name is the map name
 * plus "mutex", so readers and writers of one name take turns, across processes too.
 */
using System.IO.MemoryMappedFiles;

namespace BrisaTec.Sys.Io.Cloud.Program;

internal static class MemFile
{
    private static readonly string MemPathToken = "mem:";

    /// <summary>
    /// For a "mem:" path the caller owns the returned map, as with WriteAllText; otherwise null.
    /// </summary>
    public static MemoryMappedFile WriteAllTextTo(string path, string content)
    {
        if (!path.StartsWith(MemPathToken, StringComparison.OrdinalIgnoreCase))
        {
            File.WriteAllText(path, content);
            return null;
        }

        // For example, "mem:creds" becomes the map name "creds".
        path = path.Substring(MemPathToken.Length);
        return WriteAllText(path, content);
    }

    public static string ReadAllTextFrom(string path)
    {
        if (!path.StartsWith(MemPathToken, StringComparison.OrdinalIgnoreCase))
        {
            return File.ReadAllText(path);
        }

        path = path.Substring(MemPathToken.Length);
        return ReadAllText(path);
    }
    
    public static MemoryMappedFile WriteAllText(string name, string content)
    {
        Mutex mutex = null;

        try
        {
            // create mutex and lock
            if (!Mutex.TryOpenExisting(name + "mutex", out mutex))
            {
                // Created unowned, so the WaitOne below takes it once and ReleaseMutex frees it.
                mutex = new Mutex(false, name + "mutex", out _);
            }
            mutex.WaitOne();

            // the file
            var mmf = MemoryMappedFile.CreateNew(name, System.Text.Encoding.UTF8.GetByteCount(content));
            // The map is sized to the UTF-8 byte count of the text, and CreateNew throws if a map
            // of this name already exists.
            using var mmfs = mmf.CreateViewStream();
            using var sw = new StreamWriter(mmfs);
            sw.Write(content);
            // The map is returned undisposed because a map without an open handle is gone; the
            // using declarations flush and close the writer before the finally releases the mutex.
            return mmf;
        }
        finally
        {
            mutex?.ReleaseMutex();
            mutex?.Dispose();
        }
    }

    public static string ReadAllText(string name)
    {
        Mutex mutex = null;

        try
        {
            // create mutex and lock
            if (!Mutex.TryOpenExisting(name + "mutex", out mutex))
            {
                mutex = new Mutex(false, name + "mutex", out _);
            }
            mutex.WaitOne();

            // the file
            using var mmf = MemoryMappedFile.OpenExisting(name);
            using var mmfs = mmf.CreateViewStream();
            using var sr = new StreamReader(mmfs);
            // The view can be longer than the stored text, so trailing NUL characters are trimmed.
            return sr.ReadToEnd().TrimEnd('\0');
        }
        finally
        {
            mutex?.ReleaseMutex();
            mutex?.Dispose();
        }
    }
}
