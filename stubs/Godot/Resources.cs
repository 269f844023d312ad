// Stand-in for the Godot engine's C# API: resources and their loader (a registry the host fills),
// shapes, files under user://, and the audio server and players (no sound is made).
using System;
using System.Collections.Generic;
using System.IO;

namespace Godot
{
	public class Resource : RefCounted
	{
		public string ResourcePath { get; set; } = "";
		public string ResourceName { get; set; } = "";
	}

	public class Texture2D : Resource { }
	public class AudioStream : Resource { }

	public class PackedScene : Resource
	{
		private readonly Func<Node> _build;

		/// <summary>Stand-in only: the scene is built by code.</summary>
		public PackedScene(Func<Node> build) { _build = build; }

		public Node Instantiate() => Instantiate<Node>();

		public T Instantiate<T>() where T : class
		{
			Node root = _build();
			root.SceneFilePath = ResourcePath;
			return root as T ?? throw new InvalidCastException($"Scene {ResourcePath} has a {root.GetType().Name} root, not a {typeof(T).Name}");
		}
	}

	public class SpriteFrames : Resource
	{
		private readonly Dictionary<string, (int frames, double speed, bool loop)> _animations = new();

		public void AddAnimation(StringName anim) => _animations[anim] = (0, 5, true);
		public bool HasAnimation(StringName anim) => _animations.ContainsKey(anim);
		/// <summary>
		/// duration and atPosition are ignored, and each frame is appended.
		/// </summary>
		public void AddFrame(StringName anim, Texture2D texture, float duration = 1, int atPosition = -1) =>
			_animations[anim] = _animations[anim] with { frames = _animations[anim].frames + 1 };
		public int GetFrameCount(StringName anim) => _animations[anim].frames;
		public void SetAnimationSpeed(StringName anim, double fps) => _animations[anim] = _animations[anim] with { speed = fps };
		public double GetAnimationSpeed(StringName anim) => _animations[anim].speed;
		public void SetAnimationLoop(StringName anim, bool loop) => _animations[anim] = _animations[anim] with { loop = loop };
		public bool GetAnimationLoop(StringName anim) => _animations[anim].loop;
	}

	/// <summary>Overlap is tested at the two transforms' origins.</summary>
	public abstract class Shape2D : Resource
	{
		public bool Collide(Transform2D localXform, Shape2D withShape, Transform2D shapeXform)
		{
			Vector2 d = shapeXform.Origin - localXform.Origin;
			// Pairs other than circle and rectangle never collide here, unlike Godot's other
			// shapes.
			return (this, withShape) switch
			{
				(CircleShape2D a, CircleShape2D b) => d.Length() < a.Radius + b.Radius,
				(RectangleShape2D a, RectangleShape2D b) => Math.Abs(d.X) < (a.Size.X + b.Size.X) / 2 && Math.Abs(d.Y) < (a.Size.Y + b.Size.Y) / 2,
				(CircleShape2D a, RectangleShape2D b) => CircleRect(a.Radius, b.Size, d),
				(RectangleShape2D a, CircleShape2D b) => CircleRect(b.Radius, a.Size, d),
				_ => false,
			};
		}

		private static bool CircleRect(float radius, Vector2 size, Vector2 d)
		{
			var nearest = new Vector2(Math.Clamp(d.X, -size.X / 2, size.X / 2), Math.Clamp(d.Y, -size.Y / 2, size.Y / 2));
			return (d - nearest).Length() < radius;
		}
	}

	public class CircleShape2D : Shape2D { public float Radius { get; set; } = 10; }
	public class RectangleShape2D : Shape2D { public Vector2 Size { get; set; } = new(20, 20); }

	public static class ResourceLoader
	{
		private static readonly Dictionary<string, Resource> Loaded = new();

		/// <summary>Stand-in only: what Load returns for that path.</summary>
		public static void Register(string path, Resource resource)
		{
			resource.ResourcePath = path;
			Loaded[path] = resource;
		}

		/// <summary>
		/// What the host registered; else a blank placeholder for art and sound, or a blank scene
		/// whose root is an empty Node2D.
		/// </summary>
		public static T Load<T>(string path, string typeHint = "") where T : class
		{
			if (!Loaded.TryGetValue(path, out Resource resource))
			{
				resource = Path.GetExtension(path) switch
				{
					".png" => new Texture2D(),
					".wav" or ".ogg" => new AudioStream(),
					".tscn" => new PackedScene(() => new Node2D()),
					_ => null,
				};
				if (resource == null) return null;
				Register(path, resource);
			}
			return resource as T;
		}
	}

	public static class OS
	{
		/// <summary>The environment variable GODOT_USER_DATA_DIR can point user:// elsewhere.</summary>
		public static string GetUserDataDir() =>
			Environment.GetEnvironmentVariable("GODOT_USER_DATA_DIR") is { Length: > 0 } dir ? dir
				: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "godot", "app_userdata", "Thecablepost");
	}

	public class FileAccess : RefCounted
	{
		public enum ModeFlags { Read = 1, Write = 2, ReadWrite = 3, WriteRead = 7 }

		private readonly FileStream _stream;

		private FileAccess(FileStream stream) { _stream = stream; }

		private static string Globalize(string path) =>
			path.StartsWith("user://") ? Path.Combine(OS.GetUserDataDir(), path["user://".Length..]) : path;

		public static bool FileExists(string path) => File.Exists(Globalize(path));

		public static FileAccess Open(string path, ModeFlags flags)
		{
			string file = Globalize(path);
			if (flags == ModeFlags.Read && !File.Exists(file)) return null;
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			// ReadWrite and WriteRead both truncate or create the file here. Godot's ReadWrite
			// opens an existing file without truncating it.
			return new FileAccess(new FileStream(file, flags == ModeFlags.Read ? FileMode.Open : FileMode.Create));
		}

		public string GetAsText(bool skipCr = false) => new StreamReader(_stream).ReadToEnd();

		public void StoreLine(string line)
		{
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(line + "\n");
			_stream.Write(bytes, 0, bytes.Length);
		}

		public override void Dispose() => _stream.Dispose();
	}

	public static class AudioServer
	{
		private static readonly List<(string name, float db)> Buses = new() { ("Master", 0) };

		public static int BusCount => Buses.Count;
		public static void AddBus(int atPosition = -1) => Buses.Add(("New Bus", 0));
		public static void SetBusName(int busIdx, string name) => Buses[busIdx] = Buses[busIdx] with { name = name };
		public static int GetBusIndex(StringName busName) => Buses.FindIndex(b => b.name == busName);
		public static void SetBusVolumeDb(int busIdx, float volumeDb) => Buses[busIdx] = Buses[busIdx] with { db = volumeDb };
		public static float GetBusVolumeDb(int busIdx) => Buses[busIdx].db;
	}

	public class AudioStreamPlayer : Node
	{
		public AudioStream Stream { get; set; }
		public bool Playing { get; set; }
		public float VolumeDb { get; set; }
		public float PitchScale { get; set; } = 1;
		public StringName Bus { get; set; } = "Master";
		/// <summary>
		/// Playing stays true until Stop, because no stream ever ends here and no finished signal
		/// is raised.
		/// </summary>
		public void Play(float fromPosition = 0) => Playing = true;
		public void Stop() => Playing = false;
	}

	public class AudioStreamPlayer2D : Node2D
	{
		public AudioStream Stream { get; set; }
		public bool Playing { get; set; }
		public float PitchScale { get; set; } = 1;
		public void Play(float fromPosition = 0) => Playing = true;
		public void Stop() => Playing = false;
	}
}
