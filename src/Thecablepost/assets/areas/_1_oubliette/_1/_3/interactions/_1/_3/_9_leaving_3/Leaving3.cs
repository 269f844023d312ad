/*
 * Runs a short cutscene when the interactable base reports a triggering player.
 * ProcessInteractable is polled every frame, and a non-null player starts RunDialogue. In
 * RunDialogue, the player walks to a marker and then Teru is placed at a start marker and runs to
 * a second marker. After a pause, one nervous line from Teru is shown, and only then is the
 * player's input handed back.
 */
using Godot;
using System;
using System.Threading.Tasks;
using Thecablepost.assets.characters;
using Thecablepost.assets.common;
using Thecablepost.assets.common.interactable;
using Thecablepost.assets.gui.dialogueCs;

namespace Thecablepost.assets.areas._1_oubliette._1._3.interactions._1._3._9_leaving_3;

public partial class Leaving3 : InteractableCs
{
    #region Exports
    [Export]
    CharacterController teru;
    [Export]
    Marker2D teruStartMarker;
    [Export]
    Marker2D teruRunToMarker;
    [Export]
    Marker2D antenGoTo;
    #endregion

    public override void _Ready()
    {
        SetupInteractable();
    }

    public async override void _Process(double delta)
    {
        // A null result means nothing triggered the interaction this frame, so the cutscene is
        // skipped.
        CharacterController player = ProcessInteractable();
        if (player != null)
        {
            await RunDialogue(player);
        }
    }

    private async Task RunDialogue(CharacterController player)
    {
        await player.PathfindTo(antenGoTo, 1000, 5);
        // Teru is placed at the start marker only after the player has finished walking.
        teru.TeleportTo(teruStartMarker);
        await teru.PathfindTo(teruRunToMarker, 1000, 5);
        await TheCablePostUtils.Sleep(500);
        // This fixes the player's facing to the left while the dialogue runs.
        player.LockTo(Vector2.Left);

        // Dialogue
        DialogueCsManager dialogue = new DialogueCsManager(this);
        await dialogue.RunDialogue(
            TheCablePostDialogueFrames.TeruNervous,
            "Teru",
            "I... I knew deep in my heart that you didn't come here on your own will... You must have been thrown away or discarded... You don't want to stay here don't you?",
            "Next",
            "");
        dialogue.Close();
        // Control returns only after the dialogue window is closed, so the player cannot move
        // while text is on screen.
        player.InputMode = CharacterInputMode.Player;
    }
}
