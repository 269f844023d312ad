/*
 * Tests for the 1.6 hazards and some small helper nodes, each on a fresh Game whose scene root is
 * built by hand. The private fields these nodes read are filled through Set by name, in place of
 * the wiring a scene file would give. Each frame advances 1/60 s, so frame counts in the
 * assertions convert directly to seconds of game time. Several checks depend on reaching damage
 * grace windows, wrap points or timers at exact counts. Tests that end in death wait on the scene
 * path rather than on a frame count.
 */
using System.Linq;
using Godot;
using Thecablepost.assets.areas._1_oubliette._1._6;
using Thecablepost.assets.areas._1_oubliette._1._6.pylon;
using Thecablepost.assets.areas._1_oubliette._1._6.train;
using Thecablepost.assets.characters;
using Thecablepost.assets.common;
using Thecablepost.assets.common.gd_game_state_access;
using Thecablepost.assets.effects;
using Xunit;

public class HazardTests
{
	/// <summary>
	/// Scene path that a fatal hit switches to; tests wait for it with Until instead of a fixed
	/// number of frames.
	/// </summary>
	internal const string Death = "res://assets/common/death/DeathScreen.tscn";

	/// <summary>
	/// xUnit builds one class instance per test, so each test gets its own tree, game state and
	/// user folder.
	/// </summary>
	private readonly Game _game = new();
	private CharacterController _anten, _teru;
	private FallingTrashSpawner _spawner;
	private TileMap _tiles;

	/// <summary>A trash scene whose sprite is authored just above its landing height, so it lands on its first frame.</summary>
	private static readonly PackedScene Trash = new(() =>
	{
		var trash = new FallingTrash { Name = "Trash" };
		var sprite = Scenes.Add<Sprite2D>(trash, "Trash");
		sprite.Position = new Vector2(0, -799);
		trash.Set("_trashSprite", sprite);
		trash.Set("_shadowSprite", Scenes.Add<Sprite2D>(trash, "Shadow"));
		trash.Set("_smokePoofScene", new PackedScene(() => new Node2D { Name = "Poof" }));
		return trash;
	});

	/// <summary>
	/// Builds the trash area: Teru as the player at the origin, Anten 100 px to the right, an empty
	/// TileMap, and a spawner wired to all three and to the Trash scene. With no cells set, the map
	/// has no solid ground.
	/// </summary>
	private void OpenTrashArea()
	{
		_game.Open(root =>
		{
			_tiles = Scenes.Add<TileMap>(root, "TileMap");
			_teru = Game.Character(root, "Teru", Characters.TERU, 0, 0, CharacterInputMode.Player);
			_anten = Game.Character(root, "Anten", Characters.ANTEN, 100, 0);
			_spawner = new FallingTrashSpawner { Name = "Spawner" };
			_spawner.Set("_teru", _teru);
			_spawner.Set("_anten", _anten);
			_spawner.Set("_trashScenes", new[] { Trash });
			_spawner.Set("_tileMap", _tiles);
			root.AddChild(_spawner);
		});
	}

	/// <summary>
	/// Places one trash piece by hand, wired as the spawner would wire it. It runs a single frame
	/// so the piece lands and deals any damage before the caller asserts.
	/// </summary>
	private void DropTrash(float x, float y)
	{
		var trash = Trash.Instantiate<FallingTrash>();
		trash.Position = new Vector2(x, y);
		trash.Teru = _teru;
		trash.Anten = _anten;
		trash.FallingTrashSpawner = _spawner;
		_spawner.AddChild(trash);
		_game.Frame();
	}

	/// <summary>
	/// Counts only FallingTrash children, so poofs and any other spawner children are left out.
	/// </summary>
	private int TrashCount() => _spawner.GetChildren().OfType<FallingTrash>().Count();

	[Fact]
	public void TheSpawnerDropsTrashOnlyOverSolidTiles()
	{
		OpenTrashArea();
		// With no solid tile anywhere, 30 frames leave no trash, even though Teru is in the party
		// and the area is a danger zone.
		_game.Frame(30);
		Assert.Equal(0, TrashCount());
		Assert.True(GameState.Instance.TeruState.InParty && GameState.Instance.DangerZone);

		var solid = new TileData();
		solid.AddCollisionPolygon(0);
		// Fills a 52 by 52 cell square around the origin with a tile that has a collision polygon,
		// so drops near the characters find solid ground.
		for (int x = -26; x < 26; x++)
			for (int y = -26; y < 26; y++) _tiles.SetCell(0, new Vector2I(x, y), solid);
		_game.Frame(30);
		// Counts every child of the spawner, so 30 after 30 frames means one new child per frame.
		Assert.Equal(30, _spawner.GetChildCount());
	}

