/*
 * Runs the exit cutscene for this area and sets anten's camera zoom every frame. On load, _Ready
 * puts both characters in the party, clears DangerZone and branches on GameState.DoneBattle. On
 * the first pass it walks both characters to their spots and plays dialogue. It then gives anten
 * to the player in two steps, each gated by a Y threshold, and sets DoneBattle before swapping to
 * the battle scene. After the battle it places the characters where the first pass ended, plays
 * the closing dialogue and walks them toward the gate. _Process works apart from this sequence and
 * sets anten's camera zoom from its Y relative to three map markers.
 */
using System;
using System.Threading.Tasks;
using Godot;
using Thecablepost.assets.characters;
using Thecablepost.assets.common;
using Thecablepost.assets.gui.dialogueCs;

public partial class Ob1_7_1Exit : Node2D {
    /// <summary>
    /// Both controllers are driven through PathfindTo and LockTo, and anten's camera zoom is also
    /// set from _Process.
    /// </summary>
    [Export] private CharacterController anten;
    [Export] private CharacterController teru;

    /// <summary>
    /// Only the Y values of these three markers are read, as the breakpoints for the zoom in
    /// _Process.
    /// </summary>
    [Export] private Marker2D mapBottom;
    [Export] private Marker2D mapFinalGate;
    [Export] private Marker2D mapTop;

    /// <summary>
    /// Only the Y of startMarker is read, as the line anten must reach before the first-pass
    /// cutscene starts.
    /// </summary>
    [Export] private Marker2D startMarker;
    [Export] private Marker2D antenMarker;
    [Export] private Marker2D teruMarker;
    /// <summary>
    /// Teru runs to this marker on the first pass, and it is also Teru's spawn point after the
    /// battle.
    /// </summary>
    [Export] private Marker2D teruRunToMarker;

    // Action order:
    // 1. Anten stand in front of teru
    [Export] private Marker2D antenStepForwardToMarker;
    // 2. Anten starts stepping forward
    [Export] private Marker2D antenStepForwardToMarker2;
    // 3. Anten starts running to teru (in front)
    [Export] private Marker2D antenJoinTeruMarker;
    // 4. Anten and teru run to the gate together (semi final check)
    [Export] private Marker2D antenSemiFinalMarker;
    [Export] private Marker2D teruSemiFinalMarker;
    // 5. Anten goes off-script to the gate (final check)
    [Export] private Marker2D antenFinalMarker;
    [Export] private Marker2D teruFinalMarker;

    // 6. Swap to battle
    [Export] private SwapScene swapSceneBattle;

