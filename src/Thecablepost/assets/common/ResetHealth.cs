using Godot;

namespace Thecablepost.assets.common
{
	// Resets the player's health when entering a new area/scene
	public partial class ResetHealth : Node2D
	{
		/// <summary>
		/// Runs every time a scene containing this node loads, so each area entry restores health.
		/// </summary>
		public override void _Ready()
		{
			GameState.Instance.ResetHealth();
		}
	}
}
