/*
 * Makes a self-extending column of pylons that topple when a train passes. Ten frames in, each
 * pylon stores its Y and, while above _minSpawnY, spawns the next one _spacing away with the same
 * train. Once hit, it tilts toward horizontal and arcs sideways until it is back below that Y.
 */
using Godot;

namespace Thecablepost.assets.areas._1_oubliette._1._6.pylon
{
public partial class Pylon : Node2D
{
	[Export] private bool _directionRight;
	[Export] private Node2D _sidewaysTrain = null;
	[Export] private float _spacing = -160;
	[Export] private float _minSpawnY = -2000;
	[Export] private string _pylonScene = "";
	
	/// <summary>
	/// Setting this to -1 stops the count, so the spawn step runs only once.
	/// </summary>
	private int _doneFirstFrames = 0;
	private bool _hit = false;
	private bool _landed = false;
	private float _yVel = -400;
	private PackedScene _packedScene = null;
	private float _startY = 0;
	
	public override void _Ready()
	{

		_packedScene = GD.Load<PackedScene>(_pylonScene);
	}

	public override void _Process(double delta)
	{
		// Spawn the next pylon
		if (_doneFirstFrames >= 0) _doneFirstFrames++;
		if (_doneFirstFrames == 10)
		{
			if (_packedScene is not null)
			{
				_startY = GlobalPosition.Y;
				_doneFirstFrames = -1;
				// With the defaults, a pylon at Y 0 spawns ones at -160, -320 and so on; the one
				// at -1920 spawns a last one at -2080.
				if (GlobalPosition.Y > _minSpawnY)
				{
					var pylon = _packedScene.Instantiate<Pylon>();
					pylon._sidewaysTrain = _sidewaysTrain;
					GetParent().AddChild(pylon);
					pylon.GlobalPosition = new Vector2(GlobalPosition.X, GlobalPosition.Y + _spacing);
					GD.Print("Spawned another pylon");

				}
			}
		}
		
		if (_sidewaysTrain is null) {
			GD.Print("[Pylon] Sideways train not set");
			return;
		}
		// Y grows downward, so this fires when the train is less than 25 below the pylon; _hit is
		// never cleared.
		if (_sidewaysTrain.GlobalPosition.Y < GlobalPosition.Y + 25 ) {
			_hit = true;
		}
		if (_hit)
		{
			if (_directionRight && GlobalRotation < Mathf.Pi / 2)
				GlobalRotation += 1.2f * (float)delta;
			if (!_directionRight && GlobalRotation > -Mathf.Pi / 2)
				GlobalRotation -= 1.2f * (float)delta;
		}
		if (!_hit || _landed) {
			return;
		}
		// Drifts 400 per second sideways. _yVel starts at -400 and grows by 600 per second, so the
		// pylon rises first and lands when back below its spawn Y.
		GlobalPosition = new Vector2(GlobalPosition.X + (_directionRight ? 400 : -400) * (float)delta, GlobalPosition.Y + _yVel * (float)delta);
		_yVel += 600f * (float)delta;

		if (GlobalPosition.Y > _startY) {
			_landed = true;
		}


	}
}
}
