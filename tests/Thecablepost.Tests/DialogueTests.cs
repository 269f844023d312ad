/*
 * Runs the dialogue box, animated portraits, interactable areas and battery chests through Game.
 * Each test answers the shown messages, then checks the option returned and what the scene shows.
 * RunDialogue hands back a task that completes with the chosen option number, so each test starts
 * a dialogue, feeds input through Answer or Press, and then waits on the task or on the dialogue
 * node going away. PlayerBeside and OpenChest build the shared setup: a player facing right at an
 * area 20 pixels ahead.
 */
using System.Linq;
using System.Threading.Tasks;
using Godot;
using Thecablepost.assets.characters;
using Thecablepost.assets.common;
using Thecablepost.assets.gui.dialogueCs;
using Thecablepost.assets.items.battery_chest;
using Xunit;

public class DialogueTests
{
	[Fact]
	public void DialogueReturnsTheChosenOption()
	{
		var game = new Game();
		var root = game.Open(_ => { });
		var dialogue = new DialogueCsManager(root);
		// With a single option, the task completes with 1, the voice player is playing and the
		// name label shows Teru.
		Task<int> next = dialogue.RunDialogue(TheCablePostDialogueFrames.TeruDefault, "Teru", "Hello there", "Next");
		game.Answer("Hello there");
		game.Until(() => next.IsCompleted);
		Assert.Equal(1, next.Result);
		Assert.True(game.Dialogue().GetNode<AudioStreamPlayer>("VoiceSfx").Playing);
		var textBg = game.Dialogue().GetNode<TextureRect>("Dialogue/TextBg");
		Texture2D withNameplate = textBg.Texture;
		Assert.NotNull(withNameplate);
		Assert.Equal("Teru", game.Dialogue().GetNode<RichTextLabel>("Dialogue/CharacterNameLabel").Text);

		Task<int> second = dialogue.RunDialogue(TheCablePostDialogueFrames.TeruDefault, "Teru", "Pick one", "Hi", "Yo");
		// Game_Right moves to the second option, so Enter completes the task with 2; options are
		// counted from 1.
		game.Answer("Pick one", "Game_Right", "Menu_Enter");
		game.Until(() => second.IsCompleted);
		Assert.Equal(2, second.Result);

		Task<int> first = dialogue.RunDialogue(TheCablePostDialogueFrames.TeruDefault, "Teru", "Again", "Hi", "Yo");
		// An Enter pressed before the message is answered does not change the choice, and the
		// first option is still returned.
		game.Press("Menu_Enter");
		game.Answer("Again");
		game.Until(() => first.IsCompleted);
		Assert.Equal(1, first.Result);

		// An empty name and a single empty option complete the task with 0 without any input. The
		// text background then changes to a different texture, the no-nameplate one that Scenes
		// sets apart from the nameplate one.
		Task<int> none = dialogue.RunDialogue(TheCablePostDialogueFrames.Empty, "", "Just words", "");
		game.Until(() => none.IsCompleted);
		Assert.Equal(0, none.Result);
		Assert.NotNull(textBg.Texture);
		Assert.NotSame(withNameplate, textBg.Texture);
		// The dialogue node is gone only after a frame has passed.
		dialogue.Close();
		game.Frame();
		Assert.Null(game.Dialogue());
	}

	[Fact]
	public void AnAnimatedPortraitCyclesItsFrames()
	{
		var game = new Game();
		var root = game.Open(_ => { });
		var dialogue = new DialogueCsManager(root);
		dialogue.RunDialogue(TheCablePostDialogueFrames.TeruNervous, "Teru", "Eep", "Next");
		var img = game.Dialogue().GetNode<TextureRect>("Dialogue/Img");
		var seen = new System.Collections.Generic.HashSet<Texture2D>();
		// Over twenty frames, the Img rect shows every frame of TeruNervous and no other texture.
		for (int i = 0; i < 20; i++)
		{
			game.Frame();
			seen.Add(img.Texture);
		}
		Assert.Equal(TheCablePostDialogueFrames.TeruNervous.Frames.ToHashSet(), seen);
	}

	internal static CharacterController PlayerBeside(Node root, float x = 0)
	{
		var anten = Game.Character(root, "Anten", Characters.ANTEN, x, 0, CharacterInputMode.Player);
		// Facing right points the player at areas placed to its right, such as those at x 20 in
		// the tests below.
		anten.FacingDirection = Vector2.Right;
		return anten;
	}