	[Fact]
	public void TrashBesideTeruHurtsBothThenGivesOneSecondOfGrace()
	{
		OpenTrashArea();
		// A landing 30 px from Teru at the origin is outside the hit range, so Teru keeps 100.
		DropTrash(30, 0);
		Assert.Equal(100, GameState.Instance.TeruState.GetHealth());
		// A landing at (5, 5) takes 20 from Teru and 10 from Anten, frees the trash and leaves
		// exactly one poof at the landing point.
		DropTrash(5, 5);
		Assert.Equal(80, GameState.Instance.TeruState.GetHealth());
		Assert.Equal(90, GameState.Instance.AntenState.GetHealth());
		Assert.Equal(0, TrashCount());
		Assert.Single(_spawner.GetChildren(), n => n.Name == "Poof" && n is Node2D p && p.GlobalPosition == new Vector2(5, 5));
		// Within the grace second after a hit, a direct landing on Teru does nothing. After 60
		// frames (one second), the next landing takes another 20.
		DropTrash(0, 0);
		Assert.Equal(80, GameState.Instance.TeruState.GetHealth());
		_game.Frame(60);
		DropTrash(0, 0);
		Assert.Equal(60, GameState.Instance.TeruState.GetHealth());
	}

	[Fact]
	public void TerusFallPassesControlToAntenAndThenAntenCanDie()
	{
		OpenTrashArea();
		// Teru at 20 health dies from one 20 point hit. That hands the player role to Anten and
		// sets Teru to follow Anten.
		GameState.Instance.TeruState.SubtractHealth(80);
		DropTrash(0, 0);
		Assert.Equal(0, GameState.Instance.TeruState.GetHealth());
		Assert.Equal(CharacterInputMode.Player, _anten.InputMode);
		Assert.Equal(CharacterInputMode.ContinuousPathfind, _teru.InputMode);
		Assert.Same(_anten, _teru.PathingTarget);

		// 61 frames is past the one second grace. A landing on Anten then drops Anten to 0, and
		// the death scene follows.
		_game.Frame(61);
		DropTrash(_anten.Position.X, _anten.Position.Y);
		Assert.Equal(0, GameState.Instance.AntenState.GetHealth());
		_game.Until(() => _game.Scene.SceneFilePath == Death);
	}

	[Fact]
	public void ATrashBagEffectFadesMovesOnlyWithAntenAndIsFreed()
	{
		// Builds two effects: one placed at (10, 10) with no Anten, and one given Anten, which is
		// expected to move and turn.
		TrashBagLandEffect still = null, moving = null;
		_game.Open(root =>
		{
			_anten = Game.Character(root, "Anten", Characters.ANTEN, 0, 0);
			still = new TrashBagLandEffect { Name = "Still", Position = new Vector2(10, 10) };
			still.Sprite = Scenes.Add<Sprite2D>(still, "Sprite");
			moving = new TrashBagLandEffect { Name = "Moving", Anten = _anten };
			moving.Sprite = Scenes.Add<Sprite2D>(moving, "Sprite");
			root.AddChild(still);
			root.AddChild(moving);
		});
		// After 90 frames (1.5 s) the sprite alpha is 0.5 and the still effect has neither moved
		// nor turned. The moving one has left the origin and turned about 1.8 radians in either
		// direction.
		_game.Frame(90);
		Assert.Equal(0.5, still.Sprite.Modulate.A, 2);
		Assert.Equal(new Vector2(10, 10), still.GlobalPosition);
		Assert.Equal(0, still.GlobalRotation);
		Assert.NotEqual(Vector2.Zero, moving.GlobalPosition);
		Assert.Equal(1.8, System.Math.Abs(moving.GlobalRotation), 1);
		// 181 frames in total is past the lifetime, so both effects are out of the tree.
		_game.Frame(91);
		Assert.False(still.IsInsideTree());
		Assert.False(moving.IsInsideTree());
	}

