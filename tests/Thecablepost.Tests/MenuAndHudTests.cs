/*
 * Builds the HUD and the in-game menu by hand, then drives them through input: using and equipping
 * items, changing a volume, and showing the HUD card on damage. BuildHud nests the menu under the
 * HUD's Menu control and fills each private field by name. Tests open the menu with
 * Game_Inventory, which pauses the tree, and read back the labels' parsed text.
 */
using Godot;
using Thecablepost.assets.common;
using Thecablepost.assets.gui.hud;
using Thecablepost.assets.gui.hud.menu;
using Xunit;

public class MenuAndHudTests
{
	/// <summary>
	/// Builds one character card with its health bar, windows, name label and three profile
	/// pictures for health levels. The character enum is passed in as a Variant.
	/// </summary>
	internal static CharacterHud Card(Node parent, string name, Characters character)
	{
		var card = new CharacterHud { Name = name };
		card.Set("_healthBar", Scenes.Add<TextureProgressBar>(card, "HealthBar"));
		card.Set("_playerWindow", Scenes.Add<TextureRect>(card, "PlayerWindow"));
		card.Set("_playerProfilePic", Scenes.Add<TextureRect>(card, "ProfilePic"));
		card.Set("_playerWindowTitle", Scenes.Add<TextureRect>(card, "WindowTitle"));
		card.Set("_charNameLabel", Scenes.Add<RichTextLabel>(card, "NameLabel"));
		card.Set("_character", Variant.From(character));
		card.Set("_profilePicHealthLevels", new GodotObject[] { new Texture2D(), new Texture2D(), new Texture2D() });
		parent.AddChild(card);
		return card;
	}

	/// <summary>The HUD with both cards and the in-game menu, processed while the tree is paused.</summary>
	private static (Hud, InGameMenu) BuildHud(Node root)
	{
		// ProcessMode Always keeps the HUD, and the menu that inherits from it, running while
		// Game_Inventory has the tree paused, so they can take the press that closes it.
		var hud = new Hud { Name = "Hud", ProcessMode = Node.ProcessModeEnum.Always };
		var menuControl = Scenes.Add<Control>(hud, "Menu");
		hud.Set("_menu", menuControl);
		hud.Set("AntenCard", Card(hud, "AntenCard", Characters.ANTEN));
		hud.Set("TeruCard", Card(hud, "TeruCard", Characters.TERU));
		var menu = new InGameMenu { Name = "InGameMenu" };
		menu.Set("_hud", hud);
		var content = Scenes.Add<Control>(menu, "Content");
		menu.Set("_menuContent", content);
		menu.Set("_consoleText", Scenes.Add<RichTextLabel>(content, "ConsoleText"));
		menu.Set("_scrollableWindowBg", Scenes.Add<Sprite2D>(content, "ScrollBg"));
		menu.Set("_scrollableWindowText", Scenes.Add<RichTextLabel>(content, "ScrollText"));
		menu.Set("_itemDescriptionBg", Scenes.Add<Sprite2D>(content, "DescriptionBg"));
		menu.Set("_itemDescriptionText", Scenes.Add<RichTextLabel>(content, "DescriptionText"));
		menu.Set("_itemApplyToBg", Scenes.Add<Sprite2D>(content, "ApplyToBg"));
		menu.Set("_itemApplyToText", Scenes.Add<RichTextLabel>(content, "ApplyToText"));
		menu.Set("_itemApplyToCharStatsText", Scenes.Add<RichTextLabel>(content, "StatsText"));
		menuControl.AddChild(menu);
		root.AddChild(hud);
		return (hud, menu);
	}

	private static string Text(InGameMenu menu, string path) => menu.GetNode<RichTextLabel>(path).GetParsedText();

	[Fact]
	public void InGameMenuUsesAnItemOnAPartyMember()
	{
		var game = new Game();
		GameState.Instance.AntenState.InParty = true;
		GameState.Instance.TeruState.InParty = true;
		GameState.Instance.InventoryState.Slots[0] = ItemType.HealingPotion;
		InGameMenu menu = null;
		game.Open(root => (_, menu) = BuildHud(root));
		game.Frame();
		// The damage comes after the first frame. Anten drops to 70, and the potion later brings
		// Anten to 80.
		GameState.Instance.AntenState.SubtractHealth(30);

		game.Press("Game_Inventory");
		Assert.True(game.Tree.Paused);
		Assert.True(menu.GetNode<Control>("Content").Visible);
		Assert.Contains(" > Items", Text(menu, "Content/ConsoleText"));

		// Enter on Items lists the inventory, and Enter on the potion lists the party members. The
		// stats show each member's HP, with Anten's 70 first.
		game.Press("Menu_Enter");
		Assert.Contains("Imperfect cell", Text(menu, "Content/ScrollText"));
		Assert.Contains("// Back", Text(menu, "Content/ScrollText"));

		game.Press("Menu_Enter");
		Assert.Contains(" > Anten", Text(menu, "Content/ApplyToText"));
		Assert.StartsWith("HP: 70", Text(menu, "Content/StatsText"));
		Assert.Contains("Luck: TODO\nHP: 100", Text(menu, "Content/StatsText"));

		// Using the potion empties its slot.
		game.Press("Menu_Enter");
		Assert.Equal(80, GameState.Instance.AntenState.GetHealth());
		Assert.Null(GameState.Instance.InventoryState.Slots[0]);

		// A second Game_Inventory closes the menu and unpauses the tree.
		game.Press("Game_Inventory");
		Assert.False(game.Tree.Paused);
		Assert.False(menu.GetNode<Control>("Content").Visible);
	}

