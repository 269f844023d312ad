/*
 * Moves the train vertically at Speed each frame, jumping back to _startY once it passes _endY
 * unless _startY is zero. Its sound starts near _toDamage and stops only beyond 2000 units, so it
 * does not toggle at a single edge. Contact by _toDamage damages it and possibly a second
 * character.
 */
using System;
using Godot;
using Thecablepost.assets.common;

namespace Thecablepost.assets.areas._1_oubliette._1._6.train
{
public partial class Train : Node2D
{
	[Export] private float _startY;
	[Export] private float _endY;
	[Export] public float Speed;
	[Export] private CharacterController _toDamage;
	[Export] private CharacterController _toDamageHalf;
	[Export] private AudioStreamPlayer2D _sfx;
	[Export] private bool _playSfx = true;
	private Random _random = new Random();
	[Export] private AudioStreamPlayer _hitSfx;
	[Export] private Node2D _light1;
	[Export] private Node2D _light2;
	[Export] private Node2D _light3;
	public override void _Ready() { }

	public override void _Process(double delta)
	{
		GlobalPosition += new Vector2(0, Speed * (float)delta);

		if (
			_startY != 0 &&
			(
				(Speed > 0 && GlobalPosition.Y >= _endY) ||
				(Speed < 0 && GlobalPosition.Y <= _endY)
			)
		) GlobalPosition = new Vector2(GlobalPosition.X, _startY);

		if (_sfx is not null && _toDamage is not null)
		{
			if (_sfx.Playing && GlobalPosition.DistanceTo(_toDamage.GlobalPosition) > 2000)
				_sfx.Stop();

			if (!_sfx.Playing && GlobalPosition.DistanceTo(_toDamage.GlobalPosition) < 900 && _playSfx)
			{
				// Pitch is random in 0.8 to 1.2; for example, NextDouble 0.5 gives 1.0.
				_sfx.PitchScale = 0.8f + ((float)_random.NextDouble() * 0.4f);
				_sfx.Play();
			}
		}
	}

	private void OnArea2dBodyEntered(Node2D other)
	{
		if (other != _toDamage) return;
		// SubtractHealth returns whether the character died; a death goes straight to the death
		// screen and skips the hit sound and the second character's damage.
		var isDead = GameState.Instance.GetCharacterState(_toDamage.Character).SubtractHealth(50);
		if (isDead)
		{
			TheCablePostUtils.GoDeathScreen(this);
			return;
		}

		_hitSfx?.Play();
		if (_toDamageHalf is not null)
			GameState.Instance.GetCharacterState(_toDamageHalf.Character).SubtractHealth(25); // No more than 75 in total, biased towards Cable
	}

	/// <summary>
	/// All three lights must be set, or this throws.
	/// </summary>
	public void TurnOffLights()
	{
		_light1.Visible = false;
		_light2.Visible = false;
		_light3.Visible = false;
	}
}
}
