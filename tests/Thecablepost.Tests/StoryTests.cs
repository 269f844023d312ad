/*
 * Plays the story scripts frame by frame through the Game harness. Each test builds a small tree
 * in Game.Open and wires the script's fields by name with Set to markers and nodes at chosen
 * coordinates. It then presses or holds input actions, answers dialogue lines by their opening
 * text and waits with Until for the next beat. The fields _anten, _teru and the chase nodes are
 * shared between a test and its Open helper and hold values only after that helper has run.
 */
using System.Linq;
using System.Threading;
using Godot;
using Thecablepost.assets.areas._1_oubliette._1._3.interactions._1._3._10_leaving_4;
using Thecablepost.assets.areas._1_oubliette._1._3.interactions._1._3._9_leaving_3;
using Thecablepost.assets.areas._1_oubliette._1._4;
using Thecablepost.assets.areas._1_oubliette._1._6.interactions._1._6._1_sideways_train;
using Thecablepost.assets.areas._1_oubliette._1._6.train;
using Thecablepost.assets.characters;
using Thecablepost.assets.common;
using Thecablepost.assets.gui.hud;
using Xunit;

/// <summary>
/// The story scenes, with Debug_Skip held. Scripted walks then step 8.33 px a frame, so the markers
/// sit a multiple of 50 px from where each walk starts.
/// </summary>
public class StoryTests
{
	/// <summary>
	/// xUnit makes a new instance of the class for each test, so each test gets its own Game.
	/// </summary>
	private readonly Game _game = new();
	private CharacterController _anten, _teru;

	/// <summary>
	/// Debug_Skip is held from the constructor on, before any scene opens.
	/// </summary>
	public StoryTests() => Game.Hold("Debug_Skip");

	/// <summary>A walker stops within its radius, and takes one more step on the frame it arrives.</summary>
	private static void AssertArrived(CharacterController c, float x, float y, float radius) =>
		Assert.True(c.GlobalPosition.DistanceTo(new Vector2(x, y)) <= radius + 8.34f, c.Name + " at " + c.GlobalPosition);

	/// <summary>Anten facing right into the interactable's area at X 20, and Teru off to one side.</summary>
	private T OpenInteraction<T>(System.Action<Node2D, T> build) where T : Area2D, new()
	{
		// Fields are wired with Set by string name, so a renamed field in the script is not caught
		// at compile time.
		T interaction = null;
		_game.Open(root =>
		{
			_anten = DialogueTests.PlayerBeside(root);
			_teru = Game.Character(root, "Teru", Characters.TERU, 500, 500);
			interaction = Game.Area<T>(root, typeof(T).Name, 20, 0, 32, 32);
			// Every interaction built here gets its teru field before build runs, so build can
			// move Teru or rely on it.
			interaction.Set("teru", _teru);
			build(root, interaction);
		});
		return interaction;
	}

