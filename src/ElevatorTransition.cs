using Godot;
using Thecablepost.assets.common;

/// <summary>
/// Holds no state itself; the pending target lives in GameState so it survives the scene swap.
/// </summary>
public static class ElevatorTransition
{
    /// <summary>
    /// Call this from the transition scene to complete the elevator journey.
    /// Reads the target from GameState and swaps to it.
    /// </summary>
    public static void Complete(Node nodeInCurrentScene)
    {
        string target = GameState.Instance.PendingElevatorTargetScenePath;
        if (string.IsNullOrEmpty(target))
        {
            GD.PrintErr("ElevatorTransition.Complete called but no target scene set");
            return;
        }
        
        // Cleared before swapping so a second Complete call does nothing and logs an error instead
        // of swapping again.
        GameState.Instance.PendingElevatorTargetScenePath = null;
        TheCablePostUtils.SwapScene(nodeInCurrentScene, target);
    }
}
