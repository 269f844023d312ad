/*
 * Drives a scripted test conversation with an exported NPC when the player uses this interactable.
 * Each frame, _Process asks ProcessInteractable for an interacting character and, when one comes
 * back, awaits RunDialogue. RunDialogue turns both characters to face each other, locks the
 * player's input, shows one line per Teru portrait frame, then asks a two-choice question and
 * branches on the reply. Input is restored, the dialogue closed and CanTrigger set back to true
 * only after that whole sequence.
 */
using System;
using Godot;
using System.Threading.Tasks;

using Thecablepost.assets;
using Thecablepost.assets.common;
using Thecablepost.assets.common.interactable;
using Thecablepost.assets.gui.dialogueCs;
using Thecablepost.assets.characters;

public partial class TestDialogue : InteractableCs
{
	[Export]
	CharacterController npc = null;
	
    public override void _Ready()
    {
        SetupInteractable();

        // Marks Anten as in the party as soon as this node is ready, whether or not any
        // interaction happens.
        GameState.Instance.AntenState.InParty = true;
    }

    /// <summary>
    /// Declared async void, so Godot does not wait on it: the call returns at the first pending
    /// await, and later frames keep running _Process while the dialogue is still in progress.
    /// </summary>
    public override async void _Process(double delta)
    {
        CharacterController player = ProcessInteractable();
        if (player != null)
        {
            await RunDialogue(player);
        }
    }

    private async Task RunDialogue(CharacterController player)
    {
        npc.LookAt(player);
        player.LookAt(npc);
        player.InputMode = CharacterInputMode.Locked;

        var dialogue = new DialogueCsManager(this);

        await dialogue.RunDialogue(TheCablePostDialogueFrames.TeruDefault, "Teru", "TeruDefault", "Next", "", 10, 100);
        await dialogue.RunDialogue(TheCablePostDialogueFrames.TeruDefault2, "Teru", "TeruDefault2", "Next", "", 10, 100);
        await dialogue.RunDialogue(TheCablePostDialogueFrames.TeruNervous, "Teru", "TeruNervous", "Next", "", 10, 100);
        await dialogue.RunDialogue(TheCablePostDialogueFrames.TeruSmiling, "Teru", "TeruSmiling", "Next", "", 10, 100);
        await dialogue.RunDialogue(TheCablePostDialogueFrames.TeruUmbrella, "Teru", "TeruUmbrella", "Next", "", 10, 100);
        await dialogue.RunDialogue(TheCablePostDialogueFrames.TeruSad, "Teru", "TeruSad", "Next", "", 10, 100);
        await dialogue.RunDialogue(TheCablePostDialogueFrames.TeruShouting, "Teru", "TeruShouting", "Next", "", 10, 100);
        await dialogue.RunDialogue(TheCablePostDialogueFrames.TeruScared, "Teru", "TeruScared", "Next", "", 10, 100);
        
        // The return value is the chosen option. By this script's branching, 1 stands for the
        // first label, Hi, and any other value falls to the Yo branch.
        int resp = await dialogue.RunDialogue(TheCablePostDialogueFrames.TeruDefault, "Teru", "Hello world!", "Hi", "Yo", 10, 100);
        if (resp == 1)
        {
            await dialogue.RunDialogue(TheCablePostDialogueFrames.TeruSmiling, "Teru", "You said Hi", "Next", "", 10, 100);
        }
        else
        {
            await dialogue.RunDialogue(TheCablePostDialogueFrames.TeruScared, "Teru", "You said Yo", "", "", 10, 100);   
        }

        player.InputMode = CharacterInputMode.Player;
        dialogue.Close();
        this.CanTrigger = true;
    }
}
