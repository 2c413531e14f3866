using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GTA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TalviDex;
using Xunit;

/// <summary>
/// Each test starts RoadKill.dll through the stand-in host's own loader, as GTA.exe does, drives it with
/// the program's own commands and reads what it prints and draws.
/// </summary>
public sealed class RoadKillTests : IDisposable
{
    /// <summary>
    /// RoadKill.dll and RoadKillSettings.ini are expected to sit in the test run's base directory.
    /// </summary>
    private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
    private static readonly string Settings = Path.Combine(Folder, "RoadKillSettings.ini");
    /// <summary>
    /// This is read before any Set call, so Dispose restores the settings as they stood before the
    /// test.
    /// </summary>
    private readonly string shipped = File.ReadAllText(Settings);

    public void Dispose()
    {
        File.WriteAllText(Settings, shipped);
    }

    private static string Start(bool pad, params string[] commands)
    {
        // Output printed while the scripts load, such as start failures, comes ahead of the
        // commands' output in the returned string.
        return Capture(() => Host.Start(Path.Combine(Folder, "RoadKill.dll"), pad)) + Run(commands);
    }

    private static string Run(params string[] commands)
    {
        // Commands run in order on the current host state, so calling Run without Start carries on
        // the world from the last Start.
        return Capture(() => Array.ForEach(commands, Host.Run));
    }