	[Fact]
	public void AnInteractableTalksOnceAndCanTriggerAgain()
	{
		var game = new Game();
		CharacterController anten = null;
		TestDialogue talk = null;
		game.Open(root =>
		{
			anten = PlayerBeside(root);
			var npc = Game.Character(root, "Npc", Characters.TERU, 40, 0);
			talk = Game.Area<TestDialogue>(root, "TestDialogue", 20, 0, 32, 32);
			talk.Set("npc", npc);
		});
		// The prompt sprite shows only while the player faces the area; turning left hides it
		// within two frames.
		game.Frame(2);
		var prompt = talk.GetNode<Sprite2D>("InteractableSprite");
		Assert.True(prompt.Visible);
		anten.FacingDirection = Vector2.Left;
		game.Frame(2);
		Assert.False(prompt.Visible);
		anten.FacingDirection = Vector2.Right;

		Game.Hold("Debug_Skip");
		// The player stays locked through the whole exchange: eight portrait lines, the greeting
		// and the reply to Hi. After that, CanTrigger is true again and control returns.
		game.Press("Game_Interact");
		Assert.Equal(CharacterInputMode.Locked, anten.InputMode);
		foreach (string line in new[] { "TeruDefault", "TeruDefault2", "TeruNervous", "TeruSmiling", "TeruUmbrella", "TeruSad", "TeruShouting", "TeruScared" })
		{
			game.Answer(line);
		}
		game.Answer("Hello world!");
		game.Answer("You said Hi");
		game.Until(() => talk.CanTrigger);
		Assert.Equal(CharacterInputMode.Player, anten.InputMode);
		game.Frame();
		Assert.Null(game.Dialogue());
		// A second interaction starts again, so this area can be triggered more than once.
		game.Press("Game_Interact");
		Assert.Equal(CharacterInputMode.Locked, anten.InputMode);
	}

	/// <summary>The player facing a chest that holds an Imperfect cell, with Debug_Skip held.</summary>
	private static BatteryChest OpenChest(Game game)
	{
		BatteryChest chest = null;
		game.Open(root =>
		{
			PlayerBeside(root);
			chest = Game.Area<BatteryChest>(root, "Chest", 20, 0, 32, 32);
			// Variant.From wraps the enum so that Set can store it in the chest's _itemToGive
			// member.
			chest.Set("_itemToGive", Variant.From(ItemType.HealingPotion));
			chest.Set("_sprite", Scenes.Add<AnimatedSprite2D>(chest, "Sprite"));
		});
		Game.Hold("Debug_Skip");
		return chest;
	}

	[Fact]
	public void AChestGivesItsItemIntoTheFirstFreeSlot()
	{
		var game = new Game();
		// Slot 0 is taken, so the HealingPotion is expected in slot 1, the first free one, and the
		// chest sprite then plays.
		GameState.Instance.InventoryState.Slots[0] = ItemType.TestItem;
		BatteryChest chest = OpenChest(game);
		game.Press("Game_Interact");
		game.Answer("You got: Imperfect cell");
		game.Until(() => game.Dialogue() == null);
		Assert.Equal(ItemType.HealingPotion, GameState.Instance.InventoryState.Slots[1]);
		Assert.True(chest.GetNode<AnimatedSprite2D>("Sprite").IsPlaying());
	}

	[Fact]
	public void AChestMetWithAFullInventoryCanBeTriedAgainOnce()
	{
		var game = new Game();
		// With all ten slots full, the chest reports the item and the full inventory and keeps the
		// item.
		for (int i = 0; i < 10; i++) GameState.Instance.InventoryState.Slots[i] = ItemType.TestItem;
		BatteryChest chest = OpenChest(game);
		game.Press("Game_Interact");
		game.Answer("You got: Imperfect cell");
		game.Answer("But your inventory was full");
		game.Until(() => game.Dialogue() == null && chest.CanTrigger);
		Assert.DoesNotContain((ItemType?)ItemType.HealingPotion, GameState.Instance.InventoryState.Slots);

		// Freeing slot 5 lets the retry succeed and fill it. After that the chest counts as
		// opened, so a third try gives nothing and slot 6 stays empty.
		GameState.Instance.InventoryState.Slots[5] = null;
		game.Press("Game_Interact");
		game.Answer("You got: Imperfect cell");
		game.Until(() => game.Dialogue() == null && chest.CanTrigger);
		Assert.Equal(ItemType.HealingPotion, GameState.Instance.InventoryState.Slots[5]);

		GameState.Instance.InventoryState.Slots[6] = null;
		game.Press("Game_Interact");
		game.Answer("You have already opened this chest");
		game.Until(() => game.Dialogue() == null && chest.CanTrigger);
		Assert.Null(GameState.Instance.InventoryState.Slots[6]);
	}
}