	[Fact]
	public void WaitBringsTeruInAndBothJoinTheParty()
	{
		CollisionShape2D barrier = null;
		OpenInteraction<Wait>((root, wait) =>
		{
			// Teru starts 320 px left of the TeruRunTo marker at X 0.
			_teru.Position = new Vector2(-320, 0);
			barrier = Scenes.Add<CollisionShape2D>(root, "EntranceBarrier");
			wait.Set("teruRunToMarker", Game.Marker(root, "TeruRunTo", 0, 0));
			wait.Set("entranceBarrier", barrier);
		});
		_game.Press("Game_Interact");
		// Pressing interact disables the entrance barrier at once, and Teru's run counts as
		// finished when the barrier is enabled again.
		Assert.True(barrier.Disabled);
		_game.Answer("WAIT!");
		_game.Until(() => !barrier.Disabled, what: "Teru to run in");
		// Teru is checked 20 px short of the marker, with a 10 px radius plus AssertArrived's one
		// step of slack.
		AssertArrived(_teru, -20, 0, 10);
		Assert.Equal(Vector2.Right, _teru.FacingDirection);
		Assert.Equal(Vector2.Left, _anten.FacingDirection);
		// These lines are answered in turn, each matched by its opening text.
		foreach (string line in new[] { "W-whew", "R-Running", "I-I think", "Ooh", "A-Ah... Aha", "Umm wait", "L-Let's" }) _game.Answer(line);
		_game.Until(() => _anten.InputMode == CharacterInputMode.Player);
		Assert.True(GameState.Instance.AntenState.InParty && GameState.Instance.TeruState.InParty);
		// After the scene both characters are in the party, Anten is player-driven and Teru
		// follows in ContinuousPathfind mode.
		Assert.Equal(CharacterInputMode.ContinuousPathfind, _teru.InputMode);

		// Anten is moved 200 px away, so only the following behaviour, and not the scene's end
		// position, can bring Teru within 40 px.
		_anten.Position = new Vector2(200, 0);
		_game.Until(() => _teru.GlobalPosition.DistanceTo(_anten.GlobalPosition) <= 40, what: "Teru to follow");
		// The swap hands control to Teru, who must move more than 20 px left in 20 frames of held
		// input and still be in player mode.
		_game.Press("Game_SwapCharacter");
		Assert.Equal(CharacterInputMode.Player, _teru.InputMode);
		float teruX = _teru.GlobalPosition.X;
		Game.Hold("Game_Left");
		_game.Frame(20);
		Game.Release("Game_Left");
		Assert.Equal(CharacterInputMode.Player, _teru.InputMode);
		Assert.True(_teru.GlobalPosition.X < teruX - 20, "Teru at " + _teru.GlobalPosition);
		// Anten's CanSwapTo is set before the swap back, after which Teru is Locked rather than
		// following.
		_anten.CanSwapTo = true;
		_game.Press("Game_SwapCharacter");
		Assert.Equal(CharacterInputMode.Player, _anten.InputMode);
		Assert.Equal(CharacterInputMode.Locked, _teru.InputMode);
	}

	[Fact]
	public void Leaving3WalksThePlayerOverAndTeruRunsIn()
	{
		OpenInteraction<Leaving3>((root, leaving) =>
		{
			// Anten walks 50 px to AntenGoTo while Teru runs 150 px from X -150 to X 0, both
			// multiples of 50 px.
			leaving.Set("antenGoTo", Game.Marker(root, "AntenGoTo", 50, 0));
			leaving.Set("teruStartMarker", Game.Marker(root, "TeruStart", -150, 0));
			leaving.Set("teruRunToMarker", Game.Marker(root, "TeruRunTo", 0, 0));
		});
		_game.Press("Game_Interact");
		// OpenInteraction parks Teru at (500, 500), so leaving that point shows the scene has put
		// Teru at the start marker.
		_game.Until(() => _teru.GlobalPosition != new Vector2(500, 500), what: "Teru to appear");
		AssertArrived(_anten, 50, 0, 5);
		// A range of -150 to -141 allows at most one 8.33 px step from TeruStart, so Teru has
		// barely started running when the first line shows.
		Assert.InRange(_teru.GlobalPosition.X, -150, -141);
		_game.Answer("I... I knew");
		AssertArrived(_teru, 0, 0, 5);
		_game.Until(() => _anten.InputMode == CharacterInputMode.Player);
		// Anten ends facing left, toward Teru at X 0.
		Assert.Equal(Vector2.Left, _anten.FacingDirection);
	}

