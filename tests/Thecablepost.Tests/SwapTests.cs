/*
 * Tests the ways a player leaves a spot: a SwapScene area, its help-text variant, an in-scene
 * Teleporter, and an Elevator trip through a transition scene. Scenes to be loaded are registered
 * with ResourceLoader.Register as PackedScene factories built in code. Each test waits with Until
 * for game.Scene.SceneFilePath to reach the target. GameState.Instance holds PreviousScenePath and
 * the pending elevator values across the change, and the tests check them there.
 */
using System.Linq;
using Godot;
using Thecablepost.assets.characters;
using Thecablepost.assets.common;
using Xunit;

public class SwapTests
{
	private const string Here = "res://assets/areas/1_oubliette/1.1/Oubliette1.1.tscn";
	private const string There = "res://assets/areas/1_oubliette/1.2/Oubliette1.2.tscn";

	[Fact]
	public void ASwapAreaTakesThePlayerToTheEntryMarkerOfTheNextScene()
	{
		var game = new Game();
		CharacterController arriving = null;
		// The arriving scene lists Here second in SourceScenePaths, and the player should land on
		// the second EntryMarker at (300, 40).
		ResourceLoader.Register(There, new PackedScene(() =>
		{
			var root = new Node2D { Name = "Oubliette1.2" };
			arriving = Game.Character(root, "Anten", Characters.ANTEN, 0, 0, CharacterInputMode.Player);
			var positioner = new SceneEntryPositioner { Name = "EntryPositioner", Player = arriving };
			positioner.Set("SourceScenePaths", new[] { "res://elsewhere.tscn", Here });
			positioner.Set("EntryMarkers", new GodotObject[] { Game.Marker(root, "FromElsewhere", 5, 5), Game.Marker(root, "FromOubliette1.1", 300, 40) });
			root.AddChild(positioner);
			return root;
		}));
		CharacterController anten = null;
		game.Open(root =>
		{
			anten = Game.Character(root, "Anten", Characters.ANTEN, 0, 0, CharacterInputMode.Player);
			Game.Area<SwapScene>(root, "SwapScene", 200, 0, 20, 100).TargetScenePath = There;
		}, Here);
		game.Frame();
		// Anten is moved straight into the swap area after one frame. The next frame locks the
		// player and records Here as the previous scene before the load.
		anten.Position = new Vector2(195, 0);
		game.Frame();
		Assert.Equal(CharacterInputMode.Locked, anten.InputMode);
		Assert.Equal(Here, GameState.Instance.PreviousScenePath);
		game.Until(() => game.Scene.SceneFilePath == There);
		Assert.Equal(new Vector2(300, 40), arriving.GlobalPosition);
	}

	[Fact]
	public void HelpTextWaitsForEnterBeforeTheSwap()
	{
		var game = new Game();
		CharacterController anten = null;
		game.Open(root =>
		{
			anten = Game.Character(root, "Anten", Characters.ANTEN, 0, 0, CharacterInputMode.Player);
			var swap = Game.Area<SwapSceneWithHelpText>(root, "SwapScene", 200, 0, 20, 100);
			swap.TargetScenePath = There;
			swap.HelpText = "Press on";
		}, Here);
		game.Frame();
		anten.Position = new Vector2(195, 0);
		// The help text gets an Enter prompt appended after a blank line.
		game.Until(() => game.Labels().Contains("Press on\n\n[Press Enter to continue]"));
		// Neither 60 idle frames nor 150 frames of held Enter swap the scene; the swap comes only
		// after Enter is released.
		game.Frame(60);
		Assert.Equal(Here, game.Scene.SceneFilePath);
		Game.Hold("Menu_Enter");
		game.Frame(150);
		Assert.Equal(Here, game.Scene.SceneFilePath);
		Game.Release("Menu_Enter");
		game.Until(() => game.Scene.SceneFilePath == There);
		Assert.Equal(Here, GameState.Instance.PreviousScenePath);
	}

	/// <summary>
	/// After one frame Anten is put on the teleporter at (100, 0). Its exit marker at (800, 800)
	/// and left facing are wired by name.
	/// </summary>
	private static (CharacterController, Teleporter) OpenTeleporter(Game game, CharacterInputMode mode)
	{
		CharacterController anten = null;
		Teleporter teleporter = null;
		game.Open(root =>
		{
			anten = Game.Character(root, "Anten", Characters.ANTEN, 0, 0, mode);
			teleporter = Game.Area<Teleporter>(root, "Teleporter", 100, 0, 20, 20);
			teleporter.Set("NextTp", Game.Marker(root, "Exit", 800, 800));
			teleporter.Set("FacingDirection", Vector2.Left);
		});
		game.Frame();
		anten.Position = new Vector2(100, 0);
		return (anten, teleporter);
	}

	[Fact]
	public void ATeleporterMovesThePlayerBehindTheFade()
	{
		var game = new Game();
		var (anten, _) = OpenTeleporter(game, CharacterInputMode.Player);
		game.Frame();
		// The player is locked while moved, and gets control back at the exit facing left. One
		// frame later no fade canvas is left in the tree.
		Assert.Equal(CharacterInputMode.Locked, anten.InputMode);
		game.Until(() => anten.InputMode == CharacterInputMode.Player);
		Assert.Equal(new Vector2(800, 800), anten.GlobalPosition);
		Assert.Equal(Vector2.Left, anten.FacingDirection);
		game.Frame();
		Assert.Empty(game.Tree.Nodes().OfType<FadeOutCanvas>());
	}

