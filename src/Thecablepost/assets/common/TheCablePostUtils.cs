/*
 * Static helpers for delays, number mapping, distance and scene changes. Sleep and WaitFor wait by
 * polling with Task.Delay. The SwapScene overloads record the current scene path in GameState, add
 * a SwapSceneApi node to the root and start its swap without awaiting it. GoDeathScreen and
 * GoMainMenu are fixed-path shortcuts to SwapScene.
 */
using System;
using System.Threading.Tasks;
using Godot;

namespace Thecablepost.assets.common;

public static class TheCablePostUtils
{

	/// <summary>
	/// Wait given miliseconds. If Debug_Skip is pressed, end the wait early.
	/// </summary>
	public async static Task Sleep(int millisecs) {
		// Debug_Skip is read once when the wait starts; pressing it later does not shorten a wait
		// already running.
		if (Input.GetActionStrength("Debug_Skip") > 0.0f) {
			await Task.Delay(1);
		}
		else {
			await Task.Delay(millisecs);
		}
	}

    public static double MapRange(double value, double oldMin, double oldMax, double newMin, double newMax)
    {
        // Linear mapping, e.g. 5 from 0..10 to 100..200 gives 5*100/10+100 = 150; values outside
        // the old range extrapolate, and oldMin equal to oldMax divides by zero.
        return (value - oldMin) * (newMax - newMin) / (oldMax - oldMin) + newMin;
    }

	/// <summary>
	/// ManhattanDistance is the sum of the absolute horizontal and vertical distance between two points.
	/// </summary>
	public static float ManhattanDistance(Vector2 a, Vector2 b)
	{
		return Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y);
	}

	public static async Task WaitFor(Func<bool> func)
	{
		// Checks func, then waits 1 ms through Sleep before checking again, until it returns true.
		while (!func())
		{
			await Sleep(1);
		}
	}

    public static void SwapScene(Node nodeInCurrentScene, PackedScene targetScene)
    {
		GameState.Instance.PreviousScenePath = nodeInCurrentScene.GetTree().CurrentScene.SceneFilePath;
    
        SwapSceneApi swapSceneApi = new SwapSceneApi();
        swapSceneApi.TargetScene = targetScene;
        // The root keeps the node alive through the scene change it triggers.
        nodeInCurrentScene.GetTree().Root.AddChild(swapSceneApi);
        // The task is discarded, so the caller returns before the swap finishes.
        _ = swapSceneApi.TriggerSwap();
    }
	public static void SwapScene(Node nodeInCurrentScene, string targetScenePath)
    {
		GameState.Instance.PreviousScenePath = nodeInCurrentScene.GetTree().CurrentScene.SceneFilePath;

        SwapSceneApi swapSceneApi = new SwapSceneApi();
        swapSceneApi.TargetScenePath = targetScenePath;
        nodeInCurrentScene.GetTree().Root.AddChild(swapSceneApi);
        _ = swapSceneApi.TriggerSwap();
    }

	public static void GoDeathScreen(Node nodeInCurrentScene) {
		SwapScene(nodeInCurrentScene, "res://assets/common/death/DeathScreen.tscn");
	}

	public static void GoMainMenu(Node nodeInCurrentScene) {
		SwapScene(nodeInCurrentScene, "res://assets/areas/0_main_menu/0.1_main_menu.tscn");
	}
}