	[Fact]
	public void Leaving4CracksTheFloorUnderThePlayerAndSwaps()
	{
		// This scene path is what the swap should load once the floor gives way.
		const string below = "res://assets/areas/1_oubliette/1.4/Oubliette1.4.tscn";
		AnimatedSprite2D floor = null, run = null;
		OpenInteraction<Leaving4>((root, leaving) =>
		{
			floor = Scenes.Add<AnimatedSprite2D>(root, "Floor");
			run = Scenes.Add<AnimatedSprite2D>(root, "TeruRun");
			// The swap area sits at (5000, 5000), far from every character here.
			var swap = Game.Area<SwapScene>(root, "SwapScene", 5000, 5000, 10, 10);
			swap.TargetScenePath = below;
			leaving.Set("teruStartMarker", Game.Marker(root, "TeruStart", -150, 0));
			leaving.Set("teruRunToMarker", Game.Marker(root, "TeruRunTo", -50, 0));
			leaving.Set("antenStepForwardMarker", Game.Marker(root, "StepForward", 50, 0));
			leaving.Set("animatedSprite2D", floor);
			leaving.Set("teruRunAnimatedSprite2D", run);
			leaving.Set("swapScene", swap);
		});
		_game.Press("Game_Interact");
		_game.Answer("A-ah!");
		AssertArrived(_teru, -50, 0, 5);
		Assert.Equal(Vector2.Left, _anten.FacingDirection);
		// The floor animation runs crack_1, crack_2, then crack_3, and each crack's line is
		// answered only once that animation shows.
		foreach (var (crack, line) in new[] { ("crack_1", "S-STOP!"), ("crack_2", "E-eep!"), ("crack_3", "Eep!") })
		{
			_game.Until(() => floor.Animation == crack, what: crack);
			_game.Answer(line);
		}
		// After the cracks Anten stands on the step-forward marker at X 50, within 1 px plus
		// slack, turned right.
		AssertArrived(_anten, 50, 0, 1);
		Assert.Equal(Vector2.Right, _anten.FacingDirection);
		_game.Until(() => floor.Animation == "hole");
		// Anten's own sprite is hidden once the hole shows.
		Assert.False(_anten.GetNode<AnimatedSprite2D>("AnimatedSprite2D").Visible);

		// The TeruRun sprite goes below Y 30 and then above Y -30, and Teru's own sprite is hidden
		// while it runs.
		_game.Until(() => run.GlobalPosition.Y > 30, what: "the run down");
		Assert.False(_teru.GetNode<AnimatedSprite2D>("AnimatedSprite2D").Visible);
		_game.Until(() => run.GlobalPosition.Y < -30, what: "the run up");
		// The sprite position is read twice, 100 ms apart, with no frame stepped in between.
		// Matching reads show that it moves only in the frames the test drives.
		_game.Until(() => _game.Swaps().Any(), what: "the swap");
		Vector2 between = run.GlobalPosition;
		Thread.Sleep(100);
		Assert.Equal(between, run.GlobalPosition);
		_game.Until(() => _game.Scene.SceneFilePath == below);
	}

	private OublieetteOnLoad_1_4 OpenArea1_4()
	{
		OublieetteOnLoad_1_4 onLoad = null;
		_game.Open(root =>
		{
			_anten = Game.Character(root, "Anten", Characters.ANTEN, 300, 0);
			// The trash bag scene is a PackedScene whose factory makes each TrashBagLandEffect
			// with its Sprite child.
			onLoad = new OublieetteOnLoad_1_4 { Name = "OnLoad" };
			onLoad.Set("_anten", _anten);
			onLoad.Set("_weyland", Game.Character(root, "Weyland", Characters.NONE, 300, 40));
			onLoad.Set("_trashBagEffect", new PackedScene(() =>
			{
				var effect = new TrashBagLandEffect { Name = "TrashBag" };
				effect.Sprite = Scenes.Add<Sprite2D>(effect, "Sprite");
				return effect;
			}));
			root.AddChild(onLoad);
		});
		return onLoad;
	}

	[Fact]
	public void AntenFallsInto1_4ThenLandsAmongTrashBags()
	{
		OpenArea1_4();
		_game.Frame();
		// After one frame Anten is moved to Y -896. After 104 more frames Anten is at Y -477, a
		// fall of 419 px or about 4 px a frame, and still Locked.
		Assert.Equal(-896, _anten.GlobalPosition.Y, 0);
		_game.Frame(104);
		Assert.Equal(-477, _anten.GlobalPosition.Y, 0);
		Assert.Equal(CharacterInputMode.Locked, _anten.InputMode);
		_game.Until(() => _anten.InputMode == CharacterInputMode.Player);
		// Control returns with Anten near Y -56. Exactly 16 trash bag effects in the scene point
		// back at this Anten.
		Assert.InRange(_anten.GlobalPosition.Y, -58, -54);
		Assert.Equal(16, _game.Scene.GetChildren().OfType<TrashBagLandEffect>().Count(e => e.Anten == _anten));
	}

