// Stand-in for the game's classes: not the game, only the members the plug-in names and a single
// player run that generates levels with a three-slot hotbar, a player and the run's items.
using System.Collections.Generic;
using UnityEngine;

public class Inventory : MonoBehaviour
{
    public static Inventory instance;

    // Made with room for the three vanilla slots.
    public List<InventorySpot> inventorySpots = new List<InventorySpot>(new InventorySpot[3]);

    private void Awake()
    {
        instance = this;
    }

    public void InventorySpotAddAtIndex(InventorySpot spot, int index)
    {
        inventorySpots[index] = spot;
    }
}

public class InventorySpot : MonoBehaviour
{
    public int inventorySpotIndex;

    public ItemEquippable CurrentItem { get; private set; }

    private void Start()
    {
        Inventory.instance.InventorySpotAddAtIndex(this, inventorySpotIndex);
    }

    public bool IsOccupied() => CurrentItem != null;

    public void EquipItem(ItemEquippable item)
    {
        CurrentItem = item;
        item.spot = this;
    }

    public void UnequipItem()
    {
        CurrentItem.spot = null;
        CurrentItem = null;
    }

    // An occupied spot gives its item back into the player's hands; an empty one takes the held item.
    public void HandleInput()
    {
        PlayerAvatar player = PlayerAvatar.instance;
        if (IsOccupied())
        {
            player.heldItem = CurrentItem;
            UnequipItem();
        }
        else if (player.heldItem != null)
        {
            EquipItem(player.heldItem);
            player.heldItem = null;
        }
    }
}

public class InventoryUI : MonoBehaviour
{
    private void Start()
    {
        LayoutSetup();
    }

    // The game lays out its hotbar here.
    private void LayoutSetup()
    {
    }
}

public class InputGlyphText : MonoBehaviour
{
    public string template = "";

    public void SetTemplate(string text)
    {
        template = text;
    }
}

public class ItemAttributes : MonoBehaviour
{
    public string instanceName = "";
}

public class ItemEquippable : MonoBehaviour
{
    // The spot the item sits in, if any.
    internal InventorySpot spot;

    public bool IsEquipped() => spot != null;

    public void RequestEquip(int spot, int requestingPlayerId)
    {
        Inventory.instance.inventorySpots[spot].EquipItem(this);
    }

    // An item destroyed in a spot leaves it.
    private void OnDestroy()
    {
        if (spot != null)
        {
            spot.UnequipItem();
        }
    }
}

public class PhotonView
{
    public int ViewID;
}

public class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;

    public bool isDisabled;
    public bool deadSet;
    public PhotonView photonView = new PhotonView();

    // The item in the player's hands, at most one.
    public ItemEquippable heldItem;

    private void Awake()
    {
        instance = this;
    }
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;

    public bool Generated;

    private void Awake()
    {
        Instance = this;
    }
}

public class ChatManager : MonoBehaviour
{
    public static ChatManager instance;

    public bool chatActive;

    private void Awake()
    {
        instance = this;
    }
}

public static class SemiFunc
{
    // The stand-in is single player.
    public static bool IsMultiplayer() => false;

    public static bool NoTextInputsActive() => ChatManager.instance == null || !ChatManager.instance.chatActive;
}

public class RunManager : MonoBehaviour
{
    public static RunManager instance;

    // The names of the items the run owns; every level spawns them.
    public List<string> items = new List<string>();

    private readonly List<GameObject> levelObjects = new List<GameObject>();

    private void Awake()
    {
        instance = this;
    }

    // Destroys the current level, items first, then generates the next one.
    public void ChangeLevel()
    {
        DestroyLevel();
        GameObject ui = Spawn("InventoryUI");
        ui.AddComponent<InventoryUI>();
        for (int index = 0; index < 3; index++)
        {
            GameObject spotObject = new GameObject($"Inventory Spot {index + 1}");
            spotObject.transform.parent = ui.transform;
            spotObject.transform.localPosition = new Vector3(100 * (index - 1), 0, 0);
            spotObject.AddComponent<InventorySpot>().inventorySpotIndex = index;
            GameObject label = new GameObject("Label");
            label.transform.parent = spotObject.transform;
            label.AddComponent<InputGlyphText>().template = $"[inventory{index + 1}]";
        }

        Spawn("Inventory").AddComponent<Inventory>();
        Spawn("Player").AddComponent<PlayerAvatar>();
        Spawn("Chat").AddComponent<ChatManager>();
        LevelGenerator generator = Spawn("Level Generator").AddComponent<LevelGenerator>();
        foreach (string item in items)
        {
            GameObject itemObject = Spawn(item);
            itemObject.AddComponent<ItemEquippable>();
            itemObject.AddComponent<ItemAttributes>().instanceName = item;
        }

        generator.Generated = true;
    }

    private GameObject Spawn(string name)
    {
        GameObject levelObject = new GameObject(name);
        levelObjects.Add(levelObject);
        return levelObject;
    }

    // Items are spawned last, so destroying in reverse takes them first and each unequips from its spot.
    private void DestroyLevel()
    {
        for (int i = levelObjects.Count - 1; i >= 0; i--)
        {
            Destroy(levelObjects[i]);
        }

        levelObjects.Clear();
    }

    public void ResetProgress()
    {
    }

    public void LeaveToMainMenu()
    {
        DestroyLevel();
    }
}
