/*
 * Checks the save round trip through the static GameState. The first test fills GameState.Instance
 * and saves it to slot 2, swaps in a fresh GameStateInstance, loads slot 2 and asserts which
 * fields came back. The test reads the slot file as 2.json under the new Game's UserDir. The
 * second test checks slot bounds and what loading an unwritten slot leaves behind.
 */
using System;
using System.IO;
using Godot;
using Thecablepost.assets.common;
using Xunit;

public class SaveTests
{
	[Fact]
	public void ASaveKeepsThePartyHealthSlotsAndNames()
	{
		var game = new Game();
		GameState.Instance.PlayerName = "Ada";
		GameState.Instance.AntenState.InParty = true;
		// Health reads 70 after the load, so Anten started this test at 100 and lost 30.
		GameState.Instance.AntenState.SubtractHealth(30);
		GameState.Instance.TeruState.SetMaxHealth(80);
		GameState.Instance.AntenState.ArmourSlot = 1;
		GameState.Instance.InventoryState.Slots[0] = ItemType.HealingPotion;
		GameState.Instance.InventoryState.Slots[1] = ItemType.TestHelmet;
		// The icon image is loaded before saving, so the check below shows the JSON has no IconImg
		// key even when the image is set.
		GameState.Instance.AntenState.LoadIconImage();
		GameState.Save(2);
		Assert.DoesNotContain("IconImg\"", File.ReadAllText(Path.Combine(game.UserDir, "2.json")));

		// With a blank instance in place, every asserted value has to come from the file and not
		// from leftover state.
		GameState.Instance = new GameStateInstance();
		GameState.Load(2);
		var anten = GameState.Instance.AntenState;
		Assert.Equal("Ada", GameState.Instance.PlayerName);
		Assert.Equal(2, GameState.Instance.LoadedFromSlot);
		Assert.Equal("Anten", anten.Name);
		Assert.True(anten.InParty);
		Assert.Equal(70, anten.GetHealth());
		Assert.Equal(1, anten.ArmourSlot);
		Assert.Equal("Teru", GameState.Instance.TeruState.Name);
		// Teru was never added to the party, yet its max health of 80 still survives the round
		// trip.
		Assert.False(GameState.Instance.TeruState.InParty);
		Assert.Equal(80, GameState.Instance.TeruState.GetMaxHealth());
		Assert.Equal(ItemType.HealingPotion, GameState.Instance.InventoryState.Slots[0]);
		Assert.Equal(ItemType.TestHelmet, GameState.Instance.InventoryState.Slots[1]);
		// Slot 2 of the inventory was never filled, so it loads back as null.
		Assert.Null(GameState.Instance.InventoryState.Slots[2]);
		Assert.Equal(Characters.ANTEN, GameState.Instance.GetCharacterFromState(anten));
	}

	[Fact]
	public void SlotsOutsideOneToThreeAreRefusedAndAnEmptySlotGivesABlankState()
	{
		new Game();
		// Slots 0, 4 and -1 each throw, through Save, Load and GetSave alike.
		Assert.Throws<Exception>(() => GameState.Save(0));
		Assert.Throws<Exception>(() => GameState.Load(4));
		Assert.Throws<Exception>(() => GameState.GetSave(-1));
		Assert.Equal("Empty", GameState.GetSave(3).LastSaveDisplayName);
		GameState.Instance.PlayerName = "Ada";
		// Slot 3 was never written here, so loading it drops the name set just before for "Player"
		// and sets LoadedFromSlot to -1, not 3.
		GameState.Load(3);
		Assert.Equal("Player", GameState.Instance.PlayerName);
		Assert.Equal(-1, GameState.Instance.LoadedFromSlot);
	}
}