	/// <summary>
	/// Builds a train at the given height and speed, running between y -1000 and 1000. Anten is the
	/// player at the origin and takes full damage; Teru, 40 px to the right, takes half. The
	/// train's 40 by 40 area is connected to its body-entered handler by name.
	/// </summary>
	private Train OpenTrain(float y, float speed)
	{
		Train train = null;
		_game.Open(root =>
		{
			_anten = Game.Character(root, "Anten", Characters.ANTEN, 0, 0, CharacterInputMode.Player);
			_teru = Game.Character(root, "Teru", Characters.TERU, 40, 0);
			train = new Train { Name = "Train", Position = new Vector2(0, y), Speed = speed };
			train.Set("_startY", -1000f);
			train.Set("_endY", 1000f);
			train.Set("_toDamage", _anten);
			train.Set("_toDamageHalf", _teru);
			train.Set("_sfx", Scenes.Add<AudioStreamPlayer2D>(train, "Sfx"));
			train.Set("_hitSfx", Scenes.Add<AudioStreamPlayer>(train, "HitSfx"));
			for (int i = 1; i <= 3; i++) train.Set("_light" + i, Scenes.Add<Node2D>(train, "Light" + i));
			var area = Game.Area<Area2D>(train, "Area2D", 0, 0, 40, 40);
			area.Connect("body_entered", new Callable(train, "OnArea2dBodyEntered"));
			root.AddChild(train);
		});
		return train;
	}

	[Fact]
	public void ATrainMovesWrapsAndPlaysItsSoundNearTheTarget()
	{
		// Speed 600 over 60 frames is 600 px, so the train moves from -2500 to -1900. That far
		// from Anten, the sound is still off.
		Train train = OpenTrain(-2500, 600);
		var sfx = train.GetNode<AudioStreamPlayer2D>("Sfx");
		_game.Frame(60);
		Assert.Equal(-1900, train.GlobalPosition.Y, 0.1);
		Assert.False(sfx.Playing);
		// The sound starts when the train is about 880 to 900 px above Anten at the origin.
		_game.Until(() => sfx.Playing);
		Assert.InRange(train.GlobalPosition.Y, -900, -880);
		// The train is expected to pass exactly -1000, its start height, with the sound still on.
		_game.Until(() => train.GlobalPosition.Y == -1000);
		Assert.True(sfx.Playing);
		// Stopped at 2100, well past the end height, the train stops its sound on the next frame.
		train.Speed = 0;
		train.GlobalPosition = new Vector2(0, 2100);
		_game.Frame();
		Assert.False(sfx.Playing);

		train.TurnOffLights();
		Assert.All(new[] { "Light1", "Light2", "Light3" }, l => Assert.False(train.GetNode<Node2D>(l).Visible));
	}

	[Fact]
	public void ATrainHitsItsTargetsAndAKillingHitGoesToTheDeathScreen()
	{
		// A stopped train sits at y 300. A Ghost with no character steps in first, to show that
		// bodies other than the two targets cause no damage.
		Train train = OpenTrain(300, 0);
		var ghost = Game.Character(_game.Scene, "Ghost", Characters.NONE, 0, 200);
		_game.Frame();
		ghost.Position = new Vector2(0, 300);
		_game.Frame();
		Assert.Equal(100, GameState.Instance.AntenState.GetHealth());
		ghost.Position = new Vector2(0, 600);
		// When Anten enters, Anten takes 50 and Teru, the half target, takes 25, and the hit sound
		// plays.
		_anten.Position = new Vector2(0, 300);
		_game.Frame();
		Assert.Equal(50, GameState.Instance.AntenState.GetHealth());
		Assert.Equal(75, GameState.Instance.TeruState.GetHealth());
		Assert.True(train.GetNode<AudioStreamPlayer>("HitSfx").Playing);

		// Anten leaves and enters again so the area reports a new entry. This second hit takes
		// Anten from 50 to 0 while Teru stays at 75, and the death scene follows.
		_anten.Position = Vector2.Zero;
		_game.Frame();
		_anten.Position = new Vector2(0, 300);
		_game.Frame();
		Assert.Equal(75, GameState.Instance.TeruState.GetHealth());
		_game.Until(() => _game.Scene.SceneFilePath == Death);
	}

