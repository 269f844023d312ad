/*
 * Animates one piece of trash dropping onto a spot: the sprite descends from high above while its
 * shadow grows, and on landing it leaves a smoke puff, frees itself and may damage a nearby
 * character. The spawner fills in both character references and itself before adding the node, and
 * every piece of trash reads and resets the spawner's shared InvulnerabilityTime, so they share
 * one hit cooldown.
 */
using Godot;
using System;
using Thecablepost.assets.characters;
using Thecablepost.assets.common;

public partial class FallingTrash : Node2D
{
    [Export] private Sprite2D _trashSprite;
    [Export] private Sprite2D _shadowSprite;
    [Export] private PackedScene _smokePoofScene;

    public CharacterController Teru;
    public CharacterController Anten;
    public FallingTrashSpawner FallingTrashSpawner;
    private float _startingFallHeight = 800;
    /// <summary>
    /// The trash sprite's authored Y, read in _Ready; landing happens once the sprite has fallen
    /// back to this offset.
    /// </summary>
    private float _endingFallHeight;

    /// <summary>
    /// Counts down from 800 at 100 units per second and goes negative before landing.
    /// </summary>
    private double _fallHeight;
    private float _shadowScaleMultiplier;
    private bool _rotationDirection;

    public override void _Ready()
    {
        _fallHeight = _startingFallHeight;
        // The parity of the floored X picks the spin, e.g. X 13.7 floors to 13, which is odd, so
        // Rotation decreases.
        _rotationDirection = Math.Floor(Position.X) % 2 == 0;
        _shadowScaleMultiplier = _shadowSprite.Scale.X;
        _endingFallHeight = _trashSprite.Position.Y;

        // Both values are overwritten by the first _Process, so this only hides the sprites until
        // then.
        _trashSprite.Position = new Vector2(0, -1000);
        _shadowSprite.Scale = new Vector2(0, 0);
    }

    public override void _Process(double delta)
    {
        _fallHeight -= 100 * delta;

        // With an authored Y of 8, landing comes at a height of -8, with the sprite back at Y 8,
        // after (800+8)/100 = 8.08 seconds.
        if (_fallHeight <= -_endingFallHeight)
        {
            Node2D poof = _smokePoofScene.Instantiate<Node2D>();
            poof.GlobalPosition = _shadowSprite.GlobalPosition;
            // The puff is parented to the spawner, so it outlives the QueueFree below.
            FallingTrashSpawner.AddChild(poof);
            // QueueFree defers deletion to the end of the frame, so the checks and sprite updates
            // below still run.
            QueueFree();

            // While Teru has health only Teru can be hit, and Anten is checked only after that.
            if (GameState.Instance.TeruState.GetHealth() > 0)
            {
                if (FallingTrashSpawner.InvulnerabilityTime <= 0 && GlobalPosition.DistanceTo(Teru.GlobalPosition) < 12)
                {
                    FallingTrashSpawner.InvulnerabilityTime = 1;
                    FallingTrashSpawner.HitSfx?.Play();
                    // A true result hands control to Anten, and Teru then follows Anten while the
                    // two swap collision layers and masks.
                    if (GameState.Instance.TeruState.SubtractHealth(20))
                    {
                        Anten.SwapFrom(Teru);

                        Teru.PathingTarget = Anten;
                        Teru.InputMode = CharacterInputMode.ContinuousPathfind;
                        Teru.CanGetCloseTo = true;
                        Anten.CanGetCloseTo = false;

                        (Anten.CollisionLayer, Teru.CollisionLayer) = (Teru.CollisionLayer, Anten.CollisionLayer);
                        (Anten.CollisionMask, Teru.CollisionMask) = (Teru.CollisionMask, Anten.CollisionMask);
                    }

                    // Anten loses 10 on every hit to Teru, swap or not.
                    GameState.Instance.AntenState.SubtractHealth(10);
                }
            }
            else if (FallingTrashSpawner.InvulnerabilityTime <= 0 &&
                     GameState.Instance.AntenState.GetHealth() > 0 &&
                     GlobalPosition.DistanceTo(Anten.GlobalPosition) < 12)
            {
                FallingTrashSpawner.InvulnerabilityTime = 1;
                FallingTrashSpawner.HitSfx?.Play();
                if (GameState.Instance.AntenState.SubtractHealth(100))
                {
                    TheCablePostUtils.GoDeathScreen(this);
                }
            }
        }

        _trashSprite.Position = new Vector2(0, -(float)_fallHeight);
        if (_rotationDirection)
            _trashSprite.Rotation += 0.25f * (float)delta;
        else
            _trashSprite.Rotation -= 0.25f * (float)delta;

        // The shadow grows from 0 at height 800 to its full authored scale at height 0, and
        // slightly past it below that, e.g. height -8 gives 808/800 of it.
        float shadowScale = (_startingFallHeight - (float) _fallHeight) / _startingFallHeight * _shadowScaleMultiplier;
        _shadowSprite.Scale = new Vector2(shadowScale, shadowScale);
    }

}
