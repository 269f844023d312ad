/*
 * Finds its child CollisionShape2D once in _Ready and exposes it through GetCollisionShape.
 */
using Godot;

namespace Thecablepost.assets.areas._1_oubliette._1._4.assets;

public partial class Hole : Node2D
{
    /// <summary>
    /// This stays null until _Ready runs.
    /// </summary>
    private CollisionShape2D _collision = null;

    public override void _Ready()
    {
        _collision = GetNode<CollisionShape2D>("CollisionShape2D");
    }

    public CollisionShape2D GetCollisionShape()
    {
        return _collision;
    }
}
