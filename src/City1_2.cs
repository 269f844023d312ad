/*
 * Each frame, the camera's zoom and position follow how close the player is to a trigger marker,
 * blending from a fixed-X, Y-clamped follow view toward a second marker.
 */
using Godot;

public partial class City1_2 : Node
{
	[Export] private Camera2D _camera2D;
	[Export] private CharacterController _player;
	[Export] private Marker2D _zoomTriggerMarker;
	[Export] private Marker2D _zoomedPositionMarker;

	//positioning constants
	[Export] private float _minY = -1000.0f;
	[Export] private float _maxY = 1000.0f;
	[Export] private float _defaultX = 0.0f;

	[Export] private float _zoomStartDistance = 200.0f;
	[Export] private float _defaultZoom = 1.0f;
	[Export] private float _zoomedInZoom = 2.0f;
	
	public override void _Process(double delta)
	{
		float distance = _player.GlobalPosition.DistanceTo(_zoomTriggerMarker.GlobalPosition);

		// The ratio is 0 at or beyond _zoomStartDistance and 1 at the trigger. For example, a
		// distance of 50 with 200 gives 0.75, so the zoom is 1.75.
		float zoomRatio = Mathf.Clamp(1f - (distance / _zoomStartDistance), 0f, 1f);

		float zoom = Mathf.Lerp(_defaultZoom, _zoomedInZoom, zoomRatio);
		_camera2D.Zoom = new Vector2(zoom, zoom);

		// X stays fixed, and Y follows the player only within _minY to _maxY.
		Vector2 defaultPosition = new Vector2(_defaultX, Mathf.Clamp(_player.GlobalPosition.Y, _minY, _maxY));
		_camera2D.GlobalPosition = defaultPosition.Lerp(_zoomedPositionMarker.GlobalPosition, zoomRatio);
	}
}
