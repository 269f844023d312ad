// Stand-in for the Godot engine's C# API: plain value types (vectors, colours, rectangles, maths, GD).
using System;

namespace Godot
{
	public struct Vector2 : IEquatable<Vector2>
	{
		public float X, Y;
		public Vector2(float x, float y) { X = x; Y = y; }
		public static Vector2 Zero => new(0, 0);
		public static Vector2 One => new(1, 1);
		public static Vector2 Up => new(0, -1);
		public static Vector2 Down => new(0, 1);
		public static Vector2 Left => new(-1, 0);
		public static Vector2 Right => new(1, 0);
		public float Length() => MathF.Sqrt(X * X + Y * Y);
		public float LengthSquared() => X * X + Y * Y;
		public Vector2 Normalized() { float l = Length(); return l == 0 ? Zero : new(X / l, Y / l); }
		public float DistanceTo(Vector2 to) => (to - this).Length();
		public Vector2 LimitLength(float length = 1f) { float l = Length(); return l > length ? this * (length / l) : this; }
		public Vector2 Lerp(Vector2 to, float weight) => this + (to - this) * weight;
		public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.X - b.X, a.Y - b.Y);
		public static Vector2 operator -(Vector2 a) => new(-a.X, -a.Y);
		public static Vector2 operator *(Vector2 a, float s) => new(a.X * s, a.Y * s);
		public static Vector2 operator *(float s, Vector2 a) => new(a.X * s, a.Y * s);
		public static Vector2 operator *(Vector2 a, Vector2 b) => new(a.X * b.X, a.Y * b.Y);
		public static Vector2 operator /(Vector2 a, float s) => new(a.X / s, a.Y / s);
		public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;
		public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
		public static implicit operator Vector2(Vector2I v) => new(v.X, v.Y);
		public bool Equals(Vector2 other) => this == other;
		public override bool Equals(object obj) => obj is Vector2 v && this == v;
		public override int GetHashCode() => HashCode.Combine(X, Y);
		public override string ToString() => $"({X}, {Y})";
	}

	public struct Vector2I : IEquatable<Vector2I>
	{
		public int X, Y;
		public Vector2I(int x, int y) { X = x; Y = y; }
		public static bool operator ==(Vector2I a, Vector2I b) => a.X == b.X && a.Y == b.Y;
		public static bool operator !=(Vector2I a, Vector2I b) => !(a == b);
		public bool Equals(Vector2I other) => this == other;
		public override bool Equals(object obj) => obj is Vector2I v && this == v;
		public override int GetHashCode() => HashCode.Combine(X, Y);
		public override string ToString() => $"({X}, {Y})";
	}

	public struct Rect2
	{
		public Vector2 Position, Size;
		public Rect2(Vector2 position, Vector2 size) { Position = position; Size = size; }
	}

	/// <summary>Only the origin is kept: rotation and scale are not composed.</summary>
	public struct Transform2D
	{
		public Vector2 Origin;
		public Transform2D(float rotation, Vector2 origin) { Origin = origin; }
	}

	public struct Color : IEquatable<Color>
	{
		public float R, G, B, A;
		public Color(float r, float g, float b, float a = 1f) { R = r; G = g; B = b; A = a; }
		public Color(Color c, float a) { R = c.R; G = c.G; B = c.B; A = a; }
		/// <summary>
		/// Only six- and eight-digit hex codes parse in this stub, with or without the leading #.
		/// Godot's Color.FromHtml also accepts the three- and four-digit short forms, which here
		/// make Substring throw ArgumentOutOfRangeException.
		/// </summary>
		public static Color FromHtml(string rgba)
		{
			string h = rgba.TrimStart('#');
			float Part(int i) => Convert.ToInt32(h.Substring(i * 2, 2), 16) / 255f;
			return new Color(Part(0), Part(1), Part(2), h.Length >= 8 ? Part(3) : 1f);
		}
		public Color Lerp(Color to, float w) => new(R + (to.R - R) * w, G + (to.G - G) * w, B + (to.B - B) * w, A + (to.A - A) * w);
		public static bool operator ==(Color a, Color b) => a.Equals(b);
		public static bool operator !=(Color a, Color b) => !a.Equals(b);
		public bool Equals(Color o) => R == o.R && G == o.G && B == o.B && A == o.A;
		public override bool Equals(object obj) => obj is Color c && Equals(c);
		public override int GetHashCode() => HashCode.Combine(R, G, B, A);
		public override string ToString() => $"({R}, {G}, {B}, {A})";
	}

	public static class Colors
	{
		public static Color White => new(1, 1, 1);
		public static Color Black => new(0, 0, 0);
	}

	public static class Mathf
	{
		public const float Pi = MathF.PI;
		public static float Abs(float s) => Math.Abs(s);
		public static double Abs(double s) => Math.Abs(s);
		public static int Clamp(int v, int min, int max) => Math.Clamp(v, min, max);
		public static float Clamp(float v, float min, float max) => Math.Clamp(v, min, max);
		public static double Clamp(double v, double min, double max) => Math.Clamp(v, min, max);
		public static float Lerp(float from, float to, float w) => from + (to - from) * w;
		public static double Lerp(double from, double to, double w) => from + (to - from) * w;
		public static float Min(float a, float b) => Math.Min(a, b);
		public static float Max(float a, float b) => Math.Max(a, b);
		public static double Sin(double s) => Math.Sin(s);
		public static int FloorToInt(double s) => (int)Math.Floor(s);
		public static float LinearToDb(float linear) => MathF.Log(linear) * 8.6858896380650365530225783783321f;
	}

	public static class GD
	{
		private static readonly Random Rng = new();
		public static void Print(params object[] what) => Console.WriteLine(string.Concat(what));
		public static void PrintErr(params object[] what) => Console.Error.WriteLine(string.Concat(what));
		public static int RandRange(int from, int to) => Rng.Next(from, to + 1);
		public static double RandRange(double from, double to) => from + Rng.NextDouble() * (to - from);
		public static float Randf() => (float)Rng.NextDouble();
		public static T Load<T>(string path) where T : class => ResourceLoader.Load<T>(path);
	}
}