	[Fact]
	public void ATeleporterLetsLockedCharactersAndNoClipPass()
	{
		var game = new Game();
		// A Locked character stays at (100, 0) through 60 frames.
		var (locked, _) = OpenTeleporter(game, CharacterInputMode.Locked);
		game.Frame(60);
		Assert.Equal(new Vector2(100, 0), locked.GlobalPosition);

		// A new Game gives the no-clip case its own scene; with Debug_NoClip held, a player also
		// stays put and keeps control.
		game = new Game();
		Game.Hold("Debug_NoClip");
		var (anten, _) = OpenTeleporter(game, CharacterInputMode.Player);
		game.Frame(60);
		Assert.Equal(CharacterInputMode.Player, anten.InputMode);
		Assert.Equal(new Vector2(100, 0), anten.GlobalPosition);
	}

	[Fact]
	public void AnElevatorTripGoesThroughTheTransitionToTheOtherElevator()
	{
		const string city = "res://assets/areas/2_city/2.1/City2.1.tscn";
		const string transition = "res://assets/common/elevator/ToCity.tscn";
		var game = new Game();
		// Both elevators share these four door textures: the doors open by stepping through them
		// in order and close back on the first.
		var doors = new[] { new Texture2D(), new Texture2D(), new Texture2D(), new Texture2D() };
		// Build puts the inside marker 20 px above the elevator and the exit marker 60 px below
		// it.
		Elevator Build(Node root, string id, float y)
		{
			var elevator = Game.Area<Elevator>(root, "Elevator" + id, 0, y, 40, 40);
			elevator.ElevatorId = id;
			elevator.Set("_insideMarker", Game.Marker(root, "Inside" + id, 0, y - 20));
			elevator.Set("_exitMarker", Game.Marker(root, "Exit" + id, 0, y + 60));
			elevator.Set("_sprite", Scenes.Add<Sprite2D>(elevator, "Doors"));
			elevator.Set("_spriteTextures", doors);
			return elevator;
		}
		ResourceLoader.Register(transition, new PackedScene(() =>
		{
			var ride = new ToCity { Name = "ToCity" };
			ride.Set("_sprite", Scenes.Add<Sprite2D>(ride, "Car"));
			ride.Set("_matrixLabel1", Scenes.Add<RichTextLabel>(ride, "Rain1"));
			ride.Set("_matrixLabel2", Scenes.Add<RichTextLabel>(ride, "Rain2"));
			return ride;
		}));
		CharacterController arriving = null;
		Elevator b = null;
		ResourceLoader.Register(city, new PackedScene(() =>
		{
			var root = new Node2D { Name = "City" };
			arriving = Game.Character(root, "Anten", Characters.ANTEN, 500, 500);
			// Elevator B sits at Y 0, so its inside marker is at (0, -20) and its exit at (0, 60).
			b = Build(root, "B", 0);
			return root;
		}));
		CharacterController anten = null;
		Elevator a = null;
		game.Open(root =>
		{
			// Anten starts at (0, 5) facing up, below elevator A at Y -20, whose inside marker is
			// at (0, -40).
			anten = Game.Character(root, "Anten", Characters.ANTEN, 0, 5, CharacterInputMode.Player);
			anten.FacingDirection = Vector2.Up;
			a = Build(root, "A", -20);
			a.TargetElevatorId = "B";
			a.TargetScenePath = city;
			a.TransitionScenePath = transition;
		});
		var sprite = a.GetNode<Sprite2D>("Doors");
		game.Frame();
		// Interact locks Anten. The test then waits for each door frame in turn and for
		// PendingElevatorId to name B, with Anten within 2 px of the inside marker.
		game.Press("Game_Interact");
		Assert.Equal(CharacterInputMode.Locked, anten.InputMode);
		foreach (Texture2D frame in doors) game.Until(() => sprite.Texture == frame, what: "the doors to open");
		game.Until(() => GameState.Instance.PendingElevatorId == "B", what: "the walk in");
		Assert.True(anten.GlobalPosition.DistanceTo(new Vector2(0, -40)) <= 2);
		Assert.Equal(Vector2.Up, anten.FacingDirection);
		game.Until(() => sprite.Texture == doors[0], what: "the doors to close");

		// The transition scene loads first, and its labels show a 1 or 0 before the city loads.
		// Meanwhile the city path waits in PendingElevatorTargetScenePath.
		game.Until(() => game.Scene.SceneFilePath == transition);
		game.Until(() => game.Labels().Contains('1') || game.Labels().Contains('0'), what: "the rain");
		Assert.Equal(city, GameState.Instance.PendingElevatorTargetScenePath);
		game.Until(() => game.Scene.SceneFilePath == city, 15);

		// In the city the arriving Anten is moved from (500, 500) to B's inside marker with B's
		// doors closed. Anten then walks out to the exit marker, and the pending id is cleared.
		game.Until(() => arriving.GlobalPosition == new Vector2(0, -20), what: "the arrival inside");
		Assert.Same(doors[0], b.GetNode<Sprite2D>("Doors").Texture);
		game.Until(() => arriving.InputMode == CharacterInputMode.Player, what: "the walk out");
		Assert.True(arriving.GlobalPosition.DistanceTo(new Vector2(0, 60)) <= 2);
		Assert.Null(GameState.Instance.PendingElevatorId);
	}
}
