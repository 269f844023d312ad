/*
 * Exposes the player name from the game state to other nodes, but updates it only when
 * FetchGameStateInstance is called.
 */
using Godot;

namespace Thecablepost.assets.common.gd_game_state_access;

public partial class GdGameStateAccess : Node
{
    public string PlayerName = "Unknown";
	public override void _Ready()
	{

	}

	public override void _Process(double delta)
	{
	}

	public void FetchGameStateInstance()
	{
		PlayerName = GameState.Instance.PlayerName;
	}
	
}
