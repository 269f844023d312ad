using System.Threading.Tasks;
using Godot;
using Thecablepost.assets.characters;
using Thecablepost.assets.common;

public partial class SwapScene : Area2D
{
	[Export]
	public PackedScene TargetScene = null;
	[Export]
	public string TargetScenePath = "";
	// Called when the node enters the scene tree for the first time.

	public override void _Ready()
	{
		BodyEntered += OnBodyEntered;
	}

	// Called every frame. 'delta' is the elapsed time since the previous frame.
	public override void _Process(double delta)
	{

	}

	/// <summary>
	/// async void because it is an event handler; exceptions from TriggerSwap are not observable by
	/// the caller.
	/// </summary>
	public async void OnBodyEntered(Node2D body)
	{
		if (body is CharacterController controller)
		{
			// Input is locked before the swap so the player cannot walk back out while the scene
			// changes.
			controller.InputMode = CharacterInputMode.Locked;
			await TriggerSwap();
		}
	}

	public virtual async Task TriggerSwap()
	{
		// A PackedScene, when set, wins over the path; the path is used only when TargetScene is
		// null.
		if (TargetScene is not null) TheCablePostUtils.SwapScene(this, TargetScene);
		else TheCablePostUtils.SwapScene(this, TargetScenePath);
	}
	
}
