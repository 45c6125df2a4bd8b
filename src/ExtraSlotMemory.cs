/*
 * Keeps the instanceName of the item in each extra hotbar slot and equips those items again once a
 * rebuilt inventory and generated level are ready. Remember is fed by the equip postfix, and
 * Forget and Clear are fed by the unequip and run-reset patches. The InventorySpotAddAtIndex
 * postfix calls OnSpotRegistered after each spot is added. It waits until all SlotCount spots
 * exist, then starts RestoreWhenReady once per new spot 0. The coroutine polls every half second
 * for up to 30 seconds and matches scene items by instanceName.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MoreHotbarSlots;

/// <summary>Remembers the item held by each extra slot and puts it back after a level reload.</summary>
internal static class ExtraSlotMemory
{
    /// <summary>
    /// The key is the slot index and the value is an instanceName, which RestoreWhenReady matches
    /// against ItemAttributes found in the scene.
    /// </summary>
    private static readonly Dictionary<int, string> itemBySlot = new();

    // Seconds to keep trying to restore.
    private const float RestoreTimeout = 30f;

    // The spot the newly rebuilt inventory was indexed into, so the restore runs once.
    private static InventorySpot? restoredForSpot;

    /// <summary>
    /// Items with no ItemAttributes or an empty instanceName are not recorded. For example, if item
    /// X was remembered at slot 4 and is then equipped to slot 5, entry 4 is removed and entry 5
    /// becomes X.
    /// </summary>
    internal static void Remember(int slotIndex, ItemEquippable item)
    {
        ItemAttributes? attributes = item.GetComponent<ItemAttributes>();
        if (attributes == null || string.IsNullOrEmpty(attributes.instanceName))
        {
            return;
        }

        // At most one item per slot, but one item could have sat in several slots.
        foreach (KeyValuePair<int, string> entry in new List<KeyValuePair<int, string>>(itemBySlot))
        {
            if (entry.Value == attributes.instanceName)
            {
                itemBySlot.Remove(entry.Key);
            }
        }

        itemBySlot[slotIndex] = attributes.instanceName;
    }

    internal static void Forget(int slotIndex)
    {
        itemBySlot.Remove(slotIndex);
    }

    internal static void Clear()
    {
        itemBySlot.Clear();
    }

    internal static void OnSpotRegistered(Inventory inventory)
    {
        if (itemBySlot.Count == 0)
        {
            return;
        }

        // InventorySpotAddAtIndex runs once per spot, so only act after the last one.
        int slotCount = MoreHotbarSlotsConfig.SlotCount.Value;
        // GetSpot returns null for the padding entries that have not been filled yet. With
        // SlotCount 6, nothing happens until spots 0 to 5 are all set.
        for (int i = 0; i < slotCount; i++)
        {
            if (InventoryPatch.GetSpot(inventory, i) == null)
            {
                return;
            }
        }

        InventorySpot spot0 = InventoryPatch.GetSpot(inventory, 0)!;
        // Comparing spot 0 by reference tells a newly built inventory apart from later
        // registrations on the same one.
        if (spot0 == restoredForSpot)
        {
            return;
        }

        restoredForSpot = spot0;
        MoreHotbarSlots.Instance.StartCoroutine(RestoreWhenReady());
    }

    private static IEnumerator RestoreWhenReady()
    {
        // The snapshot is drained as entries are handled, so Remember or Forget calls during the
        // restore do not disturb it.
        Dictionary<int, string> pending = new(itemBySlot);
        float deadline = Time.time + RestoreTimeout;

        while (pending.Count > 0 && Time.time < deadline)
        {
            yield return new WaitForSeconds(0.5f);

            Inventory? inventory = Inventory.instance;
            PlayerAvatar? avatar = PlayerAvatar.instance;
            if (inventory == null || avatar == null || LevelGenerator.Instance == null || !LevelGenerator.Instance.Generated)
            {
                continue;
            }

            // The owner ID is -1 in single player.
            int ownerId = SemiFunc.IsMultiplayer() ? avatar.photonView.ViewID : -1;

            foreach (ItemAttributes attributes in Object.FindObjectsOfType<ItemAttributes>())
            {
                foreach (KeyValuePair<int, string> entry in pending)
                {
                    if (attributes.instanceName != entry.Value)
                    {
                        continue;
                    }

                    ItemEquippable? equippable = attributes.GetComponent<ItemEquippable>();
                    InventorySpot? spot = InventoryPatch.GetSpot(inventory, entry.Key);
                    // When the spot is occupied or the item is already equipped, the entry is
                    // still dropped, and no warning is logged for it.
                    if (equippable != null && spot != null && !spot.IsOccupied() && !equippable.IsEquipped())
                    {
                        equippable.RequestEquip(entry.Key, ownerId);
                        MoreHotbarSlots.Logger.LogInfo($"Restored {entry.Value} to slot {entry.Key + 1}.");
                    }

                    pending.Remove(entry.Key);
                    // The break is required because pending was just modified, and it also means
                    // each scene item fills at most one slot.
                    break;
                }
            }
        }

        // Only entries still unmatched when the deadline passes reach this loop.
        foreach (KeyValuePair<int, string> entry in pending)
        {
            MoreHotbarSlots.Logger.LogWarning($"Could not find {entry.Value} to restore to slot {entry.Key + 1}.");
        }
    }
}
