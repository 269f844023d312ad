// Stand-in for the Godot engine's C# API: objects, variants, the node tree, the scene tree and its
// frame, and input. Plain managed behaviour, no rendering.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Godot
{
	public enum PropertyHint { None, Range, Enum, File, Dir, MultilineText }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "") { }
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class ExportCategoryAttribute : Attribute
	{
		public ExportCategoryAttribute(string name) { }
	}

	[AttributeUsage(AttributeTargets.Delegate)]
	public sealed class SignalAttribute : Attribute { }

	public sealed class StringName : IEquatable<StringName>
	{
		private readonly string _name;
		public StringName(string name) { _name = name ?? ""; }
		public static implicit operator StringName(string from) => new(from);
		public static implicit operator string(StringName from) => from?._name;
		public static bool operator ==(StringName a, StringName b) => a?._name == b?._name;
		public static bool operator !=(StringName a, StringName b) => !(a == b);
		public bool Equals(StringName other) => this == other;
		public override bool Equals(object obj) => obj is StringName s && this == s;
		public override int GetHashCode() => _name.GetHashCode();
		public override string ToString() => _name;
	}

	/// <summary>Wraps any value; Obj is what it holds.</summary>
	public readonly struct Variant
	{
		public object Obj { get; }
		private Variant(object obj) { Obj = obj; }
		public static Variant From<T>(T from) => new(from);
		public T As<T>() => (T)Obj;
		public static implicit operator Variant(bool from) => new(from);
		public static implicit operator Variant(int from) => new(from);
		public static implicit operator Variant(long from) => new(from);
		public static implicit operator Variant(float from) => new(from);
		public static implicit operator Variant(double from) => new(from);
		public static implicit operator Variant(string from) => new(from);
		public static implicit operator Variant(StringName from) => new(from);
		public static implicit operator Variant(Vector2 from) => new(from);
		public static implicit operator Variant(Color from) => new(from);
		public static implicit operator Variant(GodotObject from) => new(from);
		public static implicit operator Variant(GodotObject[] from) => new(from);
		public static implicit operator Variant(string[] from) => new(from);
	}

	public readonly struct Callable
	{
		public GodotObject Target { get; }
		public StringName Method { get; }
		public Callable(GodotObject target, StringName method) { Target = target; Method = method; }

		public Variant Call(params Variant[] args)
		{
			string method = Method;
			MethodInfo m = GodotObject.FindMember(Target.GetType(), method, t => t.GetMethod(method, GodotObject.AnyInstance));
			return Variant.From(m.Invoke(Target, args.Select(a => a.Obj).ToArray()));
		}
	}

	public class GodotObject : IDisposable
	{
		internal const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public class SignalName { }

		internal static T FindMember<T>(Type type, string name, Func<Type, T> find) where T : class
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				T found = find(t);
				if (found != null) return found;
			}
			throw new InvalidOperationException($"{type.Name} has no member {name}");
		}

		private MemberInfo FieldOrProperty(string name) => FindMember<MemberInfo>(GetType(), name,
			t => (MemberInfo)t.GetField(name, AnyInstance) ?? t.GetProperty(name, AnyInstance));

		/// <summary>Sets the C# field or property of that name, searching from the most derived class.</summary>
		public void Set(StringName property, Variant value)
		{
			// An unknown name throws here, while Godot's Object.Set leaves the object unchanged
			// and Get returns a null Variant.
			MemberInfo member = FieldOrProperty(property);
			if (member is FieldInfo f) f.SetValue(this, ConvertTo(value.Obj, f.FieldType));
			else if (member is PropertyInfo p) p.SetValue(this, ConvertTo(value.Obj, p.PropertyType));
		}

		public Variant Get(StringName property)
		{
			MemberInfo member = FieldOrProperty(property);
			return Variant.From(member is FieldInfo f ? f.GetValue(this) : ((PropertyInfo)member).GetValue(this));
		}

		private static object ConvertTo(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value)) return value;
			if (type.IsArray && value is Array a)
			{
				Array typed = Array.CreateInstance(type.GetElementType(), a.Length);
				Array.Copy(a, typed, a.Length);
				return typed;
			}
			Type target = Nullable.GetUnderlyingType(type) ?? type;
			return target.IsEnum ? Enum.ToObject(target, value) : Convert.ChangeType(value, target);
		}

		/// <summary>Raises the C# event of that name (the generated backing field of a [Signal]).</summary>
		public Error EmitSignal(StringName signal, params Variant[] args)
		{
			// A signal with no backing field throws here, while Godot reports an error and returns
			// an error code instead of Ok.
			FieldInfo backing = FindMember(GetType(), signal, t => t.GetField("backing_" + signal, AnyInstance));
			(backing.GetValue(this) as Delegate)?.DynamicInvoke(args.Select(a => a.Obj).ToArray());
			return Error.Ok;
		}

		/// <summary>Connects the built-in signals that scenes connect: Area2D body_entered.</summary>
		public Error Connect(StringName signal, Callable callable, uint flags = 0)
		{
			if (this is Area2D area && signal == "body_entered")
			{
				area.BodyEntered += body => callable.Call(body);
				return Error.Ok;
			}
			throw new NotSupportedException("The stand-in connects only Area2D body_entered, not " + signal);
		}

		public virtual void Dispose() { }
	}

	public enum Error { Ok, Failed }

	public class RefCounted : GodotObject { }

	public class Node : GodotObject
	{
		public new class SignalName : GodotObject.SignalName { }

		public enum ProcessModeEnum { Inherit, Pausable, WhenPaused, Always, Disabled }

		private readonly List<Node> _children = new();
		private Node _parent;
		private SceneTree _tree;
		private bool _ready;
		internal bool QueuedForDeletion;

		public StringName Name { get; set; }
		public string SceneFilePath { get; set; } = "";
		public ProcessModeEnum ProcessMode { get; set; } = ProcessModeEnum.Inherit;

		public Node() { Name = GetType().Name; }

		public virtual void _Ready() { }
		public virtual void _Process(double delta) { }
		public virtual void _PhysicsProcess(double delta) { }
		public virtual void _Input(InputEvent @event) { }

		public void AddChild(Node node, bool forceReadableName = false)
		{
			// A node that already has a parent makes this throw, while Godot logs an error and
			// does not add the child.
			if (node._parent != null) throw new InvalidOperationException(node.Name + " already has a parent");
			node._parent = this;
			_children.Add(node);
			if (_tree != null) node.EnterTree(_tree);
		}

		internal void EnterTree(SceneTree tree)
		{
			_tree = tree;
			foreach (Node child in _children.ToList()) child.EnterTree(tree);
			if (!_ready)
			{
				_ready = true;
				_Ready();
			}
		}

		private void ExitTree()
		{
			_tree = null;
			foreach (Node child in _children) child.ExitTree();
		}

		public void RemoveChild(Node node)
		{
			if (!_children.Remove(node)) return;
			node._parent = null;
			node.ExitTree();
		}

		public Node GetParent() => _parent;
		public T GetParent<T>() where T : class => _parent as T;
		public bool IsInsideTree() => _tree != null;
		public bool IsQueuedForDeletion() => QueuedForDeletion;
		public SceneTree GetTree() => _tree;
		public Viewport GetViewport() => _tree?.Root;
		public int GetChildCount(bool includeInternal = false) => _children.Count;

		public Collections.Array<Node> GetChildren(bool includeInternal = false) => new(_children);

		/// <summary>
		/// Only plain child names joined by '/' resolve, so "..", absolute and unique-name paths
		/// fail. A missing node throws here, while Godot logs an error and returns null.
		/// </summary>
		public T GetNode<T>(string path) where T : class
		{
			Node node = this;
			foreach (string part in path.Split('/'))
			{
				node = node._children.FirstOrDefault(c => c.Name == part)
					?? throw new InvalidOperationException($"Node not found: {path} (from {Name})");
			}
			return node as T ?? throw new InvalidCastException($"{path} is a {node.GetType().Name}, not a {typeof(T).Name}");
		}

		public Node GetNode(string path) => GetNode<Node>(path);

		/// <summary>
		/// A node outside a tree is detached at once here, while Godot queues it for the end of the
		/// frame either way. Queued nodes are only detached from their parent and are never freed.
		/// </summary>
		public void QueueFree()
		{
			if (QueuedForDeletion) return;
			QueuedForDeletion = true;
			if (_tree != null) _tree.QueueDelete(this);
			else _parent?.RemoveChild(this);
		}

		public override void Dispose() => QueueFree();

		internal bool CanProcess(bool paused)
		{
			// Unlike Godot, a WhenPaused node also processes while the tree is not paused, because
			// only Disabled is excluded here.
			if (!paused) return ProcessModeOf() != ProcessModeEnum.Disabled;
			ProcessModeEnum mode = ProcessModeOf();
			return mode == ProcessModeEnum.Always || mode == ProcessModeEnum.WhenPaused;
		}

		private ProcessModeEnum ProcessModeOf()
		{
			for (Node n = this; n != null; n = n._parent)
			{
				if (n.ProcessMode != ProcessModeEnum.Inherit) return n.ProcessMode;
			}
			return ProcessModeEnum.Pausable;
		}

		internal void Collect(List<Node> into)
		{
			into.Add(this);
			foreach (Node child in _children) child.Collect(into);
		}
	}

	public class Viewport : Node
	{
		/// <summary>
		/// The fixed 1152×648 rect is Godot's default window size. Godot returns the viewport's
		/// actual visible rect.
		/// </summary>
		public Rect2 GetVisibleRect() => new(Vector2.Zero, new Vector2(1152, 648));
	}

	public class Window : Viewport { }

	/// <summary>Runs every await of the frame thread inside a frame, like Godot's main loop.</summary>
	internal sealed class FrameSynchronizationContext : SynchronizationContext
	{
		private readonly ConcurrentQueue<(SendOrPostCallback, object)> _queue = new();
		public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));
		public override void Send(SendOrPostCallback d, object state) => d(state);
		public override SynchronizationContext CreateCopy() => this;

		public void RunPosted()
		{
			int count = _queue.Count;
			for (int i = 0; i < count && _queue.TryDequeue(out var item); i++) item.Item1(item.Item2);
		}
	}

	public class SceneTree : GodotObject
	{
		/// <summary>Stand-in only: the tree that input events and frames go to.</summary>
		public static SceneTree Current { get; private set; }

		private readonly FrameSynchronizationContext _context = new();
		private readonly List<Node> _deleteQueue = new();
		private readonly List<Tween> _tweens = new();
		private PackedScene _pendingScene;

		public Window Root { get; }
		public Node CurrentScene { get; set; }
		public bool Paused { get; set; }
		/// <summary>Stand-in only: set by Quit, read by the host.</summary>
		public bool QuitRequested { get; private set; }
		/// <summary>Stand-in only: the delta of the frame being run.</summary>
		public double FrameDelta { get; private set; } = 1.0 / 60;

		public SceneTree()
		{
			Current = this;
			SynchronizationContext.SetSynchronizationContext(_context);
			Root = new Window { Name = "root" };
			Root.EnterTree(this);
		}

		/// <summary>
		/// Only a flag is set here. Godot ends the main loop.
		/// </summary>
		public void Quit(int exitCode = 0) => QuitRequested = true;

		public Tween CreateTween()
		{
			var tween = new Tween();
			_tweens.Add(tween);
			return tween;
		}

		public Error ChangeSceneToPacked(PackedScene packedScene)
		{
			_pendingScene = packedScene;
			return Error.Ok;
		}

		internal void QueueDelete(Node node) => _deleteQueue.Add(node);

		/// <summary>Stand-in only: opens a scene as the current one at once.</summary>
		public void OpenScene(PackedScene scene)
		{
			SynchronizationContext.SetSynchronizationContext(_context);
			CurrentScene = scene.Instantiate();
			Root.AddChild(CurrentScene);
		}

		/// <summary>
		/// Stand-in only: one frame. Posted continuations, tweens and animations, physics with area
		/// overlaps, _Process in tree order, then queued frees and a pending scene change.
		/// </summary>
		public void ProcessFrame(double delta)
		{
			SynchronizationContext.SetSynchronizationContext(_context);
			FrameDelta = delta;
			_context.RunPosted();

			foreach (Tween tween in _tweens.ToList()) tween.Step(delta);
			_tweens.RemoveAll(t => !t.IsRunning());

			List<Node> nodes = Nodes();
			foreach (AnimatedSprite2D sprite in nodes.OfType<AnimatedSprite2D>()) sprite.Step(delta);
			// Physics runs exactly once per frame with the frame's delta, while Godot steps
			// physics at its own fixed tick rate, zero or more times per frame.
			foreach (Node node in nodes)
			{
				if (node.IsInsideTree() && node.CanProcess(Paused)) node._PhysicsProcess(delta);
			}
			nodes = Nodes();
			List<PhysicsBody2D> bodies = nodes.OfType<PhysicsBody2D>().ToList();
			foreach (Area2D area in nodes.OfType<Area2D>())
			{
				if (area.IsInsideTree() && area.CanProcess(Paused)) area.UpdateOverlaps(bodies);
			}
			foreach (Node node in Nodes())
			{
				if (node.IsInsideTree() && node.CanProcess(Paused)) node._Process(delta);
			}

			foreach (Node node in _deleteQueue.ToList()) node.GetParent()?.RemoveChild(node);
			_deleteQueue.Clear();

			if (_pendingScene != null)
			{
				PackedScene scene = _pendingScene;
				_pendingScene = null;
				if (CurrentScene != null)
				{
					Root.RemoveChild(CurrentScene);
					CurrentScene.QueuedForDeletion = true;
				}
				OpenScene(scene);
			}
		}

		/// <summary>Stand-in only: every node in the tree, in tree order.</summary>
		public List<Node> Nodes()
		{
			var nodes = new List<Node>();
			Root.Collect(nodes);
			return nodes;
		}
	}

	public class InputEvent : RefCounted { }

	public class InputEventKey : InputEvent
	{
		public Key Keycode { get; set; }
		public bool Pressed { get; set; }
		public bool ShiftPressed { get; set; }
	}

	public enum Key
	{
		None = 0, Space = 32,
		A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Escape = 4194305, Tab = 4194306, Backspace = 4194308, Enter = 4194309,
		Left = 4194319, Up = 4194320, Right = 4194321, Down = 4194322,
	}

	public static class Input
	{
		private static readonly Dictionary<string, float> Strengths = new();

		public static void ActionPress(StringName action, float strength = 1f) => Strengths[action] = strength;
		public static void ActionRelease(StringName action) => Strengths.Remove(action);
		public static float GetActionStrength(StringName action, bool exactMatch = false) =>
			Strengths.TryGetValue(action, out float s) ? s : 0f;

		/// <summary>Calls _Input on the nodes in the tree.</summary>
		public static void ParseInputEvent(InputEvent @event)
		{
			// Every node in the tree gets the event in tree order, even when paused. Godot
			// delivers _Input in reverse tree order, stops once the event is handled, and goes on
			// to _UnhandledInput. Key events here also never change the action strengths that
			// ActionPress sets.
			foreach (Node node in SceneTree.Current.Nodes())
			{
				if (node.IsInsideTree()) node._Input(@event);
			}
		}
	}
}

namespace Godot.Collections
{
	public class Array<T> : List<T>
	{
		public Array() { }
		public Array(IEnumerable<T> items) : base(items) { }

		public void Shuffle()
		{
			var rng = new Random();
			for (int i = Count - 1; i > 0; i--)
			{
				int j = rng.Next(i + 1);
				(this[i], this[j]) = (this[j], this[i]);
			}
		}
	}
}