    private static string Capture(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            // Restored in finally, so a command that throws does not leave later output going into
            // this StringWriter.
            Console.SetOut(console);
        }
        return output.ToString();
    }

    private static void Set(string section, string key, string value)
    {
        new IniFile(Settings).IniWriteValue(section, key, value);
    }

    [Fact]
    public void CountsEachPedThatTheLastVehicleKillsOnce()
    {
        // Four peds are run over, but only three kills are expected: the two at health 0 and one
        // of the pair at 24 and 25. After a 1000 ms wait the count is still 3, so no ped is
        // counted twice.
        Assert.Contains("\"Road Kill: 3\"", Start(false, "drive", "runover 2", "runover 1 24", "runover 1 25", "wait 1000", "draw"));
    }

    [Fact]
    public void QuickKillsRaiseTheMultiplierWhichHalvesOnceTheyStop()
    {
        string output = Start(false, "drive", "runover 5", "wait 100", "draw");
        Assert.Contains("\"X 11\"", output);
        Assert.Contains("\"Score: 25\"", output);
        // Each round waits 2 s, presses NumPad0 to show the faded HUD and draws. The expected X
        // values 11, 6, 3, 2, 1, 1 are halved and rounded up each round, with a floor of 1.
        string decay = string.Concat(Enumerable.Range(0, 5).Select(i => Run("wait 2000", "key NumPad0", "draw")));
        Assert.Equal("6 3 2 1 1", string.Join(" ", Regex.Matches(decay, "\"X (\\d+)\"").Cast<Match>().Select(m => m.Groups[1].Value)));
        // A second kill 500 ms after the first raises the multiplier, but one 1500 ms later does
        // not.
        Assert.Contains("\"X 2\"", Start(false, "drive", "runover 1", "wait 500", "runover 1", "wait 100", "draw"));
        Assert.Contains("\"X 1\"", Start(false, "drive", "runover 1", "wait 1500", "runover 1", "wait 100", "draw"));
    }

    [Fact]
    public void HudFlashesRedAfterAKillAndFadesWhenIdle()
    {
        string first = Start(false, "drive", "runover 1", "wait 100", "draw");
        // The values that just changed are drawn red at alpha 180, while the unchanged multiplier
        // stays white.
        Assert.Contains("\"Road Kill: 1\" Right 180,255,0,0", first);
        Assert.Contains("\"Score: 1\" Right 180,255,0,0", first);
        Assert.Contains("\"X 1\" Right 180,255,255,255", first);
        // The next draw, with no time passed, is white again.
        Assert.Contains("\"Score: 1\" Right 180,255,255,255", Run("draw"));
        Assert.Contains("\"X 2\" Right 180,255,0,0", Run("runover 1", "wait 100", "draw"));
        // The HUD is still shown 5000 ms after the last kill and is gone by 5200 ms.
        Assert.Contains("DrawText", Run("wait 4900", "draw"));
        Assert.DoesNotContain("DrawText", Run("wait 200", "draw"));
    }

    [Fact]
    public void DisplayKeyFromTheSettingsShowsTheFadedHud()
    {
        Set("Controls-Keyboard", "DisplayKey", "NumPad5");
        // Neither the default key nor NumPad5 with Shift shows the HUD once NumPad5 is configured.
        Assert.DoesNotContain("DrawText", Start(false, "wait 6000", "draw", "key NumPad0", "draw", "key Shift+NumPad5", "draw"));
        Assert.Contains("DrawText", Run("key NumPad5", "draw"));
        // With the player dead, the display key shows nothing.
        Assert.DoesNotContain("DrawText", Run("wait 100", "health -100", "key NumPad5", "draw"));
        Set("Controls-Keyboard", "DisplayKey", "Bogus");
        // An unknown key name prints two messages and falls back to NumPad0.
        string output = Start(false, "wait 6000", "key NumPad0", "draw");
        Assert.Contains("Keyboard button not recognised, Bogus", output);
        Assert.Contains("Keyboard key invalid, using NumPad0", output);
        Assert.Contains("DrawText", output);
    }

    [Fact]
    public void DisplayPadComboShowsTheFadedHudWhenEveryButtonIsHeld()
    {
        Set("Controls-XBOX360", "DisplayButton", "LB,A");
        // "LB" stands for LeftShoulder here, and holding only part of the combo is not enough. The
        // 100 ms wait lets a script tick read the pad.
        Assert.DoesNotContain("DrawText", Start(true, "wait 6000", "pad A", "wait 100", "draw"));
        Assert.Contains("DrawText", Run("pad LeftShoulder,A", "wait 100", "draw"));
        Set("Controls-XBOX360", "DisplayButton", "LB,Bogus");
        // One bad name makes the whole combo fall back to DPadDown.
        string output = Start(true, "wait 6000", "pad DPadDown", "wait 100", "draw");
        Assert.Contains("XBOX360 button not recognised, Bogus", output);
        Assert.Contains("Button key invalid, using DPadDown", output);
        Assert.Contains("DrawText", output);
        // A pad that was absent at Start is still expected to be ignored after it is plugged in.
        Start(false, "wait 6000");
        GamePad.Plug(PlayerIndex.One, true);
        Assert.DoesNotContain("DrawText", Run("pad DPadDown", "wait 100", "draw"));
    }

    [Fact]
    public void CountedPedsAreNotCountedAgainOnceTheLastIsOver100UnitsAway()
    {
        // The dead peds stay in the world while the player walks 101 units away, and a 15 s wait
        // must not count them again.
        Assert.Contains("\"Road Kill: 2\"", Start(false, "drive", "runover 2", "walk 101", "wait 15000", "key NumPad0", "draw"));
    }

    [Fact]
    public void IniFileReadsBackWhatItWrites()
    {
        // A fresh temporary file keeps this test away from the shipped settings.
        IniFile ini = new IniFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini"));
        ini.IniWriteValue("Controls", "First", "one");
        ini.IniWriteValue("Controls", "Second", "two");
        ini.IniWriteValue("Controls", "Long", new string('x', 300));
        Assert.Equal("one", ini.IniReadValue("Controls", "First"));
        Assert.Equal("two", ini.IniReadValue("Controls", "Second"));
        Assert.Equal("", ini.IniReadValue("Controls", "Third"));
        // A 300-character value reads back as 254 characters.
        Assert.Equal(new string('x', 254), ini.IniReadValue("Controls", "Long"));
        File.Delete(ini.path);
    }

    [Fact]
    public void X360PadReadsThePadInItsPort()
    {
        GamePad.Plug(PlayerIndex.Three, true);
        GamePad.Hold(PlayerIndex.Three, Buttons.A);
        // Port 3 reads PlayerIndex.Three, and the constructor already loads the state.
        X360Pad pad = new X360Pad(3);
        Assert.True(pad.currentState.IsButtonDown(Buttons.A));
        GamePad.Hold(PlayerIndex.Three, Buttons.B);
        pad.GetPadState();
        GamePad.Plug(PlayerIndex.Three, false);
        // currentState changes only through GetPadState, so pulling the pad out afterwards leaves
        // B held.
        Assert.True(pad.currentState.IsButtonDown(Buttons.B));
        // For port 5 the test expects both messages on the console rather than an exception.
        string output = Capture(() => new X360Pad(5).GetPadState());
        Assert.Contains("Port 5 is not Connected", output);
        Assert.Contains("Cannot get state of controller", output);
    }
}
