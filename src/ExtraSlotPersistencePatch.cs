using HarmonyLib;

namespace MoreHotbarSlots;

// Slots 0-2 survive a level change on their own, which is why this patch only targets
// the extra slots (index 3+).
[HarmonyPatch]
internal static class ExtraSlotPersistencePatch
{
    // ItemEquippable.OnDestroy calls UnequipItem on the spot it owned, which must not
    // be mistaken for the player unequipping.
    private static ItemEquippable? destroyingItem;

    [HarmonyPostfix]
    [HarmonyPatch(typeof(InventorySpot), nameof(InventorySpot.EquipItem))]
    private static void EquipItem_Postfix(InventorySpot __instance, ItemEquippable item)
    {
        // Vanilla slots and null items are left to the game.
        if (__instance.inventorySpotIndex < MoreHotbarSlotsConfig.VanillaSlotCount || item == null)
        {
            return;
        }

        // A failure here is logged rather than thrown, so it cannot break the game's own equip
        // call.
        try
        {
            ExtraSlotMemory.Remember(__instance.inventorySpotIndex, item);
        }
        catch (System.Exception e)
        {
            MoreHotbarSlots.Logger.LogError($"EquipItem postfix failed: {e.Message}");
        }
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(InventorySpot), nameof(InventorySpot.UnequipItem))]
    private static void UnequipItem_Prefix(InventorySpot __instance)
    {
        if (__instance.inventorySpotIndex < MoreHotbarSlotsConfig.VanillaSlotCount)
        {
            return;
        }

        ItemEquippable? item = __instance.CurrentItem;
        // Unequips caused by the item being destroyed during a level change keep the memory, so
        // the item can be restored.
        if (item == null || item == destroyingItem)
        {
            return;
        }

        ExtraSlotMemory.Forget(__instance.inventorySpotIndex);
    }

    // The finalizer clears the flag again even if OnDestroy throws.
    [HarmonyPrefix]
    [HarmonyPatch(typeof(ItemEquippable), "OnDestroy")]
    private static void ItemOnDestroy_Prefix(ItemEquippable __instance)
    {
        // Set before OnDestroy runs so the UnequipItem it triggers can be told apart from a player
        // unequip.
        destroyingItem = __instance;
    }

    [HarmonyFinalizer]
    [HarmonyPatch(typeof(ItemEquippable), "OnDestroy")]
    private static void ItemOnDestroy_Finalizer()
    {
        destroyingItem = null;
    }

    // A new run starts at the main menu, so carried items must not be restored there.
    [HarmonyPostfix]
    [HarmonyPatch(typeof(RunManager), nameof(RunManager.ResetProgress))]
    private static void ResetProgress_Postfix()
    {
        // Starting over drops all remembered items.
        ExtraSlotMemory.Clear();
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(RunManager), nameof(RunManager.LeaveToMainMenu))]
    private static void LeaveToMainMenu_Postfix()
    {
        // Leaving to the main menu also drops them, since the next run must start empty.
        ExtraSlotMemory.Clear();
    }
}
