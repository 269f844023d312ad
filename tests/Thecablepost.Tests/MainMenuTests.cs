using Godot;
using Thecablepost.assets.common;
using Xunit;

public class MainMenuTests
{
	private static Game OpenMainMenu()
	{
		var game = new Game();
		game.Tree.OpenScene(GD.Load<PackedScene>(Scenes.MainMenu));
		game.Frame();
		return game;
	}

	private static RichTextLabel Console(Game game) => game.Scene.GetNode<RichTextLabel>("ConsoleText");

	[Fact]
	public void TitleCardGivesWayToTheMenuAndQuitQuitsTheTree()
	{
		var game = OpenMainMenu();
		game.Frame(5);
		Assert.False(Console(game).Visible);

		game.Press("Menu_Enter");
		Assert.True(Console(game).Visible);
		string menu = Console(game).GetParsedText();
		Assert.Contains("> New Game <", menu);
		Assert.Contains("Load Game", menu);
		Assert.Contains("Options", menu);
		Assert.Contains("Quit", menu);

		game.Press("Game_Forward");
		Assert.Contains("> Quit <", Console(game).GetParsedText());
		game.Press("Menu_Enter");
		Assert.Contains("> Confirm Quit <", Console(game).GetParsedText());
		Assert.Contains("Return to main menu", Console(game).GetParsedText());
		Assert.False(game.Tree.QuitRequested);
		game.Press("Menu_Enter");
		Assert.True(game.Tree.QuitRequested);
	}

	[Fact]
	public void NewGameStartsAFreshStateInTheFirstArea()
	{
		var game = OpenMainMenu();
		GameState.Instance.PlayerName = "Old";
		game.Press("Menu_Enter");
		game.Press("Menu_Enter");
		Assert.Equal("New game", GameState.Instance.LastSaveDisplayName);
		Assert.Equal("Player", GameState.Instance.PlayerName);
		Assert.True(GameState.Instance.AntenState.InParty);
		game.Until(() => game.Scene.SceneFilePath == "res://assets/areas/1_oubliette/1.1/Oubliette1.1.tscn");
	}
}
