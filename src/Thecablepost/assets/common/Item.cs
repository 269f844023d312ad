/*
 * Maps each item type to a shared static ItemDetails that holds its display text, the menu screen
 * it belongs to and an OnUse callback. That callback takes the target character and the inventory
 * slot index. GetItemDetails is an extension on nullable item types, so an empty inventory slot
 * yields null, while a type with no entry yields the unknown details, whose OnUse is null.
 */
using Godot;
using System.Linq;
using Thecablepost.assets.gui.hud.menu;

namespace Thecablepost.assets.common;

public static class ItemTypeUtils
{
    public static ItemDetails? GetItemDetails(this ItemType? itemType)
    {
        // Null comes from an empty inventory slot and is passed through instead of mapping to the
        // unknown item.
        if (itemType == null) return null;
        if (itemType == ItemType.TestItem) return ItemDetailsContainer.TestItemDetails;
        if (itemType == ItemType.HealingPotion) return ItemDetailsContainer.HealingPotionItemDetails;
        if (itemType == ItemType.TestHelmet) return ItemDetailsContainer.TestHelmetItemDetails;
        return ItemDetailsContainer.UnknownItemDetails;
    }
}

public static class ItemDetailsContainer
{
    public static ItemDetails TestItemDetails = new()
    {
        Name = "Test Item",
        Description = "This is a test item",
        Screen = InGameMenuScreen.Items,
        OnUse = (_, _) =>
        {
            GD.Print("Consumed the test item!");
            return ItemUseResult.Fail();
        }
    };

    public static ItemDetails HealingPotionItemDetails = new()
    {
        Name = "Imperfect cell",
        Description = "Heals you 10hp, requires two more components to reach its full potential.",
        Screen = InGameMenuScreen.Items,
        OnUse = (applyTo, _) =>
        {
            // A character at full health keeps the potion and gets a message. Otherwise health
            // rises by 10, but AddHealth caps it, so 95 of 100 becomes 100.
            if (applyTo.GetHealth() >= applyTo.GetMaxHealth())
            {
                GD.Print("Didn't consume healing potion as on full health already.");
                return ItemUseResult.Fail("Already at full health!");
            }

            applyTo.AddHealth(10);
            GD.Print("Consumed healing potion!");
            return ItemUseResult.Success();
        }
    };

    public static ItemDetails TestHelmetItemDetails = new()
    {
        Name = "Test Helmet",
        Description = "+3 defence",
        Screen = InGameMenuScreen.Armour,
        OnUse = EquipArmour
    };

    public static ItemDetails UnknownItemDetails = new()
    {
        Name = "UNKNOWN ITEM",
        Description = "UNKNOWN ITEM",
        Screen = InGameMenuScreen.Items,
        OnUse = null
    };

    private static ItemUseResult EquipArmour(CharacterState characterState, int inventorySlot)
    {
        // Any character already wearing the item in this slot is unequipped first, so one
        // inventory item is worn by at most one of the two characters.
        foreach (var state in GameState.Instance.GetCharacterStates().Where(x => x.ArmourSlot == inventorySlot))
        {
            state.ArmourSlot = -1;
        }

        characterState.ArmourSlot = inventorySlot;

        return ItemUseResult.Fail();
    }
    
    private static ItemUseResult EquipWeapon(CharacterState characterState, int inventorySlot)
    {
        // Applies the same single-owner rule as EquipArmour, here to weapon slots.
        foreach (var state in GameState.Instance.GetCharacterStates().Where(x => x.WeaponSlot == inventorySlot))
        {
            state.WeaponSlot = -1;
        }

        characterState.WeaponSlot = inventorySlot;

        return ItemUseResult.Fail();
    }
}
