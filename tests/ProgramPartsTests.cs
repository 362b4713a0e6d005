using BrisaTec.Sys.Io.Cloud.Program;

namespace BrisaTec.Sys.Io.Cloud.Tests;

/// <summary>
/// Parts of the program that a run from the command line doesn't reach: the commands built
/// without a log, and the named mutex that guards "mem:" credential files.
/// </summary>
public class ProgramPartsTests
{
    [Fact]
    public void CommandsRunWithoutALog()
    {
        using var cli = new Cli();
        File.WriteAllText(cli.Local("a.txt"), "a");

        Assert.Equal(1, new CommandFile().Run(new Arguments(new[] { "File", "Exists", "/File", cli.Local("a.txt") })));
        Assert.Equal(1, new CommandDirectory().Run(new Arguments(new[] { "Directory", "Exists", "/Folder", cli.Folder })));
    }

    [Fact]
    public void MemFileLeavesItsMutexFree()
    {
        foreach (var use in new Action<string>[] { x => MemFile.WriteAllTextTo(x, "a"), x => MemFile.ReadAllTextFrom(x) })
        {
            var name = "cloud-io-" + Guid.NewGuid().ToString("N");
            // Named maps are Windows-only, so elsewhere the call fails, but only after the mutex.
            Record.Exception(() => use("mem:" + name));
            var free = false;
            var other = new Thread(() => free = !Mutex.TryOpenExisting(name + "mutex", out var mutex) || mutex.WaitOne(0));
            other.Start();
            other.Join();
            Assert.True(free);
        }
    }
}
