/*
 * When this node enters the scene tree, Teru's health in the shared game state is raised by 50 if
 * none is left.
 */
using Godot;
using Thecablepost.assets.common;

namespace Thecablepost.assets.areas._1_oubliette._1._6
{
    public partial class ReviveTeruIfDead : Node2D
    {
        public override void _Ready()
        {
            CharacterState characterState = GameState.Instance.TeruState;
            // Both zero and negative health pass this check.
            if (!(characterState.GetHealth() > 0))
            {
                characterState.AddHealth(50);
            }
        }
    }
}
