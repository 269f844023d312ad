/*
 * Drives the main menu through input presses: the title card, the menu list, quitting, a new game,
 * loading a slot and the audio options. Each Press holds an action for one frame and releases it
 * for one, so the console text can be read right after. Selection wraps, so Game_Forward from New
 * Game lands on Quit, and Game_Backward steps down the list.
 */
using Godot;
using Thecablepost.assets.common;
using Xunit;

public class MainMenuTests
{
	/// <summary>
	/// Opens the main menu scene on the given Game, or on a new one, and runs one frame so it is
	/// set up.
	/// </summary>
	private static Game OpenMainMenu(Game game = null)
	{
		game ??= new Game();
		game.Tree.OpenScene(GD.Load<PackedScene>(Scenes.MainMenu));
		game.Frame();
		return game;
	}

	/// <summary>The main menu past its title card.</summary>
	private static Game OpenMenuList(Game game = null)
	{
		// The first Menu_Enter dismisses the title card.
		game = OpenMainMenu(game);
		game.Press("Menu_Enter");
		return game;
	}

	private static RichTextLabel Console(Game game) => game.Scene.GetNode<RichTextLabel>("ConsoleText");

	[Fact]
	public void TitleCardGivesWayToTheMenuAndQuitQuitsTheTree()
	{
		var game = OpenMainMenu();
		// While the title card shows, the console text stays hidden.
		game.Frame(5);
		Assert.False(Console(game).Visible);

		game.Press("Menu_Enter");
		Assert.True(Console(game).Visible);
		string menu = Console(game).Text;
		Assert.Contains("> New Game <", menu);
		Assert.Contains("Load Game", menu);
		Assert.Contains("Options", menu);
		Assert.Contains("Quit", menu);

		game.Press("Game_Forward");
		Assert.Contains("> Quit <", Console(game).Text);
		game.Press("Menu_Enter");
		Assert.Contains("> Confirm Quit <", Console(game).Text);
		Assert.Contains("Return to main menu", Console(game).Text);
		// Quit needs confirming, so only the second Menu_Enter sets QuitRequested.
		Assert.False(game.Tree.QuitRequested);
		game.Press("Menu_Enter");
		Assert.True(game.Tree.QuitRequested);
	}

	[Fact]
	public void NewGameStartsAFreshStateInTheFirstArea()
	{
		var game = OpenMainMenu();
		// This name is set before New Game is chosen, to show that a new game resets it to
		// "Player".
		GameState.Instance.PlayerName = "Old";
		game.Press("Menu_Enter");
		game.Press("Menu_Enter");
		Assert.Equal("New game", GameState.Instance.LastSaveDisplayName);
		Assert.Equal("Player", GameState.Instance.PlayerName);
		Assert.True(GameState.Instance.AntenState.InParty);
		game.Until(() => game.Scene.SceneFilePath == "res://assets/areas/1_oubliette/1.1/Oubliette1.1.tscn");
	}

	[Fact]
	public void LoadGameListsTheSlotsAndStartsTheChosenOne()
	{
		var game = new Game();
		GameState.Instance.PlayerName = "Ada";
		GameState.Instance.LastSaveDisplayName = "Oubliette";
		GameState.Instance.LastSavePointScenePath = "res://assets/areas/1_oubliette/1.4/Oubliette1.4.tscn";
		// Slot 2 is written and then the state is replaced, so "Ada" after loading can only come
		// from the file.
		GameState.Save(2);
		GameState.Instance = new GameStateInstance();
		OpenMenuList(game);
		game.Press("Game_Backward");
		game.Press("Menu_Enter");
		Assert.Contains("> Slot 1 [Empty] <", Console(game).Text);
		Assert.Contains("Slot 2 [Oubliette]", Console(game).Text);
		// One Backward moves the selection from slot 1 to slot 2.
		game.Press("Game_Backward");
		game.Press("Menu_Enter");
		Assert.Equal(2, GameState.Instance.LoadedFromSlot);
		Assert.Equal("Ada", GameState.Instance.PlayerName);
		game.Until(() => game.Scene.SceneFilePath == "res://assets/areas/1_oubliette/1.4/Oubliette1.4.tscn");
	}

	private static float BusDb(string bus) => AudioServer.GetBusVolumeDb(AudioServer.GetBusIndex(bus));

	[Fact]
	public void AudioOptionsChangeTheBusesAndAreSavedOnBack()
	{
		var game = OpenMenuList();
		game.Press("Game_Backward");
		game.Press("Game_Backward");
		game.Press("Menu_Enter");
		// Right at 100% stays at 100. Each Left lowers the value by 10, and the bus takes the
		// decibel value of the linear fraction.
		game.Press("Game_Right");
		Assert.Contains("Master   [==========] 100%", Console(game).Text);
		game.Press("Game_Left");
		Assert.Contains("> Master   [========= ]  90% <", Console(game).Text);
		Assert.Equal(Mathf.LinearToDb(0.9f), BusDb("Master"));
		for (int i = 0; i < 3; i++) game.Press("Game_Backward");
		// Eleven steps down from 100 reach 0 after ten and stay there. At 0% the bus is set to -80
		// dB.
		for (int i = 0; i < 11; i++) game.Press("Game_Left");
		Assert.Contains("Dialog   [          ]   0%", Console(game).Text);
		Assert.Equal(-80f, BusDb("Dialog"));
		// Nothing is written while values change. Leaving through Back writes audio_settings.json
		// and returns to the list.
		Assert.False(System.IO.File.Exists(System.IO.Path.Combine(game.UserDir, "audio_settings.json")));
		game.Press("Game_Backward");
		game.Press("Menu_Enter");
		Assert.True(System.IO.File.Exists(System.IO.Path.Combine(game.UserDir, "audio_settings.json")));
		Assert.Contains("> New Game <", Console(game).Text);

		// The buses are zeroed and the menu reopened. The 90% and -80 dB read back afterwards
		// therefore come from the saved settings, applied again when the menu opens.
		AudioServer.SetBusVolumeDb(AudioServer.GetBusIndex("Master"), 0);
		AudioServer.SetBusVolumeDb(AudioServer.GetBusIndex("Dialog"), 0);
		game.Tree.CurrentScene.QueueFree();
		OpenMenuList(game);
		Assert.Equal(Mathf.LinearToDb(0.9f), BusDb("Master"));
		Assert.Equal(-80f, BusDb("Dialog"));
		game.Press("Game_Backward");
		game.Press("Game_Backward");
		game.Press("Menu_Enter");
		Assert.Contains("Master   [========= ]  90%", Console(game).Text);
		Assert.Contains("Dialog   [          ]   0%", Console(game).Text);
	}
}