    /// <summary>
    /// The override is async void, so each await lets frames keep running and _Process keeps
    /// updating zoom while the cutscene waits.
    /// </summary>
    public override async void _Ready() {
        // Party flags and DangerZone are set on every load, before either branch runs.
        GameState.Instance.AntenState.InParty = true;
        GameState.Instance.TeruState.InParty = true;

        GameState.Instance.DangerZone = false;

        // DoneBattle is set just before the battle swap, so loading this scene again after the
        // battle takes this branch.
        if (GameState.Instance.DoneBattle) {
            // Puts anten at the second step-forward marker and Teru at the run-to marker, which is
            // where the first pass leaves them.
            anten.GlobalPosition = antenStepForwardToMarker2.GlobalPosition;
            teru.GlobalPosition = teruRunToMarker.GlobalPosition;

            // Teru talking to Anten

            anten.LockTo(Vector2.Up);

            {
                // Each dialogue block creates its own manager, awaits RunDialogue and closes it
                // before the next block, so only one dialogue is open at a time.
                DialogueCsManager dialogue = new(this);
                await dialogue.RunDialogue(
                    TheCablePostDialogueFrames.TeruDefault,
                    "Teru",
                    "I... I guess I can't force you to stay here. It just isn't right... B-But... Thank you. You gave me a second chance and I really appreciate it. I think this is more than enough for someone like me...",
                    "Come with me!"
                );
                dialogue.Close();
            }

            {
                DialogueCsManager dialogue = new(this);
                await dialogue.RunDialogue(
                    TheCablePostDialogueFrames.TeruDefault2,
                    "Teru",
                    "Come? O-outside the Oubliette?",
                    "Next"
                );
                dialogue.Close();
            }

            // The sleeps between these LockTo calls make Teru look up and then back down, with 2.7
            // seconds in total (700 + 1500 + 500 ms) before the next line.
            await TheCablePostUtils.Sleep(millisecs: 700);

            teru.LockTo(Vector2.Up);

            await TheCablePostUtils.Sleep(millisecs: 1500);

            teru.LockTo(Vector2.Down);

            await TheCablePostUtils.Sleep(millisecs: 500);

            {
                DialogueCsManager dialogue = new(this);
                await dialogue.RunDialogue(
                    TheCablePostDialogueFrames.TeruUmbrella,
                    "Teru",
                    "Y-you really mean it?",
                    "Yes"
                );
                dialogue.Close();
            }

            {
                DialogueCsManager dialogue = new(this);
                await dialogue.RunDialogue(
                    TheCablePostDialogueFrames.TeruNervous,
                    "Teru",
                    "A-Ah sorry, my palms are a bit sweaty haha...",
                    "Next"
                );
                dialogue.Close();
            }

            // Anten moves towards Teru
            await anten.PathfindTo(
                marker: antenJoinTeruMarker,
                millisecondsBetweenNextPosition: 1000,
                targetMinDistance: 3
            );

            // Exit
            await Task.WhenAny(
                anten.PathfindTo(
                    marker: antenSemiFinalMarker,
                    millisecondsBetweenNextPosition: 1000,
                    targetMinDistance: 20
                ),
                teru.PathfindTo(
                    marker: teruSemiFinalMarker,
                    millisecondsBetweenNextPosition: 1000,
                    targetMinDistance: 20
                )
            );

            // Both exit legs use WhenAny, so each one resumes as soon as either character's
            // PathfindTo task completes rather than waiting for both.
            await Task.WhenAny(
                anten.PathfindTo(
                    marker: antenFinalMarker,
                    millisecondsBetweenNextPosition: 1000,
                    targetMinDistance: 20
                ),
                teru.PathfindTo(
                    marker: teruFinalMarker,
                    millisecondsBetweenNextPosition: 1000,
                    targetMinDistance: 20
                )
            );

            // Returning here keeps the after-battle path from reaching the first-pass code and the
            // battle swap.
            return;
        }

        // Godot 2D Y grows downward, so this waits until anten is at or above the start line.
        await TheCablePostUtils.WaitFor(func: () => anten.GlobalPosition.Y <= startMarker.GlobalPosition.Y);

        // Move towards start spots
        Task t0 = anten.PathfindTo(
            marker: antenMarker,
            millisecondsBetweenNextPosition: 1000,
            targetMinDistance: 3
        );
        // Both tasks are started before anything is awaited, so the two characters walk at the
        // same time and WhenAll resumes only when both have arrived.
        Task t1 = teru.PathfindTo(
            marker: teruMarker,
            millisecondsBetweenNextPosition: 1000,
            targetMinDistance: 3
        );
            
        // Wait for both to reach their spots before continuing
        await Task.WhenAll(t0, t1);
        // Teru sees something

        anten.LockTo(Vector2.Up); // face up
        // Both characters face up for Teru's first line.
        teru.LockTo(Vector2.Up);

        {
            DialogueCsManager dialogue = new(this);
            await dialogue.RunDialogue(
                TheCablePostDialogueFrames.TeruDefault,
                "Teru",
                "O-oh! Is that...",
                "Next"
            );
            dialogue.Close();
        }

        // A one-second pause before Teru runs ahead.
        await TheCablePostUtils.Sleep(millisecs: 1000);

        // Teru runs towards the runTo marker
        await teru.PathfindTo(
            marker: teruRunToMarker,
            millisecondsBetweenNextPosition: 1000,
            targetMinDistance: 3
        );

        // Teru sees the un-teru
        teru.LockTo(Vector2.Down); // face player

        {
            DialogueCsManager dialogue = new(this);
            await dialogue.RunDialogue(
                TheCablePostDialogueFrames.TeruShouting,
                "Teru",
                "I-I can't... No... I won't be left alone again! Please... Let's just go back and lay in the rubbish again!",
                "Next"
            );
            dialogue.Close();
        }

        // Hands anten to the player, and the WaitFor below is what moves the scene on, once the
        // player has walked up past antenStepForwardToMarker.
        anten.InputMode = CharacterInputMode.Player;

        await TheCablePostUtils.WaitFor(
            func: () => {
                return anten.GlobalPosition.Y <= antenStepForwardToMarker.GlobalPosition.Y;
            }
        );

        anten.LockTo(Vector2.Up); // face up

        {
            DialogueCsManager dialogue = new(this);
            await dialogue.RunDialogue(
                TheCablePostDialogueFrames.TeruShouting,
                "Teru",
                "I'm warning you! I don't want to hurt you and I don't want to get hurt!",
                "Next"
            );
            dialogue.Close();
        }

        // The player keeps control for the second step, which is gated by
        // antenStepForwardToMarker2.
        anten.InputMode = CharacterInputMode.Player;

        await TheCablePostUtils.WaitFor(
            func: () => {
                return anten.GlobalPosition.Y <= antenStepForwardToMarker2.GlobalPosition.Y;
            }
        );

        anten.LockTo(Vector2.Up); // face up

        {
            DialogueCsManager dialogue = new(this);
            await dialogue.RunDialogue(
                TheCablePostDialogueFrames.TeruScared,
                "Teru",
                "Eep!",
                "Next"
            );
            dialogue.Close();
        }

        // Set before the swap so the next load of this scene takes the DoneBattle branch.
        GameState.Instance.DoneBattle = true;

        // This swap is the last step of the first pass.
        await swapSceneBattle.TriggerSwap();
    }

    /// <summary>
    /// The zoom is recomputed every frame from anten's Y alone, no matter which part of the
    /// cutscene is running.
    /// </summary>
    public override void _Process(double delta) {
        // At or below the gate line, MapRange gets the gate-to-bottom span with outputs 0.45 to 1.
        // Clamp then keeps the result within [0.45, 1], so for example a value of 1.2 past
        // mapBottom becomes 1.
        if (anten.GlobalPosition.Y >= mapFinalGate.GlobalPosition.Y) {
            anten.SetCameraZoomMultiplier(
                Math.Clamp(
                    (float)TheCablePostUtils.MapRange(
                        anten.GlobalPosition.Y,
                        mapFinalGate.GlobalPosition.Y,
                        mapBottom.GlobalPosition.Y,
                        0.45,
                        1
                    ),
                    0.45f,
                    1f
                )
            );
        } else {
            // Above the gate line, the top-to-gate span is passed with outputs 1 to 0.45. Both
            // branches therefore hand 0.45 to MapRange at the gate and 1 at the far marker, and
            // the result is clamped to the same range.
            anten.SetCameraZoomMultiplier(
                Math.Clamp(
                    (float)TheCablePostUtils.MapRange(
                        anten.GlobalPosition.Y,
                        mapTop.GlobalPosition.Y,
                        mapFinalGate.GlobalPosition.Y,
                        1,
                        0.45
                    ),
                    0.45f,
                    1f
                )
            );
        }
    }
}
