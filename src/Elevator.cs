using System.Threading.Tasks;
using Godot;
using Thecablepost.assets.characters;
using Thecablepost.assets.common;
using Thecablepost.assets.common.interactable;

public partial class Elevator : InteractableCs
{
    [Export]
    public string ElevatorId = "";
    
    [Export(PropertyHint.File, "*.tscn")]
    public string TargetScenePath = "";
    
    [Export]
    public string TargetElevatorId = "";
    
    [Export(PropertyHint.File, "*.tscn")]
    public string TransitionScenePath = "";
    
    [Export]
    public float DoorAnimationDelay = 0.15f;
    
    [Export]
    private Marker2D _insideMarker;
    
    [Export]
    private Marker2D _exitMarker;
    
    [Export]
    private Sprite2D _sprite;
    
    [Export]
    private Texture2D[] _spriteTextures;
    
    private bool _isAnimating = false;
    private bool _hasProcessedArrival = false;
    
    public override void _Ready()
    {
        SetupInteractable();
        CheckForArrival();
    }
    
    public override void _Process(double delta)
    {
        // While animating, or while this elevator is the arrival target, interaction is ignored so
        // the enter sequence cannot start twice.
        if (_isAnimating || _hasProcessedArrival)
        {
            return;
        }
        
        CharacterController player = ProcessInteractable();
        if (player is not null)
        {
            
            // Not awaited; _isAnimating is set synchronously at the start of HandleEnterElevator,
            // so later frames already skip.
            HandleEnterElevator(player);

        }
    }
    
    private async void CheckForArrival()
    {
        // An elevator without an id can never be an arrival target.
        if (string.IsNullOrEmpty(ElevatorId)) {return;}
        if (GameState.Instance.PendingElevatorId != ElevatorId)
        {
            return;
        }
        
        // This elevator is the arrival target
        _hasProcessedArrival = true;
        // Set before the delay so the player cannot trigger this elevator while it is about to
        // play the exit sequence.
        CanTrigger = false;
        
        // Wait briefly for the scene to fully load
        await Task.Delay(100);
        
        CharacterController player = FindPlayer();
        if (player is null)
        {
            GD.PrintErr("Elevator arrival: Could not find player");
            // Cleared so a later scene does not treat a stale id as a pending arrival.
            GameState.Instance.PendingElevatorId = null;
            return;
        }
        
        await HandleExitElevator(player);
    }
    
    private async Task HandleEnterElevator(CharacterController player)
    {

        _isAnimating = true;
        
        // The exit sequence in the target elevator restores input to Player.
        player.InputMode = CharacterInputMode.Locked;
        
        // Open doors
        await AnimateDoors(open: true);
        
        // Walk player inside
        await player.PathfindTo(_insideMarker, 5000, epsilon: 2, forceWalk: false, shouldLookHorizontal:true);
        // Facing up, into the elevator, before the doors close.
        player.LookTo(Vector2.Up);
        
        // Set pending arrival for target
        GameState.Instance.PendingElevatorId = TargetElevatorId;
        
        // Close doors
        await AnimateDoors(open: false);
        
        // Transition to target scene (via transition if configured)
        if (!string.IsNullOrEmpty(TransitionScenePath))
        {
            // Store final destination before going through transition
            GameState.Instance.PendingElevatorTargetScenePath = TargetScenePath;
            // The transition scene reads PendingElevatorTargetScenePath and swaps on via
            // ElevatorTransition.Complete; the pending id stays set for the final scene.
            TheCablePostUtils.SwapScene(this, TransitionScenePath);
        }
        else
        {
            TheCablePostUtils.SwapScene(this, TargetScenePath);
        }
    }
    
    private async Task HandleExitElevator(CharacterController player)
    {
        _isAnimating = true;
        
        // Teleport player to inside position
        player.GlobalPosition = _insideMarker.GlobalPosition;
        // Locked again because input from the previous scene does not carry a lock through the
        // swap.
        player.InputMode = CharacterInputMode.Locked;
        player.LookTo(Vector2.Down);
        
        // Set doors to closed state immediately (no animation)
        SetDoorFrame(0);
        
        // Slight pause, like doors noticing your presence
        await TheCablePostUtils.Sleep(500);
        
        // Open doors
        await AnimateDoors(open: true);
        
        // Walk player to exit
        await player.PathfindTo(_exitMarker, 5000, epsilon: 2, forceWalk: false, shouldLookHorizontal:false);
        
        // Input is handed back before the doors close, so the player may walk on while they
        // animate.
        player.InputMode = CharacterInputMode.Player;

        // Clear arrival flag
        GameState.Instance.PendingElevatorId = null;
        
        // Close doors
        await AnimateDoors(open: false);
        
        // Re-enable this elevator
        CanTrigger = true;
        // Both flags reset only here, so an arrival that fails to find the player leaves this
        // elevator unusable for interaction.
        _isAnimating = false;
        _hasProcessedArrival = false;
    }
    
    private async Task AnimateDoors(bool open)
    {
        // Frame 0 is fully closed and the last frame fully open; opening walks up, closing walks
        // down. With 4 textures: open 0,1,2,3, close 3,2,1,0.
        int start = open ? 0 : _spriteTextures.Length - 1;
        int end = open ? _spriteTextures.Length - 1 : 0;
        int step = open ? 1 : -1;
        
        for (int i = start; open ? i <= end : i >= end; i += step)
        {
            SetDoorFrame(i);
            // With the default 0.15 s this waits 150 ms per frame, so 4 frames take 600 ms.
            await TheCablePostUtils.Sleep((int)(DoorAnimationDelay * 1000));
        }
    }
    
    private void SetDoorFrame(int index)
    {
        // Out-of-range indices are ignored, so an empty texture array leaves the sprite untouched.
        if (index < 0 || index >= _spriteTextures.Length)
        {return;}
        
        _sprite.Texture = _spriteTextures[index];
    }
    
    private CharacterController FindPlayer()
    {
        // Find player among the current scene's children
        Godot.Collections.Array<Node> children = GetTree().CurrentScene.GetChildren(includeInternal: false);
        foreach (var child in children)
        {
            if (child is CharacterController character)
            {
                return character;
            }
        }
        
        return null;
    }
}
