/*
 * Lets Inventory accept spot indices past its own list by padding inventorySpots with nulls before
 * each InventorySpotAddAtIndex, then reports every add to ExtraSlotMemory. GetSpot gives
 * bounds-checked access that the other classes use.
 */
using System.Collections.Generic;
using HarmonyLib;

namespace MoreHotbarSlots;

[HarmonyPatch(typeof(Inventory))]
internal static class InventoryPatch
{
    // Returns null for an index outside the list.
    internal static InventorySpot? GetSpot(Inventory inventory, int index)
    {
        List<InventorySpot> spots = inventory.inventorySpots;
        return index >= 0 && index < spots.Count ? spots[index] : null;
    }

    // InventorySpotAddAtIndex indexes this list directly, so pad it up to the index first.
    [HarmonyPrefix]
    [HarmonyPatch(nameof(Inventory.InventorySpotAddAtIndex))]
    private static void InventorySpotAddAtIndex_Prefix(Inventory __instance, int index)
    {
        // Index 5 needs a count of 6, so entries 3 to 5 are added as null if missing, and filled
        // entries are left alone.
        EnsureCapacity(__instance, index + 1);
    }

    [HarmonyPostfix]
    [HarmonyPatch(nameof(Inventory.InventorySpotAddAtIndex))]
    private static void InventorySpotAddAtIndex_Postfix(Inventory __instance)
    {
        ExtraSlotMemory.OnSpotRegistered(__instance);
    }

    private static void EnsureCapacity(Inventory inventory, int count)
    {
        List<InventorySpot> spots = inventory.inventorySpots;
        while (spots.Count < count)
        {
            // Null placeholders stay until their own index is added, and GetSpot hands them out as
            // null.
            spots.Add(null!);
        }
    }
}
