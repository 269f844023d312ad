/*
 * Holds one party member's saved stats: health capped by a maximum, plus armour and weapon stored
 * as inventory slot indices, with -1 meaning none. Only the [JsonInclude] fields are serialized,
 * so IconImg is not saved and must be rebuilt from IconImgPath through LoadIconImage.
 */
using Godot;
using System;
using System.Text.Json.Serialization;

namespace Thecablepost.assets.common;

public class CharacterState
{
    [JsonInclude] public string Name = "Unknown character";
    [JsonInclude] public string IconImgPath = string.Empty;
    public Texture2D IconImg = null;
    [JsonInclude] public bool InParty = false;
    [JsonInclude] private int _health = 100;
    [JsonInclude] private int _maxHealth = 100;
    [JsonInclude] public int ArmourSlot = -1;
    [JsonInclude] public int WeaponSlot = -1;
    
    public void AddHealth(int amount)
    {
        _health = Math.Min(_maxHealth, _health + amount);
    }

    // Returns if the subtraction has killed the character (0hp or lower reached)
    public bool SubtractHealth(int amount)
    {
        if (ArmourSlot != -1 && GameState.Instance.InventoryState.Slots[ArmourSlot] == ItemType.TestHelmet)
        {
            // With the helmet equipped, damage drops by a tenth and is rounded, so 20 becomes 18;
            // health is then clamped at 0.
            amount = (int)Math.Round(amount * 0.9f);
        }
        
        _health = Math.Max(0, _health - amount);
        return _health == 0;
    }

    public int GetHealth()
    {
        return _health;
    }

    public int GetMaxHealth()
    {
        return _maxHealth;
    }

    public void SetMaxHealth(int maxHealth)
    {
        _maxHealth = maxHealth;
        // Lowering the maximum pulls current health down to it.
        if (_health > _maxHealth) _health = _maxHealth;
    }

    public void LoadIconImage()
    {
        IconImg = GD.Load<Texture2D>(IconImgPath);
    }
}
