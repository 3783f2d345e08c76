/*
 * HostProcess runs the game in a separate dotnet process with HOME pointed at a fresh temp
 * directory, so each instance gets its own profile under Documents/PipeGame. frames writes one
 * line of key names per frame to the game's stdin. finish closes stdin, waits up to 60 seconds for
 * the game to quit, and returns the exit code with stdout followed by stderr. Test parallelization
 * is turned off for the whole assembly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the host as its own process, the way a player starts the game.
public class HostProcess : IDisposable
{
    public readonly string home = Directory.CreateTempSubdirectory("pipegame-").FullName;
    public string profile => Path.Join(home, "Documents", "PipeGame");

    public HostProcess()
    {
        Directory.CreateDirectory(Path.Join(home, "Documents"));
    }
    Process process;
    Task<string> output;

    /// <summary>
    /// Can be called again after finish on the same instance, which reuses the same home, so a
    /// second run sees the first run's save and settings.
    /// </summary>
    public HostProcess start(params string[] args)
    {
        var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(typeof(Host).Assembly.Location);
        foreach (var arg in args)
            info.ArgumentList.Add(arg);
        info.Environment["HOME"] = home;
        process = Process.Start(info);
        // stdout is drained asynchronously from the moment of start, so a full pipe cannot stall
        // the game while the test is still writing input.
        output = process.StandardOutput.ReadToEndAsync();
        return this;
    }

    public void frames(int count, string keys = "")
    {
        for (var i = 0; i < count; i++)
            process.StandardInput.WriteLine(keys);
    }

    public (int code, string output) finish()
    {
        process.StandardInput.Close();
        Assert.True(process.WaitForExit(60000), "the game did not quit");
        return (process.ExitCode, output.Result + process.StandardError.ReadToEnd());
    }

    public void Dispose()
    {
        // Kills a game that is still running, for example after a failed assertion, before its
        // temp home is deleted.
        if (process != null && !process.HasExited)
            process.Kill();
        Directory.Delete(home, true);
    }
}
