/*
 * A short-lived debris sprite that fades out over three seconds and, while it holds an Anten
 * reference, spins and falls along a jittered arc. _Ready picks a random launch speed and spin,
 * and _Process fades, frees and moves it.
 */
using Godot;
using System;
using Thecablepost.assets.characters;
using Thecablepost.assets.common;

public partial class TrashBagLandEffect : Node2D
{
    [Export]
    public Sprite2D Sprite;
    public CharacterController Anten = null;
    public double Lifetime = 0;
    public bool Direction = false;

    private float _yVel = -50;
    private float _xVel = 0;
    private readonly Random _random = new();

    public override void _Ready()
    {
        // Horizontal speed lands in 10 to 50 and upward speed in 50 to 100, where negative Y is
        // up. Spin direction and horizontal sign are each a separate coin flip.
        _xVel = (float)(_random.NextDouble() * 40 + 10);
        _yVel = -(float)(_random.NextDouble() * 50 + 50);
        if (_random.NextDouble() > 0.5)
        {
            Direction = true;
        }
        if (_random.NextDouble() > 0.5)
        {
            _xVel *= -1;
        }
    }

    public override void _Process(double delta)
    {
        Lifetime += delta;
        // Fade to 0 alpha over 3 seconds, then free
        if (Lifetime <= 3)
        {
            // Alpha follows Lifetime linearly, e.g. 1.5 gives 0.5. This check runs before any
            // motion, so the frame that frees the node moves nothing.
            Sprite.Modulate = new Color(Sprite.Modulate, (float)Mathf.Lerp(1, 0, Lifetime / 3));
        }
        else
        {
            QueueFree();
            return;
        }
        
        // Without Anten the effect only fades in place.
        if (Anten == null)
            return;

        // Rotate alternatively left or right
        if (Direction)
        {
            GlobalRotation += 1.2f * (float)delta;
        }
        else
        {
            GlobalRotation -= 1.2f * (float)delta;
        }
            
        GlobalPosition = new Vector2(GlobalPosition.X + (_xVel * (float)delta), GlobalPosition.Y + (_yVel * (float)delta));

        // Gravity adds 16 per second, plus a random 0 to 0.5 each frame that is not scaled by
        // delta. At 60 fps that is about 0.27 plus the jitter per frame.
        _yVel += 16.0f * (float)delta + ((float)_random.NextDouble() / 2);
    }
}