	[Fact]
	public void PylonsStackUpwardAndTipWhenTheSidewaysTrainPasses()
	{
		// The pylon scene is registered under this path, and each pylon holds the same path, so a
		// pylon can load the next one from it.
		const string path = "res://test_pylon.tscn";
		ResourceLoader.Register(path, new PackedScene(() =>
		{
			var pylon = new Pylon { Name = "Pylon" };
			pylon.Set("_pylonScene", path);
			pylon.Set("_minSpawnY", -400f);
			return pylon;
		}));
		Node2D sideways = null;
		Pylon first = null;
		_game.Open(root =>
		{
			sideways = Scenes.Add<Node2D>(root, "SidewaysTrain");
			sideways.Position = new Vector2(0, 1000);
			first = ResourceLoader.Load<PackedScene>(path).Instantiate<Pylon>();
			first.Set("_sidewaysTrain", sideways);
			first.Set("_directionRight", true);
			root.AddChild(first);
		});
		// After 40 frames the stack is four pylons 160 px apart, from 0 up to -480. The expected
		// stack ends with the first pylon past the -400 minimum.
		_game.Frame(40);
		var pylons = _game.Scene.GetChildren().OfType<Pylon>().ToList();
		Assert.Equal(new float[] { 0, -160, -320, -480 }, pylons.Select(p => p.GlobalPosition.Y));
		Assert.All(pylons, p => Assert.Equal(0, p.GlobalRotation));

		// Moving the sideways train up to y -300 tips the pylons: the first falls right to about
		// +90 degrees, the second falls left to about -90 degrees, and the top one stays upright.
		sideways.Position = new Vector2(0, -300);
		_game.Frame(120);
		Assert.InRange(first.GlobalRotation, Mathf.Pi / 2, Mathf.Pi / 2 + 0.3);
		Assert.True(first.GlobalPosition.X > 0);
		Assert.InRange(pylons[1].GlobalRotation, -Mathf.Pi / 2 - 0.3, -Mathf.Pi / 2);
		Assert.True(pylons[1].GlobalPosition.X < 0);
		Assert.Equal(0, pylons[3].GlobalRotation);
		// The fallen first pylon lies below where it started and stays put on the next frame.
		Vector2 landed = first.GlobalPosition;
		Assert.True(landed.Y > 0);
		_game.Frame();
		Assert.Equal(landed, first.GlobalPosition);
	}

	[Fact]
	public void ReviveTeruIfDeadRevivesOnlyAFallenTeru()
	{
		// Opening a scene with ReviveTeruIfDead revives Teru from 0 to 50. A second open, with
		// Teru alive, leaves the 50 alone.
		GameState.Instance.TeruState.SubtractHealth(100);
		_game.Open(root => Scenes.Add<ReviveTeruIfDead>(root, "Revive"));
		Assert.Equal(50, GameState.Instance.TeruState.GetHealth());
		_game.Open(root => Scenes.Add<ReviveTeruIfDead>(root, "Revive"));
		Assert.Equal(50, GameState.Instance.TeruState.GetHealth());
	}

	[Fact]
	public void ResetHealthRestoresEveryone()
	{
		// Anten at 40 and Teru at 0 both go back to 100 when ResetHealth enters the tree.
		GameState.Instance.AntenState.SubtractHealth(60);
		GameState.Instance.TeruState.SubtractHealth(100);
		_game.Open(root => Scenes.Add<ResetHealth>(root, "ResetHealth"));
		Assert.Equal(100, GameState.Instance.AntenState.GetHealth());
		Assert.Equal(100, GameState.Instance.TeruState.GetHealth());
	}

	[Fact]
	public void AutoDespawnFreesItsNodeAfterItsTime()
	{
		AutoDespawn node = null;
		// A DespawnTime of 1 is 60 frames: after 59 frames the node is still there, and after 62
		// it is freed.
		_game.Open(root => (node = Scenes.Add<AutoDespawn>(root, "Poof")).DespawnTime = 1);
		_game.Frame(59);
		Assert.True(node.IsInsideTree());
		_game.Frame(3);
		Assert.False(node.IsInsideTree());
	}

	[Fact]
	public void City1_2ZoomsInNearItsMarker()
	{
		var camera = new Camera2D();
		_game.Open(root =>
		{
			root.AddChild(camera);
			var city = new City1_2 { Name = "City" };
			city.Set("_camera2D", camera);
			// The player is 50 px below the zoom trigger marker, and the zoomed marker is 40 px to
			// the trigger's right. After one frame the camera is expected at zoom 1.75 and
			// position (30, 12.5).
			city.Set("_player", Game.Character(root, "Anten", Characters.ANTEN, 0, 50));
			city.Set("_zoomTriggerMarker", Game.Marker(root, "ZoomTrigger", 0, 0));
			city.Set("_zoomedPositionMarker", Game.Marker(root, "Zoomed", 40, 0));
			root.AddChild(city);
		});
		_game.Frame();
		Assert.Equal(new Vector2(1.75f, 1.75f), camera.Zoom);
		Assert.Equal(new Vector2(30, 12.5f), camera.GlobalPosition);
	}

	[Fact]
	public void GdGameStateAccessCopiesThePlayerName()
	{
		// FetchGameStateInstance reads the current GameState instance into the access object,
		// checked here through the player name.
		GameState.Instance.PlayerName = "Ada";
		var access = new GdGameStateAccess();
		access.FetchGameStateInstance();
		Assert.Equal("Ada", access.PlayerName);
	}
}
