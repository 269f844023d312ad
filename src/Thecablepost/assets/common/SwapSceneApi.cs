/*
 * Fades out, then swaps scene: TriggerSwap adds a fade canvas to the root and awaits its fade
 * before setting a flag that _Process polls to switch scenes.
 */
using System;
using System.Threading.Tasks;
using Godot;

namespace Thecablepost.assets.common;

public partial class SwapSceneApi : Node2D
{
	public static float FadeTime = 0.5f;
	[Export]
	public PackedScene TargetScene = null;

	[Export]
	public string TargetScenePath = "";

	private bool _timeToSwap = false;

	public override void _Process(double delta)
	{
		if (_timeToSwap)
		{

			// A non-empty path overrides the inspector-assigned scene.
			if (!string.IsNullOrEmpty(TargetScenePath))
			{
				TargetScene = GD.Load<PackedScene>(TargetScenePath);
			}
			// Without a scene the flag stays set, so this prints every frame.
			if (TargetScene == null)
			{
				GD.Print("Cannot swap to scene as is null, need to be set in inspector");
			}
			else
			{
				GD.Print("Swapping to scene: " + TargetScene.ResourceName);
				GetTree().ChangeSceneToPacked(TargetScene);
				_timeToSwap = false;
				QueueFree();
			}
		}
	}

	public async Task TriggerSwap()
	{
		PackedScene fadeOutCanvasScene =
			GD.Load<PackedScene>("res://assets/common/teleporter/FadeoutCanvas.tscn");
		FadeOutCanvas fadeOutCanvas = fadeOutCanvasScene.Instantiate<FadeOutCanvas>();
		// Parented to the root rather than this node, so it survives the scene change.
		GetTree().Root.AddChild(fadeOutCanvas);
		await fadeOutCanvas.FadeOut(FadeTime);
		fadeOutCanvas.FadeInIn = 1.5;
		_timeToSwap = true;
	}
}
