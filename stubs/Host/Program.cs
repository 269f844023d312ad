// Stand-in for the Godot engine's main loop: registers the scenes loaded by path, adds the buses of
// default_bus_layout.tres, opens the main scene and runs 60 frames a second. Each line on standard
// input names an action, pressed for one frame and released after. Prints the current scene's
// path when it changes, and the text of each visible label when it changes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Godot;

public static class Program
{
	private const int FramesBetweenLines = 10;

	public static void Main()
	{
		Scenes.RegisterAll();
		AddBuses();

		var lines = new BlockingCollection<string>();
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null) lines.Add(line.Trim());
			lines.CompleteAdding();
		}) { IsBackground = true }.Start();

		var tree = new SceneTree();
		tree.OpenScene(GD.Load<PackedScene>(Scenes.MainMenu));

		var shown = new Dictionary<Node, string>();
		string scenePath = null;
		string pressed = null;
		int framesToNextLine = FramesBetweenLines;
		int framesAfterInput = 0;
		var clock = Stopwatch.StartNew();
		for (long frame = 0; !tree.QuitRequested && framesAfterInput < 60; frame++)
		{
			if (pressed != null)
			{
				Input.ActionRelease(pressed);
				pressed = null;
			}
			if (--framesToNextLine <= 0 && lines.TryTake(out string action))
			{
				if (action.Length > 0) Input.ActionPress(pressed = action);
				framesToNextLine = FramesBetweenLines;
			}
			if (lines.IsCompleted) framesAfterInput++;

			tree.ProcessFrame(1.0 / 60);

			if (tree.CurrentScene?.SceneFilePath != scenePath)
			{
				scenePath = tree.CurrentScene?.SceneFilePath;
				Console.WriteLine("[scene] " + scenePath);
			}
			foreach (Node node in tree.Nodes())
			{
				string text = node switch
				{
					Label l when l.IsVisibleInTree() => l.Text,
					RichTextLabel r when r.IsVisibleInTree() => r.Text,
					_ => null,
				};
				if (text != null && (!shown.TryGetValue(node, out string before) || before != text)) Console.WriteLine($"[{node.Name}] {text}");
				shown[node] = text;
			}

			double wait = (frame + 1) / 60.0 - clock.Elapsed.TotalSeconds;
			if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
		}
		Console.WriteLine(tree.QuitRequested ? "[quit]" : "[input ended]");
	}

	/// <summary>Adds the buses of default_bus_layout.tres that are not there yet.</summary>
	public static void AddBuses()
	{
		foreach (string bus in new[] { "Music", "SFX", "Dialog" })
		{
			if (AudioServer.GetBusIndex(bus) != -1) continue;
			AudioServer.AddBus();
			AudioServer.SetBusName(AudioServer.BusCount - 1, bus);
		}
	}
}