	[Fact]
	public void LoadingAtTheSavePointInto1_4SkipsTheFall()
	{
		// A stored save point makes the area put Anten there, facing right, with control at once,
		// and it clears both values after use.
		GameState.Instance.SavePointPositionX = 100;
		GameState.Instance.SavePointPositionY = 40;
		OpenArea1_4();
		_game.Frame(30);
		Assert.Equal(new Vector2(100, 40), _anten.GlobalPosition);
		Assert.Equal(Vector2.Right, _anten.FacingDirection);
		Assert.Equal(CharacterInputMode.Player, _anten.InputMode);
		Assert.Null(GameState.Instance.SavePointPositionX);
		Assert.Null(GameState.Instance.SavePointPositionY);
	}

	/// <summary>The gate, from the bottom of the map at Y 50 to the top at Y -500; Anten walks up at X 0, Teru at X 50.</summary>
	private const string BattleScene = "res://assets/areas/1_oubliette/1.7/Battle.tscn";

	private CharacterCamera OpenGate()
	{
		// The camera is returned so the tests can read its zoom_multiplier.
		var camera = new CharacterCamera();
		_game.Open(root =>
		{
			_anten = Game.Character(root, "Anten", Characters.ANTEN, 0, 50, CharacterInputMode.Player, camera);
			_teru = Game.Character(root, "Teru", Characters.TERU, 50, 0);
			var gate = new Ob1_7_1Exit { Name = "Exit" };
			gate.Set("anten", _anten);
			gate.Set("teru", _teru);
			// Anten's markers sit on X 0 and Teru's on X 50, and each lies a multiple of 50 px
			// above the start marker at Y 0.
			foreach (var (name, x, y) in new[]
			{
				("mapBottom", 0, 50), ("mapFinalGate", 0, -200), ("mapTop", 0, -600), ("startMarker", 0, 0),
				("antenMarker", 0, -100), ("teruMarker", 50, -100), ("teruRunToMarker", 50, -250),
				("antenStepForwardToMarker", 0, -150), ("antenStepForwardToMarker2", 0, -200), ("antenJoinTeruMarker", 0, -250),
				("antenSemiFinalMarker", 0, -300), ("teruSemiFinalMarker", 50, -300), ("antenFinalMarker", 0, -400), ("teruFinalMarker", 50, -400),
			})
				gate.Set(name, Game.Marker(root, name, x, y));
			// The battle swap area sits at (5000, 5000), far from both characters.
			var swap = Game.Area<SwapScene>(root, "SwapSceneBattle", 5000, 5000, 10, 10);
			swap.TargetScenePath = BattleScene;
			gate.Set("swapSceneBattle", swap);
			root.AddChild(gate);
		});
		return camera;
	}

	[Fact]
	public void BeforeTheBattleTheGateSceneLeadsToTheBattle()
	{
		var camera = OpenGate();
		_game.Frame();
		// Before the battle the zoom multiplier is 1 after the first frame, and 0.45 in the
		// after-battle case.
		Assert.Equal(1, camera.zoom_multiplier, 3);
		Game.Hold("Game_Forward");
		// Holding forward walks Anten up from Y 50 until the scene takes control at the start
		// line.
		_game.Until(() => _anten.InputMode != CharacterInputMode.Player, what: "the start line");
		Game.Release("Game_Forward");
		_game.Answer("O-oh! Is that");
		AssertArrived(_anten, 0, -100, 3);
		AssertArrived(_teru, 50, -100, 3);
		Assert.Equal(Vector2.Up, _teru.FacingDirection);

		// Teru runs ahead to teruRunToMarker and turns to face back down.
		_game.Answer("I-I can't");
		AssertArrived(_teru, 50, -250, 3);
		Assert.Equal(Vector2.Down, _teru.FacingDirection);
		Game.Hold("Game_Forward");
		_game.Answer("I'm warning you!");
		Assert.True(_anten.GlobalPosition.Y <= -150);
		_game.Answer("Eep!");
		Assert.True(_anten.GlobalPosition.Y <= -200);
		// DoneBattle becomes true during this scene, and the next test sets it by hand to open the
		// gate in its after-battle state.
		_game.Until(() => GameState.Instance.DoneBattle);
		_game.Until(() => _game.Scene.SceneFilePath == BattleScene);
	}

