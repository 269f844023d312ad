using Godot;

namespace Thecablepost.assets.common
{
	// Positions the player at their proper entry point based on where they came from
	public partial class SceneEntryPositioner : Node
	{
		[Export]
		public CharacterController Player;

		[Export]
		public string[] SourceScenePaths = new string[] { };

		[Export]
		public Marker2D[] EntryMarkers = new Marker2D[] { };

		public override void _Ready()
		{
			// Skip if elevator transition is pending (elevator will spawn player at destination)
			if (!string.IsNullOrEmpty(GameState.Instance.PendingElevatorId))
			{
				return;
			}

			// An empty previous path means no prior scene, so the default spawn stands.
			string previousScene = GameState.Instance.PreviousScenePath;
			if (string.IsNullOrEmpty(previousScene))
			{
				return;
			}

			// Find matching entry marker
			for (int i = 0; i < SourceScenePaths.Length && i < EntryMarkers.Length; i++)
			{
				// First match wins; null markers are skipped so the player keeps the scene's
				// default spawn.
				if (SourceScenePaths[i] == previousScene && EntryMarkers[i] != null)
				{
					Player.GlobalPosition = EntryMarkers[i].GlobalPosition;
					break;
				}
			}
		}
	}
}
