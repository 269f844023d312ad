/*
 * Covers typing a name, saving at a save point, declining to save, and both exits from the death
 * screen. Key sends key events straight through Input.ParseInputEvent, so the name screen reacts
 * without a frame. The save point tests hold Debug_Skip for the rest of the test and answer
 * dialogue lines by their opening text. Save files land in the Game's temporary user folder, named
 * by slot number, such as 2.json.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using Godot;
using Thecablepost.assets.characters;
using Thecablepost.assets.common;
using Thecablepost.assets.common.death;
using Thecablepost.assets.gui.save_screen;
using Xunit;

public class NameAndSaveTests
{
	/// <summary>
	/// Sends one pressed key event, with shift held when asked.
	/// </summary>
	private static void Key(Key key, bool shift = false) =>
		Input.ParseInputEvent(new InputEventKey { Keycode = key, Pressed = true, ShiftPressed = shift });

	[Fact]
	public void NameEntryTypesPicksAndStoresTheName()
	{
		var game = new Game();
		NameInputScreen screen = null;
		game.Open(root =>
		{
			screen = new NameInputScreen { Name = "NameInput" };
			screen.Set("_selectionIndicator", Scenes.Add<RichTextLabel>(screen, "Indicator"));
			screen.Set("_chibbi", Scenes.Add<Sprite2D>(screen, "Chibbi"));
			root.AddChild(screen);
		});
		game.Frame();
		// Space, a, a shifted B and c are typed, then Backspace removes the c.
		Key(Godot.Key.Space);
		Key(Godot.Key.A);
		Key(Godot.Key.B, shift: true);
		Key(Godot.Key.C);
		Key(Godot.Key.Backspace);
		Assert.Equal(" aB", screen.PlayerName);
		// Right, Down and Enter pick a letter from the on-screen grid, here "o".
		Key(Godot.Key.Right);
		Key(Godot.Key.Down);
		Key(Godot.Key.Enter);
		Assert.Equal(" aBo", screen.PlayerName);
		// Only six of the ten z's fit, which caps the name at ten characters.
		for (int i = 0; i < 10; i++) Key(Godot.Key.Z);
		Assert.Equal(" aBozzzzzz", screen.PlayerName);
		// Four Down presses and then Enter finish entry. The stored name drops the leading space,
		// and Backspace is ignored once the screen is done.
		for (int i = 0; i < 4; i++) Key(Godot.Key.Down);
		Key(Godot.Key.Enter);
		Assert.True(screen.Done);
		Assert.Equal("aBozzzzzz", GameState.Instance.PlayerName);
		Key(Godot.Key.Backspace);
		Assert.Equal(" aBozzzzzz", screen.PlayerName);
	}

	private static (CharacterController, WeylandInteraction141) OpenSavePoint(Game game)
	{
		CharacterController anten = null;
		WeylandInteraction141 point = null;
		game.Open(root =>
		{
			// Anten stands 20 px below the save area, facing up toward it, with Weyland above.
			anten = Game.Character(root, "Anten", Characters.ANTEN, 100, 200, CharacterInputMode.Player);
			anten.FacingDirection = Vector2.Up;
			var weyland = Game.Character(root, "Weyland", Characters.NONE, 100, 150);
			point = Game.Area<WeylandInteraction141>(root, "SavePoint", 100, 180, 40, 40);
			point.Set("_anten", anten);
			point.Set("_weyland", weyland);
		});
		Game.Hold("Debug_Skip");
		return (anten, point);
	}

	private const string Question = "Would you like to confess thy journey so far, my child of the Trispark?";

	[Fact]
	public void ASavePointWritesTheChosenFile()
	{
		var game = new Game();
		var (anten, point) = OpenSavePoint(game);
		// Interacting locks Anten's input, and accepting the first answer opens the save screen.
		game.Press("Game_Interact");
		Assert.Equal(CharacterInputMode.Locked, anten.InputMode);
		game.Answer(Question);
		game.Until(() => game.Tree.Nodes().OfType<SaveScreen>().Any(), what: "the save screen");
		game.Frame();
		string files = game.Labels();
		// File 1 is selected first and shows the player name, a 0 and Empty.
		Assert.Contains("----- > File 1 < -----\nPlayer\n0\nEmpty", files);
		Assert.Contains("File 3", files);

		game.Press("Game_Backward");
		Assert.Contains("----- > File 2 < -----", game.Labels());
		// Saving writes 2.json with the save scene path and Anten's position (100, 200). It then
		// gives input back and lets the point trigger again, and the screen is gone a frame later.
		game.Press("Menu_Enter");
		var saved = JsonSerializer.Deserialize<GameStateInstance>(File.ReadAllText(Path.Combine(game.UserDir, "2.json")));
		Assert.Equal("Oubliette", saved.LastSaveDisplayName);
		Assert.Equal("res://assets/areas/1_oubliette/1.4/Oubliette1.4.tscn", saved.LastSavePointScenePath);
		Assert.Equal(100f, saved.SavePointPositionX);
		Assert.Equal(200f, saved.SavePointPositionY);
		Assert.Equal(CharacterInputMode.Player, anten.InputMode);
		Assert.True(point.CanTrigger);
		game.Frame();
		Assert.Empty(game.Tree.Nodes().OfType<SaveScreen>());
	}

	[Fact]
	public void DecliningToSaveWritesNothing()
	{
		var game = new Game();
		var (anten, point) = OpenSavePoint(game);
		game.Press("Game_Interact");
		// Right then Enter picks the second answer, which leads to a parting line and no save. The
		// file pattern matches single-character names such as 2.json.
		game.Answer(Question, "Game_Right", "Menu_Enter");
		game.Answer("May your journey forward be without peril, my child.");
		game.Until(() => point.CanTrigger);
		Assert.Equal(CharacterInputMode.Player, anten.InputMode);
		Assert.Empty(Directory.GetFiles(game.UserDir, "?.json"));
	}

	private static void OpenDeathScreen(Game game) =>
		game.Tree.OpenScene(GD.Load<PackedScene>("res://assets/common/death/DeathScreen.tscn"));

	[Fact]
	public void WithNoLoadedSlotDeathGoesToTheMainMenu()
	{
		var game = new Game();
		OpenDeathScreen(game);
		// With no slot loaded, the death scene spawns 41 DeadWindow nodes, keeps its menu hidden
		// and then goes to the main menu.
		game.Until(() => game.Scene.GetChildren().Count(n => n.Name == "DeadWindow") == 41, what: "41 windows");
		Assert.False(game.Scene.GetNode<CanvasGroup>("DeathUiContainer").Visible);
		game.Until(() => game.Scene.SceneFilePath == Scenes.MainMenu);
	}

	[Fact]
	public void RespawnLoadsTheSlotThatWasLoaded()
	{
		var game = new Game();
		// Slot 1 is saved at full health before Anten's health is taken, so respawning from it
		// brings Anten back to 100.
		GameState.Instance.LastSavePointScenePath = "res://assets/areas/1_oubliette/1.4/Oubliette1.4.tscn";
		GameState.Save(1);
		GameState.Instance.LoadedFromSlot = 1;
		GameState.Instance.AntenState.SubtractHealth(100);
		OpenDeathScreen(game);
		var container = game.Scene.GetNode<CanvasGroup>("DeathUiContainer");
		game.Until(() => container.Visible, what: "the death menu");
		game.Frame();
		Assert.Contains(" > Respawn < ", container.GetNode<RichTextLabel>("Reload").Text);
		// Right moves the marker from Respawn to MainMenu and clears it from Respawn. Left moves
		// it back before Enter.
		game.Press("Game_Right");
		Assert.Contains(" > MainMenu < ", container.GetNode<RichTextLabel>("MainMenu").Text);
		Assert.DoesNotContain(">", container.GetNode<RichTextLabel>("Reload").Text);
		game.Press("Game_Left");
		game.Press("Menu_Enter");
		Assert.Equal(1, GameState.Instance.LoadedFromSlot);
		Assert.Equal(100, GameState.Instance.AntenState.GetHealth());
		game.Until(() => game.Scene.SceneFilePath == "res://assets/areas/1_oubliette/1.4/Oubliette1.4.tscn");
	}
}
