/*
 * Binds the total slot count, limited to 3 to 10 with a default of 6, and a comma-separated key
 * list for slots 4 and up. The key list is parsed into ParsedExtraSlotKeys at bind time and again
 * whenever the setting changes. GetKeyForSlot maps a slot index to its key, and GetKeyLabel
 * shortens a key name for the hotbar label. Bind must run before anything reads these members.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace MoreHotbarSlots;

internal static class MoreHotbarSlotsConfig
{
    internal const int VanillaSlotCount = 3;
    internal const int MaxSlotCount = 10;

    /// <summary>
    /// A SlotCount of 6 gives 3 extra slots.
    /// </summary>
    internal static int ExtraSlotCount => SlotCount.Value - VanillaSlotCount;

    internal static void Bind(ConfigFile config)
    {
        SlotCount = config.Bind(
            "General",
            "SlotCount",
            6,
            new ConfigDescription(
                $"Total number of hotbar slots (vanilla is {VanillaSlotCount}). Takes effect on the next level load.",
                new AcceptableValueRange<int>(VanillaSlotCount, MaxSlotCount)));

        ExtraSlotKeys = config.Bind(
            "General",
            "ExtraSlotKeys",
            "4, 5, 6, 7, 8, 9, 0",
            "Comma-separated keys for slot 4 and up, in order. " +
            "A single digit means the number row key; anything else is a Unity KeyCode name (e.g. F1, Keypad4, Mouse3). " +
            "Slots 1-3 keep the game's own keybinds.");

        // Only the key list is re-parsed live, and SlotCount has no change handler.
        ExtraSlotKeys.SettingChanged += (_, _) => RefreshExtraSlotKeys();
        RefreshExtraSlotKeys();
    }

    private static void RefreshExtraSlotKeys()
    {
        ParsedExtraSlotKeys.Clear();

        foreach (string raw in ExtraSlotKeys.Value.Split(','))
        {
            string token = raw.Trim();
            // Empty tokens take no slot, so "4,,5" assigns slots 4 and 5.
            if (token.Length == 0)
            {
                continue;
            }

            if (token.Length == 1 && char.IsDigit(token[0]))
            {
                // "7" becomes Alpha7 on the number row, while a name such as Keypad7 passes
                // through unchanged.
                token = "Alpha" + token;
            }

            if (Enum.TryParse(token, ignoreCase: true, out KeyCode key))
            {
                ParsedExtraSlotKeys.Add(key);
            }
            else
            {
                MoreHotbarSlots.Logger.LogWarning($"Invalid key '{raw.Trim()}' in ExtraSlotKeys, slot {VanillaSlotCount + ParsedExtraSlotKeys.Count + 1} has no key.");
                // An invalid token keeps its position as None so later keys do not shift. "4, x,
                // 6" leaves slot 5 without a key and gives slot 6 Alpha6.
                ParsedExtraSlotKeys.Add(KeyCode.None);
            }
        }
    }

    // Slot indices start at VanillaSlotCount, so the first extra slot maps to the first key.
    internal static KeyCode GetKeyForSlot(int slotIndex)
    {
        int extraIndex = slotIndex - VanillaSlotCount;
        // Slots past the parsed list get None. The seven default keys cover slots 4 to 10, up to
        // MaxSlotCount.
        return extraIndex >= 0 && extraIndex < ParsedExtraSlotKeys.Count
            ? ParsedExtraSlotKeys[extraIndex]
            : KeyCode.None;
    }

    internal static string GetKeyLabel(KeyCode key)
    {
        string name = key.ToString();

        if (name.StartsWith("Alpha"))
        {
            return name["Alpha".Length..];
        }

        // Only a single-character suffix is trimmed, so Keypad4 becomes "4" and KeypadEnter stays
        // whole.
        if (name.StartsWith("Keypad") && name.Length == "Keypad".Length + 1)
        {
            return name["Keypad".Length..];
        }

        return name;
    }

    internal static ConfigEntry<int> SlotCount { get; private set; } = null!;
    internal static ConfigEntry<string> ExtraSlotKeys { get; private set; } = null!;
    /// <summary>
    /// Entry 0 belongs to slot index 3, the first extra slot.
    /// </summary>
    internal static List<KeyCode> ParsedExtraSlotKeys { get; } = [];
}
