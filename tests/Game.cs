using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The plug-in loaded once, as the example loads it, with no settings file and a run of Flashlight and Drone.</summary>
internal static class Game
{
    internal const string ConfigPath = "BepInEx/config/MivaLor.MoreHotbarSlots.cfg";
    internal static readonly string LoadLog;
    private static readonly StringWriter output = new();

    static Game()
    {
        if (File.Exists(ConfigPath))
        {
            File.Delete(ConfigPath);
        }

        Console.SetOut(output);
        Host.LoadPlugin();
        Host.StartRun(["Flashlight", "Drone"]);
        LoadLog = output.ToString();
    }

    // Runs typed lines on a new level of a cleared run and gives what they printed.
    internal static string Play(params string[] lines) => Type(["menu", "level", .. lines]);

    internal static string Type(params string[] lines)
    {
        output.GetStringBuilder().Clear();
        foreach (string line in lines)
        {
            Host.Execute(line);
        }

        return output.ToString();
    }

    internal static void Configure(string slotCount, string keys, string folder = "") =>
        File.WriteAllText(Path.Combine(folder, ConfigPath), $"[General]\nSlotCount = {slotCount}\nExtraSlotKeys = {keys}\n");

    internal static InventorySpot[] Spots => Inventory.instance.inventorySpots.ToArray();

    // The item in a slot by its number, or "-".
    internal static string Slot(int number) => Host.Name(Spots[number - 1].CurrentItem);

    internal static string Hands => Host.Name(PlayerAvatar.instance.heldItem);
}