	[Fact]
	public void AfterTheBattleTheyTalkAndWalkOutTogether()
	{
		GameState.Instance.DoneBattle = true;
		var camera = OpenGate();
		// Before any frame Anten is already at antenStepForwardToMarker2 (0, -200) and Teru at
		// teruRunToMarker (50, -250).
		Assert.Equal(new Vector2(0, -200), _anten.GlobalPosition);
		Assert.Equal(new Vector2(50, -250), _teru.GlobalPosition);
		_game.Frame();
		Assert.Equal(0.45, camera.zoom_multiplier, 3);
		foreach (string line in new[] { "I... I guess", "Come? O-outside", "Y-you really mean it?", "A-Ah sorry" }) _game.Answer(line);
		// 28.34 is a 20 px radius plus one 8.34 px step, the same slack AssertArrived would give.
		_game.Until(() => _anten.GlobalPosition.DistanceTo(new Vector2(0, -400)) <= 28.34f && _teru.GlobalPosition.DistanceTo(new Vector2(50, -400)) <= 28.34f,
			what: "both to walk out");
	}

	/// <summary>
	/// These are set by OpenChase and read by the two chase tests.
	/// </summary>
	private Hud _hud;
	private Train _sideways, _train1, _train2;
	private Node2D _stopSign;
	private StaticBody2D _barrier;

	/// <summary>The chase: Anten walks up at X 1300 from Y 2200 into the trigger, with the sideways train below.</summary>
	private void OpenChase()
	{
		_game.Open(root =>
		{
			_teru = Game.Character(root, "Teru", Characters.TERU, 1300, 1800);
			_anten = Game.Character(root, "Anten", Characters.ANTEN, 1300, 2200, CharacterInputMode.Player, new CharacterCamera());
			_hud = new Hud { Name = "Hud" };
			_hud.Set("_menu", Scenes.Add<Control>(_hud, "Menu"));
			_hud.Set("AntenCard", MenuAndHudTests.Card(_hud, "AntenCard", Characters.ANTEN));
			_hud.Set("TeruCard", MenuAndHudTests.Card(_hud, "TeruCard", Characters.TERU));
			root.AddChild(_hud);
			// Each train starts at X 500 with the given Y and speed, and has Light1 to Light3
			// wired by name.
			Train AddTrain(string name, float y, float speed)
			{
				var train = new Train { Name = name, Position = new Vector2(500, y), Speed = speed };
				for (int i = 1; i <= 3; i++) train.Set("_light" + i, Scenes.Add<Node2D>(train, "Light" + i));
				root.AddChild(train);
				return train;
			}
			// The sideways train starts still at Y 3000, while Train1 and Train2 start moving at
			// 300 and -300.
			_sideways = AddTrain("SidewaysTrain", 3000, 0);
			_train1 = AddTrain("Train1", 100, 300);
			_train2 = AddTrain("Train2", 200, -300);
			_stopSign = Scenes.Add<Node2D>(root, "StopSign");
			_barrier = Scenes.Add<StaticBody2D>(root, "StopSignBarrier");
			_barrier.Position = new Vector2(1300, 1700);
			var chase = Game.Area<SidewaysTrain>(root, "SidewaysTrainTrigger", 1435, 2080, 32, 32);
			// AutomaticTrigger is set, so the chase starts without any interact press.
			chase.AutomaticTrigger = true;
			chase.Set("_teru", _teru);
			chase.Set("_anten", _anten);
			chase.Set("_antenMarker1", Game.Marker(root, "AntenMarker1", 1385, 2080));
			chase.Set("_teruMarker1", Game.Marker(root, "TeruMarker1", 1485, 2080));
			chase.Set("_antenMarker2", Game.Marker(root, "AntenMarker2", 1385, 1780));
			chase.Set("_teruMarker2", Game.Marker(root, "TeruMarker2", 1485, 1780));
			chase.Set("_sidewaysTrain", _sideways);
			chase.Set("_train1", _train1);
			chase.Set("_train2", _train2);
			chase.Set("_hud", _hud);
			chase.Set("_music", Scenes.Add<AudioStreamPlayer>(root, "Music"));
			chase.Set("_trainChaseMusic", Scenes.Add<AudioStreamPlayer>(root, "ChaseMusic"));
			chase.Set("_stopSign", _stopSign);
			chase.Set("_stopSignBarrier", _barrier);
		});
		// OpenChase returns only once the trigger has taken Anten's control, so both tests begin
		// inside the scene.
		_game.Until(() => _anten.InputMode != CharacterInputMode.Player, what: "the trigger");
	}

