/*
 * Manages the single live game state and its three save slots, each a JSON file named after its
 * slot number in the user data directory. Load and New replace the static Instance, which other
 * code reads and changes directly, so references taken before the swap still point at the old
 * state. GetSave reads a slot without touching Instance, which lets slot details be shown.
 * GameStateInstance gathers progress, both characters and the inventory, and InventoryUtils writes
 * into whichever Instance is current.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Thecablepost.assets.common;

public static class GameState
{
    public static GameStateInstance Instance = new GameStateInstance();

    public static void Save(int slot)
    {
        // Only slots 1 to 3 are valid; 0 and negative numbers are rejected too.
        if (slot <= 0 || slot > 3) throw new Exception("Invalid save slot");
        
        using var saveFile = FileAccess.Open("user://" + slot + ".json", FileAccess.ModeFlags.Write);
        var jsonString = JsonSerializer.Serialize(Instance);
        // The whole serialized state is also printed to the log.
        GD.Print("Saving: " + jsonString);
        saveFile.StoreLine(jsonString);
    }

    public static void Load(int slot)
    {
        if (slot <= 0 || slot > 3) throw new Exception("Invalid save slot");

        if (!FileAccess.FileExists("user://" + slot + ".json"))
        {
            // A missing file yields a fresh default state whose LoadedFromSlot stays -1.
            Instance = new GameStateInstance();
            return;
        }
        using var readFile = FileAccess.Open("user://" + slot + ".json", FileAccess.ModeFlags.Read);
        var jsonString = readFile.GetAsText();
        // LoadedFromSlot is assigned after deserializing, so it reflects the slot actually read
        // rather than any value stored in the file.
        Instance = JsonSerializer.Deserialize<GameStateInstance>(jsonString) ?? throw new Exception("Unable to read save file");
        Instance.LoadedFromSlot = slot;
    }

    public static void LoadAndStart(Node nodeInCurrentScene, int slot)
    {
        Load(slot);
        // An empty scene path, as in a default state, starts the game at the first Oubliette area.
        if (string.IsNullOrEmpty(Instance.LastSavePointScenePath))
        {
            TheCablePostUtils.SwapScene(nodeInCurrentScene, "res://assets/areas/1_oubliette/1.1/Oubliette1.1.tscn");
        }
        else
        {
            TheCablePostUtils.SwapScene(nodeInCurrentScene, Instance.LastSavePointScenePath);
        }
    }
    
    public static void New()
    {
        // The nested AntenState initializer sets InParty on the existing default Anten object, so
        // Anten keeps the name and icon path declared below.
        Instance = new GameStateInstance
        {
            LastSaveDisplayName = "New game",
            LastSavePointScenePath = "res://assets/areas/1_oubliette/1.1/Oubliette1.1.tscn",
            AntenState =
            {
                InParty = true
            }
        };
    }

    /// <returns> Details about the save from the slot, if it is empty a blank instance of GameState will be returned. </returns>
    public static GameStateInstance GetSave(int slot)
    {
        if (slot <= 0 || slot > 3) throw new Exception("Invalid save slot");

        // Unlike Load, this never changes Instance or LoadedFromSlot, whether or not the file
        // exists.
        if (!FileAccess.FileExists("user://" + slot + ".json")) return new GameStateInstance();
        using var readFile = FileAccess.Open("user://" + slot + ".json", FileAccess.ModeFlags.Read);
        var jsonString = readFile.GetAsText();
        return JsonSerializer.Deserialize<GameStateInstance>(jsonString) ?? throw new Exception("Unable to read save file");
    }
}

public class GameStateInstance
{
    public string LastSaveDisplayName { get; set; } = "Empty";
    public string PlayerName { get; set; } = "Player";
    public float PlayTime { get; set; } = 0f;
    public string LastSavePointScenePath { get; set; } = "";
    /// <summary>
    /// These are nullable, so a state with no stored position can be told apart from one at the
    /// origin.
    /// </summary>
    public float? SavePointPositionX { get; set; }
    public float? SavePointPositionY { get; set; }
    public bool DangerZone { get; set; } = false;
    public bool DoneBattle { get; set; } = false;

    /// <summary>
    /// This property will be set to a negative number if not loaded from a save
    /// </summary>
    public int LoadedFromSlot { get; set; } = -1;
    public string PendingElevatorId { get; set; } = null;
    public string PendingElevatorTargetScenePath { get; set; } = null;
    public string PreviousScenePath { get; set; } = null;

    public InventoryState InventoryState { get; init; } = new();
    public CharacterState AntenState { get; init; } = new()
    {
        Name = "Anten",
        IconImgPath = "res://assets/characters/anten/chibi/anten_chibi.png",
    };
    public CharacterState TeruState { get; init; } = new()
    {
        Name = "Teru",
        IconImgPath = "res://assets/characters/teru/chibi/teru_chibi.png",
    };

    public CharacterState GetCharacterState(Characters character)
    {
        if (character == Characters.ANTEN) return AntenState;
        if (character == Characters.TERU) return TeruState;
        throw new Exception("Unknown character");
    }

    public Characters GetCharacterFromState(CharacterState characterState)
    {
        // Matching is a case-insensitive substring test on Name, with Anten checked first; a name
        // containing neither throws.
        if (characterState.Name.ToLower().Contains("anten")) return Characters.ANTEN;
        if (characterState.Name.ToLower().Contains("teru")) return Characters.TERU;
        throw new Exception("Unknown character");
    }

    public List<CharacterState> GetCharacterStates()
    {
        return new() { AntenState, TeruState };
    }

    public void ResetHealth()
    {
        // AddHealth caps at each character's maximum, so adding 9999 refills each character to
        // full.
        foreach (var cs in GetCharacterStates())
            cs.AddHealth(9999);
    }
}

public class InventoryState
{
    /// <summary>
    /// Ten slots, with null meaning empty; characters refer to items here by index through
    /// ArmourSlot and WeaponSlot.
    /// </summary>
    [JsonInclude] public ItemType?[] Slots = new ItemType?[10];
}

public static class InventoryUtils
{
    /// <returns>Whether item was successfully added (ie. if had space)</returns>
    public static bool AddToInventory(ItemType itemType)
    {
        var slots = GameState.Instance.InventoryState.Slots;
        // Scans from slot 0 and fills the first empty slot, so items pack toward the front; a full
        // inventory is left unchanged and false is returned.
        for (var i = 0; i < slots.Length; i++)
        {
            if (slots[i] == null)
            {
                slots[i] = itemType;
                return true;
            }
        }

        return false;
    }
}
