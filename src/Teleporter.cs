/*
 * Moves a character that enters the area to the NextTp node's position and hides the jump behind a
 * full-screen fade. Input is locked, the screen fades to black, the character is moved and
 * optionally turned, and then the screen fades back and input returns.
 */
using Godot;
using Thecablepost.assets.characters;

public partial class Teleporter : Area2D
{
	[Export]
	public Node2D NextTp = null;
	public float FadeTime = 0.50f;
	[Export]
	public Vector2 FacingDirection;
	
	public override void _Ready()
	{
		BodyEntered += OnBodyEntered;
	}

	public override void _Process(double delta)
	{
	}

	public async void OnBodyEntered(Node2D body)
	{
		if (Input.GetActionStrength("Debug_NoClip") > 0) return;
		if (NextTp == null)
		{
			GD.Print("NextTp not set on Teleporter, set in inspector");
			return;
		}
		
		// Only characters in Player or PlayerLeftRight mode teleport. The mode is saved so that
		// the same variant comes back afterwards.
		if (body is CharacterController characterController && (characterController.InputMode == CharacterInputMode.Player || characterController.InputMode == CharacterInputMode.PlayerLeftRight))
		{
			var inputModeBefore = characterController.InputMode;
			characterController.InputMode = CharacterInputMode.Locked;
			
			var fadeOutCanvasScene = GD.Load<PackedScene>("res://assets/common/teleporter/FadeoutCanvas.tscn");
			var fadeOutCanvas = fadeOutCanvasScene.Instantiate<FadeOutCanvas>();
			GetTree().Root.AddChild(fadeOutCanvas);
			
			// FadeOut and FadeIn halve the time they are given, so a FadeTime of 0.5 gives two
			// tweens of 0.25 seconds each.
			await fadeOutCanvas.FadeOut(FadeTime);
			
			characterController.GlobalPosition = NextTp.GlobalPosition;
			// A zero FacingDirection keeps the current facing.
			if (FacingDirection.X != 0 || FacingDirection.Y != 0)
			{
				characterController.LookTo(FacingDirection);
			}
			
			await fadeOutCanvas.FadeIn(FadeTime);
			
			characterController.InputMode = inputModeBefore;
			
			fadeOutCanvas.QueueFree();
		}
	}
}
