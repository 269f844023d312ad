using Godot;

namespace Thecablepost.assets.effects;

/// <summary>
/// Attach to any node to make it disappear after DespawnTime!
/// </summary>
public partial class AutoDespawn : Node2D
{
    /// <summary>
    /// In seconds, since it is compared to accumulated frame delta.
    /// </summary>
    [Export] public double DespawnTime = 100f;
    private double _timeAlive = 0;

    public override void _Ready()
    {
    }

    public override void _Process(double delta)
    {
        _timeAlive += delta;
        // Freeing is queued, so the node finishes this frame before removal.
        if (_timeAlive > DespawnTime)
        {
            QueueFree();
        }
    }
}
