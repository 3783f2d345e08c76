/*
 * Starts the game as a separate process in each test and checks its command-line modes and a plain
 * session. These cover the self-test mode, the struct layout printout, exit code 1 for an unknown
 * mode, and a normal run that saves its tick count and reuses the same player id on its next
 * start.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class StartTests
{
    [Fact]
    public void runTestsModePassesTheSelfTest()
    {
        using var game = new HostProcess();
        var (code, output) = game.start("--", "run_tests").finish();
        Assert.Contains("all tests passed successfully!", output);
        Assert.Contains("EXIT SUCCESS", output);
        Assert.Equal(0, code);
    }

    [Fact]
    public void inspectPaddingPrintsTheFourLayouts()
    {
        using var game = new HostProcess();
        var (code, output) = game.start("--", "inspect_padding").finish();
        foreach (var name in new[] { "Prop", "PlatformExtraData", "Node", "ConnectionPoint" })
            Assert.Contains("struct " + name + " //", output);
        Assert.Equal(0, code);
    }

    [Fact]
    public void anUnknownModeEndsTheProcessWithCodeOne()
    {
        using var game = new HostProcess();
        var (code, output) = game.start("--", "no_such_mode").finish();
        Assert.Contains("FATAL ERRROR", output);
        Assert.Equal(1, code);
    }

    [Fact]
    public unsafe void theGameKeepsItsPlayerIdAndTicksSixtyTimesASecond()
    {
        using var game = new HostProcess();
        game.start();
        game.frames(1, "U"); // no save yet: nothing to load
        // The one U frame plus 29 more make 30 frames, which matches the 30 ticks read from
        // save.bin after the Y frame.
        game.frames(29);
        game.frames(1, "Y");
        var (code, output) = game.finish();
        Assert.Equal(0, code);
        Assert.Contains("SYSTEM HOLDER AWAKE", output);
        Assert.Contains("starting singleplayer network manager", output);
        var id = Regex.Match(output, "player id: (\\S+)").Groups[1].Value;
        Assert.NotEqual("", id);

        var world = new World();
        world.load(File.ReadAllBytes(Path.Join(game.profile, "save.bin")));
        Assert.Equal(30ul, world.data.currentTick);

        // Started again on the same HostProcess, so it has the same home and profile, and the
        // printed id must match the first run's.
        var (_, second) = game.start().finish();
        Assert.Contains("player id: " + id, second);
    }
}
