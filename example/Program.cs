using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using UnityEngine;
using Object = UnityEngine.Object;

// The start: loads the plug-in as the mod loader does, starts a run with the items named on the
// command line, then plays the game from the lines typed on standard input.
Host.LoadPlugin();
Host.StartRun(args);
Host.PrintHotbar();
while (Console.ReadLine() is string line)
{
    Host.Execute(line.Trim());
}

/// <summary>Does the host's part: the mod loader's and the game's.</summary>
public static class Host
{
    public static BaseUnityPlugin Plugin { get; private set; } = null!;

    // As the mod loader does: a GameObject gets the plug-in as a component, whose Awake binds the
    // settings and applies the patches.
    public static void LoadPlugin()
    {
        Plugin = new GameObject("BepInEx_Manager").AddComponent<MoreHotbarSlots.MoreHotbarSlots>();
    }

    // As the game does: a run starts at its first level.
    public static void StartRun(IEnumerable<string> items)
    {
        new GameObject("Run Manager").AddComponent<RunManager>().items.AddRange(items);
        NextLevel();
    }

    private static void NextLevel()
    {
        RunManager.instance.ChangeLevel();
        // Frames run until every spot of the hotbar has registered in the inventory.
        Engine.RunFrame();
        for (int frame = 1; frame < 10 && Object.FindObjectsOfType<InventorySpot>().Any(spot => !Inventory.instance.inventorySpots.Contains(spot)); frame++)
        {
            Engine.RunFrame();
        }
    }

    // Runs one typed line, then prints the hotbar again.
    public static void Execute(string line)
    {
        string[] words = line.Split(' ', 2);
        string argument = words.Length > 1 ? words[1].Trim() : "";
        if (Enum.GetNames<KeyCode>().Contains(line))
        {
            Engine.RunFrame(Enum.Parse<KeyCode>(line));
        }
        else if (words[0] == "grab" && FindItem(argument) is ItemEquippable item)
        {
            PlayerAvatar.instance.heldItem = item;
            Engine.RunFrame();
        }
        else if (line == "chat" && ChatManager.instance != null)
        {
            ChatManager.instance.chatActive = !ChatManager.instance.chatActive;
            Engine.RunFrame();
        }
        else if (line == "level")
        {
            NextLevel();
        }
        else if (words[0] == "wait" && float.TryParse(argument, out float seconds))
        {
            for (int frame = 0; frame < Math.Max(1, seconds * 10); frame++)
            {
                Engine.RunFrame();
            }
        }
        else if (line == "menu")
        {
            RunManager.instance.LeaveToMainMenu();
            Engine.RunFrame();
        }
        else if (line == "reset")
        {
            RunManager.instance.ResetProgress();
            Engine.RunFrame();
        }
        else if (line == "reload")
        {
            Plugin.Config.Reload();
            Engine.RunFrame();
        }
        else
        {
            Console.WriteLine($"Not a line this example knows, or not now: '{line}'. Nothing changed.");
            return;
        }

        PrintHotbar();
    }

    // An item of the level that is not in a slot.
    private static ItemEquippable? FindItem(string name) =>
        Object.FindObjectsOfType<ItemAttributes>()
            .Where(attributes => attributes.instanceName == name)
            .Select(attributes => attributes.GetComponent<ItemEquippable>())
            .FirstOrDefault(item => !item.IsEquipped());

    // One line a slot in index order: its number, its label, its x position and its item, then the
    // player's hands.
    public static void PrintHotbar()
    {
        if (Inventory.instance == null)
        {
            Console.WriteLine("There is no level.");
            return;
        }

        foreach (InventorySpot spot in Object.FindObjectsOfType<InventorySpot>().OrderBy(spot => spot.inventorySpotIndex))
        {
            string label = spot.GetComponentsInChildren<InputGlyphText>(true).Select(text => text.template).FirstOrDefault() ?? "";
            Console.WriteLine($"slot {spot.inventorySpotIndex + 1}: label '{label}', x = {spot.transform.localPosition.x}, {Name(spot.CurrentItem)}");
        }

        Console.WriteLine($"hands: {Name(PlayerAvatar.instance.heldItem)}");
    }

    // The item's instance name, or "-" for none.
    public static string Name(ItemEquippable item) => item == null ? "-" : item.GetComponent<ItemAttributes>().instanceName;
}