	[Fact]
	public void AnItemThatCannotBeUsedKeepsItsSlotAndSaysWhy()
	{
		var game = new Game();
		GameState.Instance.AntenState.InParty = true;
		GameState.Instance.InventoryState.Slots[0] = ItemType.HealingPotion;
		InGameMenu menu = null;
		game.Open(root => (_, menu) = BuildHud(root));
		// Anten is at full health, so the third Enter refuses the potion. The slot keeps it and
		// the description explains why.
		game.Press("Game_Inventory");
		game.Press("Menu_Enter");
		game.Press("Menu_Enter");
		game.Press("Menu_Enter");
		Assert.Equal(ItemType.HealingPotion, GameState.Instance.InventoryState.Slots[0]);
		Assert.Equal("Already at full health!", Text(menu, "Content/DescriptionText"));
	}

	[Fact]
	public void AccessoriesEquipTheHelmet()
	{
		var game = new Game();
		GameState.Instance.AntenState.InParty = true;
		GameState.Instance.InventoryState.Slots[3] = ItemType.TestHelmet;
		InGameMenu menu = null;
		game.Open(root => (_, menu) = BuildHud(root));
		game.Press("Game_Inventory");
		// One Backward moves from Items to the entry whose list shows the helmet in slot 3.
		game.Press("Game_Backward");
		game.Press("Menu_Enter");
		Assert.Contains("Test Helmet", Text(menu, "Content/ScrollText"));
		game.Press("Menu_Enter");
		game.Press("Menu_Enter");
		// Equipping records inventory slot index 3 as Anten's armour slot, and the helmet stays in
		// the inventory.
		Assert.Equal(3, GameState.Instance.AntenState.ArmourSlot);
		Assert.Equal(ItemType.TestHelmet, GameState.Instance.InventoryState.Slots[3]);
	}

	[Fact]
	public void InGameOptionsChangeAVolume()
	{
		var game = new Game();
		InGameMenu menu = null;
		game.Open(root => (_, menu) = BuildHud(root));
		game.Press("Game_Inventory");
		// Two Forward presses reach Options. One Left lowers Master from 100 to 90 and sets the
		// bus to the decibel value of 0.9.
		game.Press("Game_Forward");
		game.Press("Game_Forward");
		game.Press("Menu_Enter");
		game.Press("Game_Left");
		Assert.Equal(90, AudioSettings.Data.MasterVolume);
		Assert.Equal(Mathf.LinearToDb(0.9f), AudioServer.GetBusVolumeDb(AudioServer.GetBusIndex("Master")));
		Assert.Contains("Master   [========= ]  90%", Text(menu, "Content/ScrollText"));
	}

	[Fact]
	public void HudCardOpensOnDamageAndClosesFourSecondsLater()
	{
		var game = new Game();
		GameState.Instance.AntenState.InParty = true;
		GameState.Instance.DangerZone = true;
		Hud hud = null;
		game.Open(root => (hud, _) = BuildHud(root));
		// 300 frames is five seconds with Anten in the party and the area a danger zone. Only
		// Anten's card shows, and its window stays closed.
		game.Frame(300);
		Assert.True(hud.AntenCard.Visible);
		Assert.False(hud.TeruCard.Visible);
		var window = hud.AntenCard.GetNode<TextureRect>("PlayerWindow");
		Assert.False(window.Visible);

		// 50 damage opens the window on the next frame. It is still open after 236 frames and
		// closed by 246, which brackets about four seconds (240 frames).
		GameState.Instance.AntenState.SubtractHealth(50);
		game.Frame();
		Assert.Equal(58, hud.AntenCard.GetNode<TextureProgressBar>("HealthBar").Value);
		Assert.True(window.Visible);
		game.Frame(235);
		Assert.True(window.Visible);
		game.Frame(10);
		Assert.False(window.Visible);
	}
}