	[Fact]
	public void TheSidewaysTrainChasesThemToTheStopSign()
	{
		OpenChase();
		// The HUD is hidden, and both regular trains have been moved from X 500 to the origin and
		// stopped.
		Assert.False(_hud.Show);
		Assert.Equal((Vector2.Zero, 0f, Vector2.Zero, 0f), (_train1.GlobalPosition, _train1.Speed, _train2.GlobalPosition, _train2.Speed));
		_game.Answer("Phew!");
		AssertArrived(_anten, 1385, 2080, 2);
		AssertArrived(_teru, 1485, 2080, 2);

		_game.Until(() => _anten.InputMode == CharacterInputMode.Player, what: "the chase");
		// Once the chase gives control back, the sideways train is still at X 1430 between Y 2080
		// and 2280, with its first light off.
		Assert.Equal(0, _sideways.Speed);
		Assert.Equal(1430, _sideways.GlobalPosition.X);
		Assert.InRange(_sideways.GlobalPosition.Y, 2080, 2280);
		Assert.False(_sideways.GetNode<Node2D>("Light1").Visible);
		Game.Hold("Game_Forward");
		// Walking forward ends the chase at or above Y 1785, near the second markers at Y 1780.
		_game.Until(() => _anten.InputMode != CharacterInputMode.Player, what: "the end of the chase");
		Game.Release("Game_Forward");
		Assert.True(_anten.GlobalPosition.Y <= 1785);
		foreach (string line in new[] { "Oh", "Wow that was really", "off the rails" }) _game.Answer(line);
		// After the lines, the stop sign is turned to -90 degrees and its barrier is moved from X
		// 1300 to X 1404. Teru follows Anten again, and Anten's health is a full 100.
		_game.Until(() => _anten.InputMode == CharacterInputMode.Player, 10, "the stop sign");
		Assert.Equal(-90, _stopSign.RotationDegrees);
		Assert.Equal(1404, _barrier.GlobalPosition.X);
		Assert.Equal(CharacterInputMode.ContinuousPathfind, _teru.InputMode);
		Assert.Same(_anten, _teru.PathingTarget);
		Assert.Equal(100, GameState.Instance.AntenState.GetHealth());
	}

	[Fact]
	public void ATrainThatRunsAntenOverEndsTheChaseAtTheDeathScreen()
	{
		OpenChase();
		_game.Answer("Phew!");
		_game.Until(() => _anten.InputMode == CharacterInputMode.Player, what: "the chase");
		// Here Anten gets no input after the chase starts, and the test waits for a swap to begin.
		_game.Until(() => _game.Swaps().Any(), 10, "the swap");
		_game.Frame(5);
		// Five frames later there is still exactly one swap, so the hit starts only one.
		Assert.Single(_game.Swaps());
		_game.Until(() => _game.Scene.SceneFilePath == HazardTests.Death, 10, "the death screen");
		Assert.Equal(0, GameState.Instance.AntenState.GetHealth());
		// Thirty frames after the death screen loads, no swap or dialogue is still running.
		_game.Frame(30);
		Assert.Empty(_game.Swaps());
		Assert.Null(_game.Dialogue());
	}
}
