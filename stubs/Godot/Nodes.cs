// Stand-in for the Godot engine's C# API: 2D nodes, controls, plain physics, tweens and tile maps.
// Drawing state only; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Godot
{
	public class CanvasItem : Node
	{
		public new class SignalName : Node.SignalName { }

		public bool Visible { get; set; } = true;
		public Color Modulate { get; set; } = new(1, 1, 1);

		public bool IsVisibleInTree()
		{
			for (Node n = this; n != null; n = n.GetParent())
			{
				if (n is CanvasItem c && !c.Visible) return false;
				if (n is CanvasLayer l && !l.Visible) return false;
			}
			return IsInsideTree();
		}

		/// <summary>The global position of the nearest 2D or control ancestor.</summary>
		internal static Vector2 ParentGlobal(Node node)
		{
			// Ancestors' rotation and scale are ignored, so global positions are plain sums of
			// offsets, unlike Godot's transform chain.
			for (Node n = node.GetParent(); n != null; n = n.GetParent())
			{
				if (n is Node2D n2) return n2.GlobalPosition;
				if (n is Control c) return c.GlobalPosition;
			}
			return Vector2.Zero;
		}
	}

	public class Node2D : CanvasItem
	{
		public new class SignalName : CanvasItem.SignalName { }

		public Vector2 Position { get; set; }
		public float Rotation { get; set; }
		public Vector2 Scale { get; set; } = Vector2.One;

		public Vector2 GlobalPosition
		{
			get => ParentGlobal(this) + Position;
			set => Position = value - ParentGlobal(this);
		}

		public float GlobalRotation
		{
			get => Rotation + (GetParent() is Node2D p ? p.GlobalRotation : 0);
			set => Rotation = value - (GetParent() is Node2D p ? p.GlobalRotation : 0);
		}

		public float RotationDegrees
		{
			get => Rotation * 180f / MathF.PI;
			set => Rotation = value * MathF.PI / 180f;
		}

		/// <summary>
		/// Rotation and scale are left out of this transform, unlike Godot's.
		/// </summary>
		public Transform2D GlobalTransform => new(0, GlobalPosition);
	}

	public class Control : CanvasItem
	{
		public enum LayoutPreset { TopLeft = 0, FullRect = 15 }

		public Vector2 Position { get; set; }
		public Vector2 Size { get; set; }
		public Vector2 Scale { get; set; } = Vector2.One;

		public Vector2 GlobalPosition
		{
			get => ParentGlobal(this) + Position;
			set => Position = value - ParentGlobal(this);
		}

		/// <summary>
		/// These are empty, so presets do not move or resize the control and theme overrides do not
		/// change anything here.
		/// </summary>
		public void SetAnchorsPreset(LayoutPreset preset, bool keepOffsets = false) { }
		public void AddThemeColorOverride(StringName name, Color color) { }
		public void AddThemeFontSizeOverride(StringName name, int fontSize) { }
	}

	public class CanvasLayer : Node
	{
		public int Layer { get; set; } = 1;
		public bool Visible { get; set; } = true;
	}

	public class CanvasGroup : Node2D { }
	public class Marker2D : Node2D { }
	public class PointLight2D : Node2D { public float Energy { get; set; } = 1; }
	public class Sprite2D : Node2D { public Texture2D Texture { get; set; } }
	public class TextureRect : Control { public Texture2D Texture { get; set; } }
	public class ColorRect : Control { public Color Color { get; set; } = new(1, 1, 1); }
	public class TextureProgressBar : Control { public double Value { get; set; } }

	public class TextureButton : Control
	{
		public event Action Pressed;
		public bool Disabled { get; set; }
		/// <summary>Stand-in only: a click.</summary>
		public void EmitPressed() => Pressed?.Invoke();
	}

	public enum HorizontalAlignment { Left, Center, Right, Fill }
	public enum VerticalAlignment { Top, Center, Bottom, Fill }

	public class Label : Control
	{
		public string Text { get; set; } = "";
		public HorizontalAlignment HorizontalAlignment { get; set; }
		public VerticalAlignment VerticalAlignment { get; set; }
	}

	/// <summary>Text holds what was set; AddText and the like append to what GetParsedText returns.</summary>
	public class RichTextLabel : Control
	{
		private string _text = "";
		private string _appended = "";

		public string Text
		{
			get => _text;
			set { _text = value ?? ""; _appended = ""; }
		}
		public bool BbcodeEnabled { get; set; }
		public bool ScrollActive { get; set; } = true;

		public void Clear() { _text = ""; _appended = ""; }
		public void AddText(string text) => _appended += text;
		public void AddImage(Texture2D image, int width = 0, int height = 0, Color? color = null) => _appended += "[img]";
		public void Newline() => _appended += "\n";
		public void ScrollToLine(int line) { }
		/// <summary>
		/// The listed tags are stripped even when BbcodeEnabled is false, and any other BBCode tags
		/// are kept. Godot returns the raw text when BBCode is off.
		/// </summary>
		public string GetParsedText() => System.Text.RegularExpressions.Regex.Replace(_text, @"\[/?(center|color|b|i|u|img)[^\]]*\]", "") + _appended;
	}

	public class Camera2D : Node2D
	{
		public bool Enabled { get; set; } = true;
		public Vector2 Offset { get; set; }
		public Vector2 Zoom { get; set; } = Vector2.One;
	}

	/// <summary>Frames advance with each frame's delta; a non-looping animation stops on its last frame.</summary>
	public class AnimatedSprite2D : Node2D
	{
		private double _progress;
		private bool _playing;
		private StringName _animation = "default";

		public SpriteFrames SpriteFrames { get; set; }
		public int Frame { get; set; }
		public StringName Animation
		{
			get => _animation;
			set { if (value != _animation) { _animation = value; Frame = 0; _progress = 0; } }
		}

		public void Play(StringName name = null, float customSpeed = 1f, bool fromEnd = false)
		{
			if (name != null && name != "") Animation = name;
			_playing = true;
		}

		public void Stop() { _playing = false; Frame = 0; _progress = 0; }
		public bool IsPlaying() => _playing;

		internal void Step(double delta)
		{
			if (!_playing || SpriteFrames == null || !SpriteFrames.HasAnimation(_animation)) return;
			// customSpeed, speed scale and per-frame durations are ignored. Each frame lasts
			// 1/fps.
			_progress += delta * SpriteFrames.GetAnimationSpeed(_animation);
			while (_progress >= 1 && _playing)
			{
				_progress -= 1;
				if (Frame + 1 < SpriteFrames.GetFrameCount(_animation)) Frame++;
				else if (SpriteFrames.GetAnimationLoop(_animation)) Frame = 0;
				else _playing = false;
			}
		}
	}

	public class CollisionObject2D : Node2D
	{
		public uint CollisionLayer { get; set; } = 1;
		public uint CollisionMask { get; set; } = 1;

		internal IEnumerable<CollisionShape2D> Shapes() =>
			GetChildren().OfType<CollisionShape2D>().Where(s => !s.Disabled && s.Shape != null);

		/// <summary>
		/// CollisionLayer and CollisionMask are never consulted, so every body is tested against
		/// every area, unlike Godot.
		/// </summary>
		internal bool Overlaps(CollisionObject2D other) =>
			Shapes().Any(a => other.Shapes().Any(b => a.Shape.Collide(a.GlobalTransform, b.Shape, b.GlobalTransform)));
	}

	public class PhysicsBody2D : CollisionObject2D { }
	public class StaticBody2D : PhysicsBody2D { }

	public class CharacterBody2D : PhysicsBody2D
	{
		public Vector2 Velocity { get; set; }

		/// <summary>Moves by velocity times the physics step; no collision response.</summary>
		public bool MoveAndSlide()
		{
			GlobalPosition += Velocity * (float)(GetTree()?.FrameDelta ?? 1.0 / 60);
			return false;
		}
	}

	public class Area2D : CollisionObject2D
	{
		public delegate void BodyEnteredEventHandler(Node2D body);
		public event BodyEnteredEventHandler BodyEntered;

		private readonly HashSet<PhysicsBody2D> _inside = new();

		public bool OverlapsBody(Node body) => body is PhysicsBody2D b && b.IsInsideTree() && Overlaps(b);

		/// <summary>Raises BodyEntered for each body whose shape starts to overlap this area's.</summary>
		internal void UpdateOverlaps(IEnumerable<PhysicsBody2D> bodies)
		{
			// No BodyExited event exists here, so a body that leaves is only dropped from _inside.
			foreach (PhysicsBody2D body in bodies)
			{
				bool now = body.IsInsideTree() && IsInsideTree() && Overlaps(body);
				if (now && _inside.Add(body)) BodyEntered?.Invoke(body);
				else if (!now) _inside.Remove(body);
			}
		}
	}

	public class CollisionShape2D : Node2D
	{
		public Shape2D Shape { get; set; }
		public bool Disabled { get; set; }
	}

	public class Tween : RefCounted
	{
		public enum EaseType { In, Out, InOut, OutIn }
		public enum TransitionType { Linear, Sine, Quint, Quart, Quad, Expo, Elastic, Cubic, Circ, Bounce, Back, Spring }

		private readonly List<PropertyTweener> _tweeners = new();
		private int _current;
		private int _loops = 1;
		private int _loopsDone;
		private bool _running = true;

		public PropertyTweener TweenProperty(GodotObject @object, string property, Variant finalVal, double duration)
		{
			var tweener = new PropertyTweener(@object, property, finalVal.Obj, duration);
			_tweeners.Add(tweener);
			return tweener;
		}

		/// <summary>0 repeats forever.</summary>
		public Tween SetLoops(int loops = 0)
		{
			_loops = loops;
			return this;
		}

		public bool IsRunning() => _running;
		public void Kill() => _running = false;

		internal void Step(double delta)
		{
			while (_running && delta >= 0 && _tweeners.Count > 0)
			{
				delta = _tweeners[_current].Step(delta);
				if (delta < 0) return;
				if (++_current < _tweeners.Count) continue;
				_current = 0;
				_tweeners.ForEach(t => t.Reset());
				if (_loops != 0 && ++_loopsDone >= _loops) _running = false;
				if (delta == 0) return;
			}
		}
	}

	/// <summary>Steps the property linearly; ease and transition are accepted, not applied.</summary>
	public class PropertyTweener : RefCounted
	{
		private readonly GodotObject _object;
		private readonly PropertyInfo _property;
		private readonly object _final;
		private readonly double _duration;
		private object _initial;
		private double _elapsed;

		internal PropertyTweener(GodotObject @object, string property, object final, double duration)
		{
			_object = @object;
			// A snake_case name becomes a PascalCase C# property. Godot's sub-property paths such
			// as "position:x" and plain fields are not found here.
			string name = string.Concat(property.Split('_').Select(p => char.ToUpperInvariant(p[0]) + p[1..]));
			_property = @object.GetType().GetProperty(name);
			_final = final;
			_duration = duration;
		}

		public PropertyTweener SetEase(Tween.EaseType ease) => this;
		public PropertyTweener SetTrans(Tween.TransitionType trans) => this;

		internal void Reset() { _initial = null; _elapsed = 0; }

		/// <summary>Returns the time left over after this tweener ends, or -1 while it runs.</summary>
		internal double Step(double delta)
		{
			_initial ??= _property.GetValue(_object);
			_elapsed += delta;
			float w = _duration <= 0 ? 1 : (float)Math.Min(1, _elapsed / _duration);
			object value = _initial switch
			{
				Color c => c.Lerp((Color)_final, w),
				Vector2 v => v.Lerp((Vector2)_final, w),
				float f => Mathf.Lerp(f, Convert.ToSingle(_final), w),
				double d => Mathf.Lerp(d, Convert.ToDouble(_final), w),
				_ => _final,
			};
			_property.SetValue(_object, value);
			return w < 1 ? -1 : _elapsed - _duration;
		}
	}

	public class TileData : GodotObject
	{
		private readonly Dictionary<int, int> _polygons = new();
		public void AddCollisionPolygon(int layerId) => _polygons[layerId] = GetCollisionPolygonsCount(layerId) + 1;
		public int GetCollisionPolygonsCount(int layerId) => _polygons.TryGetValue(layerId, out int n) ? n : 0;
	}

	public class TileSet : Resource
	{
		public Vector2I TileSize { get; set; } = new(16, 16);
	}

	public class TileMap : Node2D
	{
		private readonly Dictionary<(int, Vector2I), TileData> _cells = new();
		public TileSet TileSet { get; set; } = new();

		public Vector2I LocalToMap(Vector2 localPosition) => new(
			(int)MathF.Floor(localPosition.X / TileSet.TileSize.X), (int)MathF.Floor(localPosition.Y / TileSet.TileSize.Y));

		/// <summary>Stand-in: the tile's data is handed in instead of a source and atlas coordinates.</summary>
		public void SetCell(int layer, Vector2I coords, TileData data) => _cells[(layer, coords)] = data;

		public TileData GetCellTileData(int layer, Vector2I coords) =>
			_cells.TryGetValue((layer, coords), out TileData data) ? data : null;
	}
}
