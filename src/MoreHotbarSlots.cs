/*
 * Serves as the plugin entry point. Awake stores the static Instance, binds config and applies all
 * Harmony patches. Other classes use Instance for logging and for hosting coroutines, so it must
 * run before them. Each frame, Update checks the configured key of every extra slot and forwards a
 * press to that spot's HandleInput. It skips this while a text input or chat is active or the
 * player avatar is disabled or dead.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace MoreHotbarSlots;

[BepInPlugin("MivaLor.MoreHotbarSlots", "MoreHotbarSlots", "1.0.0")]
public class MoreHotbarSlots : BaseUnityPlugin
{
    internal static new ManualLogSource Logger => Instance._logger;
    private ManualLogSource _logger => base.Logger;
    internal Harmony? Harmony { get; set; }
    internal static MoreHotbarSlots Instance { get; private set; } = null!;

    private void Awake()
    {
        Instance = this;

        // The host GameObject, which runs Update and the restore coroutine, is moved to the scene
        // root and flagged HideAndDontSave.
        gameObject.transform.parent = null;
        gameObject.hideFlags = HideFlags.HideAndDontSave;

        // Bind has to come first, because SlotCount is null until then and the log line below
        // reads it.
        MoreHotbarSlotsConfig.Bind(Config);
        Patch();

        Logger.LogInfo($"{Info.Metadata.GUID} v{Info.Metadata.Version} has loaded with {MoreHotbarSlotsConfig.SlotCount.Value} hotbar slots!");
    }

    internal void Patch()
    {
        // The existing Harmony instance is reused, so calling Patch again keeps the same ID.
        Harmony ??= new Harmony(Info.Metadata.GUID);
        Harmony.PatchAll();
    }

    internal void Unpatch()
    {
        Harmony?.UnpatchAll(Harmony.Id);
    }

    private void Update()
    {
        Inventory? inventory = Inventory.instance;
        // A SlotCount of 3 leaves no extra slots to poll.
        if (inventory == null || MoreHotbarSlotsConfig.ExtraSlotCount <= 0)
        {
            return;
        }

        if (!SemiFunc.NoTextInputsActive())
        {
            return;
        }

        if (ChatManager.instance != null && ChatManager.instance.chatActive)
        {
            return;
        }

        PlayerAvatar avatar = PlayerAvatar.instance;
        if (avatar == null || avatar.isDisabled || avatar.deadSet)
        {
            return;
        }

        for (int i = MoreHotbarSlotsConfig.VanillaSlotCount; i < MoreHotbarSlotsConfig.SlotCount.Value; i++)
        {
            KeyCode key = MoreHotbarSlotsConfig.GetKeyForSlot(i);
            if (key == KeyCode.None || !Input.GetKeyDown(key))
            {
                continue;
            }

            InventorySpot? spot = InventoryPatch.GetSpot(inventory, i);
            if (spot == null)
            {
                continue;
            }

            try
            {
                // A failing slot is logged, and the remaining keys are still checked.
                spot.HandleInput();
            }
            catch (System.Exception e)
            {
                Logger.LogError($"Slot {i + 1} input failed: {e.Message}");
            }
        }
    }
}
