using Godot;

/// <summary>
/// The camera of a character. CharacterController.SetCameraZoomMultiplier sets zoom_multiplier by
/// name, and each frame the zoom becomes the zoom the camera started with times that multiplier.
/// </summary>
public partial class CharacterCamera : Camera2D
{
	[Export] public float zoom_multiplier = 1.0f;
	private Vector2 _startZoom;

	public override void _Ready()
	{
		_startZoom = Zoom;
	}

	public override void _Process(double delta)
	{
		Zoom = _startZoom * zoom_multiplier;
	}
}
