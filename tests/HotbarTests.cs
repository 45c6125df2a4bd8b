/*
 * Checks the hotbar plug-in end to end by typing lines into the example host through Game. Game
 * keeps one loaded plug-in and one run for every test, so each test starts a cleared run on a new
 * level with Play, and each test that rewrites the settings file puts the defaults back in a
 * finally block. HotbarTests covers the defaults, the wider centred layout, equipping with the
 * extra keys, the cases where a key is ignored and the restoring of items after a level change.
 * ReloadTests rewrites the settings file and reloads it mid-run. Game time passes only through
 * frames of 0.1 s each.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class HotbarTests
{
    [Fact]
    public void LoadsWithDefaultsAndWritesTheSettingsFile()
    {
        // Game deletes the settings file before loading, so these are the plug-in's defaults,
        // bound and then written back to the file.
        Assert.Contains("[Info:MoreHotbarSlots] MivaLor.MoreHotbarSlots v1.0.0 has loaded with 6 hotbar slots!", Game.LoadLog);
        string file = File.ReadAllText(Game.ConfigPath);
        Assert.Contains("SlotCount = 6", file);
        Assert.Contains("ExtraSlotKeys = 4, 5, 6, 7, 8, 9, 0", file);
    }

    [Fact]
    public void ExampleStartsWithTheSettingsFileClampedAndWarned()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(folder, "BepInEx/config"));
        Game.Configure("12", "5, F1, nope, , Keypad4", folder);
        // Runs the built example as its own process in the temp folder, so it reads that folder's
        // BepInEx/config file; closing standard input ends its read loop right after the first
        // hotbar print.
        ProcessStartInfo start = new("dotnet", [typeof(Host).Assembly.Location]) { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true };
        using Process example = Process.Start(start)!;
        example.StandardInput.Close();
        string output = example.StandardOutput.ReadToEnd();
        example.WaitForExit();

        Assert.Contains("[Warning:MoreHotbarSlots] Invalid key 'nope' in ExtraSlotKeys, slot 6 has no key.", output);
        Assert.Contains("has loaded with 10 hotbar slots!", output);
        // The test expects SlotCount 12 clamped to 10, centred 100 apart, so slot 4 sits at 100 ×
        // (3 − 4.5) = -150; the empty key entry is expected to give no slot, so 'nope' leaves slot
        // 6 unlabelled and Keypad4 labels slot 7.
        Assert.Contains("slot 4: label '5', x = -150, -\nslot 5: label 'F1', x = -50, -\nslot 6: label '', x = 50, -\nslot 7: label '4', x = 150, -", output);
        Assert.Contains("slot 10: label '', x = 450, -", output);
    }

    [Fact]
    public void LevelHotbarGrowsCentredAndEverySpotRegisters()
    {
        string output = Game.Play();

        Assert.Contains("[Info:MoreHotbarSlots] Hotbar expanded to 6 slots.", output);
        // Six slots centred on zero, 100 apart, so the three vanilla spots move outwards from the
        // -100, 0 and 100 that the level gives them.
        Assert.Equal([-250f, -150f, -50f, 50f, 150f, 250f], Game.Spots.Select(spot => spot.transform.localPosition.x));
        Assert.Equal([0, 1, 2, 3, 4, 5], Game.Spots.Select(spot => spot.inventorySpotIndex));
        Assert.Contains("slot 3: label '[inventory3]', x = -50, -\nslot 4: label '4', x = 50, -", output);
    }

    [Fact]
    public void ExtraSlotKeyEquipsTheHeldItemOrTakesItOut()
    {
        Game.Play("grab Flashlight", "Alpha4", "grab Drone", "Alpha6");
        Assert.Equal(["-", "-", "-", "Flashlight", "-", "Drone"], Enumerable.Range(1, 6).Select(Game.Slot));

        Game.Play("grab Flashlight", "Alpha4", "Alpha4");
        Assert.Equal(("-", "Flashlight"), (Game.Slot(4), Game.Hands));
    }

    [Fact]
    public void NoKeyIsReadWithTheChatOpenForADeadPlayerOrForAVanillaSlot()
    {
        // Alpha5 comes while the chat is open, Alpha1 is a vanilla slot's key and F1 is no default
        // extra key, so none of them may take the flashlight out of the hands.
        Game.Play("grab Flashlight", "chat", "Alpha5", "chat", "Alpha1", "F1");
        PlayerAvatar.instance.deadSet = true;
        Host.Execute("Alpha5");

        Assert.Equal(("-", "-", "Flashlight"), (Game.Slot(5), Game.Slot(1), Game.Hands));
    }

    [Fact]
    public void ExtraSlotItemsComeBackAfterALevelChange()
    {
        string output = Game.Play("grab Flashlight", "Alpha4", "grab Drone", "Alpha5", "level", "wait 1");

        Assert.Equal(("Flashlight", "Drone"), (Game.Slot(4), Game.Slot(5)));
        Assert.Contains("Restored Flashlight to slot 4.", output);
        Assert.Contains("Restored Drone to slot 5.", output);
    }

    [Fact]
    public void ItemTakenOutIsNotRestored()
    {
        Game.Play("grab Flashlight", "Alpha4", "grab Drone", "Alpha5", "Alpha5", "level", "wait 1");

        Assert.Equal(("Flashlight", "-"), (Game.Slot(4), Game.Slot(5)));
    }

    [Theory]
    [InlineData("menu")]
    [InlineData("reset")]
    public void ClearedRunRestoresNothing(string line)
    {
        // After menu or reset, the next level must not bring back the flashlight that was in slot
        // 4.
        string output = Game.Play("grab Flashlight", "Alpha4", line, "level", "wait 1");

        Assert.Equal("-", Game.Slot(4));
        Assert.DoesNotContain("Restored", output);
    }

    [Fact]
    public void ItemThatNeverComesBackIsReportedAfterTheDeadline()
    {
        Game.Play("grab Drone", "Alpha6");
        // Without Drone among the run's items, the next level does not spawn it; the finally block
        // puts it back because the run is shared with every other test.
        RunManager.instance.items.Remove("Drone");
        try
        {
            // wait n runs 10·n frames of 0.1 s, so about 29 s pass with no warning, and the
            // warning must come within two more seconds.
            Assert.DoesNotContain("Could not find", Game.Type("level", "wait 29"));
            Assert.Contains("[Warning:MoreHotbarSlots] Could not find Drone to restore to slot 6.", Game.Type("wait 2"));
        }
        finally
        {
            RunManager.instance.items.Add("Drone");
        }
    }
}

public class ReloadTests
{
    [Fact]
    public void ReloadedKeysTakeEffectAtOnceAndInvalidOnesAreWarned()
    {
        Game.Play();
        Game.Configure("6", "F1, nope, F3");
        try
        {
            // With the keys F1, nope, F3, slot 5 is the one left without a key.
            Assert.Contains("[Warning:MoreHotbarSlots] Invalid key 'nope' in ExtraSlotKeys, slot 5 has no key.", Game.Type("reload"));
            // Slot 4's key is now F1, so Alpha4 leaves the flashlight in the hands.
            Game.Type("grab Flashlight", "Alpha4");
            Assert.Equal(("-", "Flashlight"), (Game.Slot(4), Game.Hands));
            Game.Type("F1");
            Assert.Equal("Flashlight", Game.Slot(4));
        }
        finally
        {
            // Puts the default settings back in the file and reloads them, because every test
            // shares Game's plug-in and run.
            Game.Configure("6", "4, 5, 6, 7, 8, 9, 0");
            Game.Type("reload");
        }
    }

    [Fact]
    public void ReloadedSlotCountTakesEffectAtTheNextLevel()
    {
        Game.Play();
        try
        {
            Game.Configure("4", "4, 5, 6, 7, 8, 9, 0");
            Game.Type("reload");
            // The reloaded count leaves the six spots of the current level as they are.
            Assert.Equal(6, Game.Spots.Length);
            Game.Type("level");
            Assert.Equal([-150f, -50f, 50f, 150f], Game.Spots.Select(spot => spot.transform.localPosition.x));

            Game.Configure("3", "4, 5, 6, 7, 8, 9, 0");
            string output = Game.Type("reload", "level");
            Assert.Equal([-100f, 0f, 100f], Game.Spots.Select(spot => spot.transform.localPosition.x));
            // Three is the vanilla count, so no expansion is logged.
            Assert.DoesNotContain("Hotbar expanded", output);
        }
        finally
        {
            Game.Configure("6", "4, 5, 6, 7, 8, 9, 0");
            Game.Type("reload");
        }
    }
}
