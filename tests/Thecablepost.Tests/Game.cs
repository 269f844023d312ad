using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Godot;
using Thecablepost.assets.characters;
using Thecablepost.assets.common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One game on the stand-in engine for one test: a fresh tree, game state, input and user folder.
/// </summary>
public sealed class Game
{
	private static readonly string[] Actions =
	{
		"Game_Forward", "Game_Backward", "Game_Left", "Game_Right", "Game_Interact", "Game_Inventory",
		"Game_SwapCharacter", "Menu_Enter", "Menu_Back", "Debug_Skip", "Debug_NoClip",
	};

	public SceneTree Tree { get; }
	public string UserDir { get; }

	public Game()
	{
		// Frames run on a pool thread here; the game's Task.Delay waits end on other pool threads.
		ThreadPool.SetMinThreads(16, 16);
		foreach (string action in Actions) Input.ActionRelease(action);
		UserDir = Directory.CreateTempSubdirectory("thecablepost").FullName;
		Environment.SetEnvironmentVariable("GODOT_USER_DATA_DIR", UserDir);
		Scenes.RegisterAll();
		Program.AddBuses();
		GameState.Instance = new GameStateInstance();
		AudioSettings.Load();
		Tree = new SceneTree();
	}

	public Node Scene => Tree.CurrentScene;

	/// <summary>Opens a scene whose root is built by the test, as an area scene would be.</summary>
	public Node2D Open(Action<Node2D> build, string path = "res://test_scene.tscn")
	{
		var scene = new PackedScene(() =>
		{
			var root = new Node2D { Name = "TestScene" };
			build(root);
			return root;
		}) { ResourcePath = path };
		Tree.OpenScene(scene);
		return (Node2D)Tree.CurrentScene;
	}

	public void Frame(int count = 1)
	{
		for (int i = 0; i < count; i++)
		{
			Tree.ProcessFrame(1.0 / 60);
			Thread.Sleep(1);
		}
	}

	/// <summary>Runs frames until the condition holds; fails the test after the given wall seconds.</summary>
	public void Until(Func<bool> condition, double seconds = 5, string what = null)
	{
		var clock = Stopwatch.StartNew();
		while (!condition())
		{
			Assert.True(clock.Elapsed.TotalSeconds < seconds, "Timed out waiting for " + (what ?? "the condition"));
			Frame();
		}
	}

	/// <summary>Presses an action for one frame, then releases it for one.</summary>
	public void Press(string action)
	{
		Input.ActionPress(action);
		Frame();
		Input.ActionRelease(action);
		Frame();
	}

	public static void Hold(string action) => Input.ActionPress(action);
	public static void Release(string action) => Input.ActionRelease(action);

	public static Marker2D Marker(Node parent, string name, float x, float y)
	{
		var marker = Scenes.Add<Marker2D>(parent, name);
		marker.Position = new Vector2(x, y);
		return marker;
	}

	/// <summary>A character as a scene has it: a sprite with its animations, a camera and a 16 px collision circle.</summary>
	public static CharacterController Character(Node parent, string name, Characters character, float x, float y,
		CharacterInputMode mode = CharacterInputMode.Locked, Camera2D camera = null)
	{
		var controller = new CharacterController { Name = name, Character = character, InputMode = mode, Position = new Vector2(x, y) };
		var frames = new SpriteFrames();
		foreach (string dir in new[] { "up", "down", "left", "right" })
		{
			foreach (string anim in new[] { dir + "Walk", dir + "Idle" })
			{
				frames.AddAnimation(anim);
				frames.AddFrame(anim, new Texture2D());
			}
		}
		var sprite = Scenes.Add<AnimatedSprite2D>(controller, "AnimatedSprite2D");
		sprite.SpriteFrames = frames;
		camera ??= new Camera2D();
		camera.Name = "Camera2D";
		controller.AddChild(camera);
		Scenes.Add<CollisionShape2D>(controller, "CollisionShape2D").Shape = new CircleShape2D { Radius = 8 };
		parent.AddChild(controller);
		return controller;
	}

	/// <summary>An area with a rectangular shape, as interactables and triggers have.</summary>
	public static T Area<T>(Node parent, string name, float x, float y, float width = 64, float height = 64) where T : Area2D, new()
	{
		var area = new T { Name = name, Position = new Vector2(x, y) };
		Scenes.Add<CollisionShape2D>(area, "CollisionShape2D").Shape = new RectangleShape2D { Size = new Vector2(width, height) };
		parent.AddChild(area);
		return area;
	}

	/// <summary>The scene swaps that wait under the root.</summary>
	public System.Collections.Generic.IEnumerable<SwapSceneApi> Swaps() => Tree.Root.GetChildren().OfType<SwapSceneApi>();

	/// <summary>The open dialogue box, if any.</summary>
	public DialogueCs Dialogue() => Tree.Nodes().OfType<DialogueCs>().LastOrDefault(d => !d.IsQueuedForDeletion());

	/// <summary>
	/// Waits until the dialogue has typed out the message (named by its start) and waits for an
	/// answer, then presses the keys that answer it.
	/// </summary>
	public void Answer(string message, params string[] keys)
	{
		Until(() => Dialogue() is DialogueCs d && d.GetNode<RichTextLabel>("Dialogue/Message").Text.StartsWith(message) &&
			(d.GetNode<RichTextLabel>("Dialogue/NextLabel").Visible || d.GetNode<TextureButton>("Dialogue/OptionButtonA").Visible),
			10, "the line: " + message);
		foreach (string key in keys.Length == 0 ? new[] { "Menu_Enter" } : keys) Press(key);
	}

	/// <summary>What the visible labels of the tree show, one per line.</summary>
	public string Labels() => string.Join("\n", Tree.Nodes()
		.Select(n => n is RichTextLabel r && r.IsVisibleInTree() ? r.GetParsedText() : n is Label l && l.IsVisibleInTree() ? l.Text : null)
		.Where(t => !string.IsNullOrEmpty(t)));
}
