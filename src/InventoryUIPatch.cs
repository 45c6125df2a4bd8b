/*
 * Before InventoryUI lays out the hotbar, clones the last existing spot once for each slot missing
 * up to SlotCount. Each clone gets the next index, a position on the spacing of the first two
 * spots, and a key label rewritten from the template's placeholder. The whole row is then shifted
 * to stay centered. Exceptions are logged and swallowed, so the vanilla layout still runs.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace MoreHotbarSlots;

[HarmonyPatch(typeof(InventoryUI))]
internal static class InventoryUIPatch
{
    // The extra spots are added before the vanilla layout is set up.
    [HarmonyPrefix]
    [HarmonyPatch("LayoutSetup")]
    private static void LayoutSetup_Prefix(InventoryUI __instance)
    {
        try
        {
            AddExtraSpots(__instance);
        }
        catch (System.Exception e)
        {
            MoreHotbarSlots.Logger.LogError($"Failed to add extra hotbar slots: {e}");
        }
    }

    private static void AddExtraSpots(InventoryUI ui)
    {
        int target = MoreHotbarSlotsConfig.SlotCount.Value;

        // Inactive spots are included. Sorting by index makes spots[0] and spots[1] give the
        // spacing and spots[^1] the template.
        List<InventorySpot> spots = ui.GetComponentsInChildren<InventorySpot>(true)
            .OrderBy(s => s.inventorySpotIndex)
            .ToList();

        // At least two spots are needed to measure the step between them.
        if (spots.Count < 2)
        {
            MoreHotbarSlots.Logger.LogWarning($"Expected the vanilla hotbar slots under InventoryUI, found {spots.Count}. Skipping.");
            return;
        }

        if (spots.Count >= target)
        {
            return;
        }

        InventorySpot first = spots[0];
        InventorySpot template = spots[^1];
        // Spots at x 0 and x 100 give a step of (100, 0, 0).
        Vector3 step = spots[1].transform.localPosition - first.transform.localPosition;
        int vanillaCount = spots.Count;

        for (int index = vanillaCount; index < target; index++)
        {
            GameObject clone = Object.Instantiate(template.gameObject, template.transform.parent);
            clone.name = $"{template.gameObject.name} ({index + 1})";

            InventorySpot spot = clone.GetComponent<InventorySpot>();
            spot.inventorySpotIndex = index;
            // Positions count from the first spot, so index 5 lands at first + 5 × step.
            clone.transform.localPosition = first.transform.localPosition + step * index;

            RelabelSpot(clone, template.inventorySpotIndex, index);

            spots.Add(spot);
        }

        // Shift the whole row back by half the added width to keep it centered.
        Vector3 shift = -step * (target - vanillaCount) / 2f;
        foreach (InventorySpot spot in spots)
        {
            spot.transform.localPosition += shift;
        }

        MoreHotbarSlots.Logger.LogInfo($"Hotbar expanded to {target} slots.");
    }

    private static void RelabelSpot(GameObject clone, int templateIndex, int index)
    {
        KeyCode key = MoreHotbarSlotsConfig.GetKeyForSlot(index);
        // A slot with no key gets an empty label.
        string label = key == KeyCode.None ? "" : MoreHotbarSlotsConfig.GetKeyLabel(key);
        // A template at index 2 gives the placeholder "[inventory3]".
        string placeholder = $"[inventory{templateIndex + 1}]";

        foreach (InputGlyphText text in clone.GetComponentsInChildren<InputGlyphText>(true))
        {
            if (string.IsNullOrEmpty(text.template) || !text.template.Contains(placeholder))
            {
                continue;
            }

            text.SetTemplate(text.template.Replace(placeholder, label));
        }
    }
}
