/*
 * Plays the cutscene where Teru catches up with the player and joins the party. When
 * ProcessInteractable returns an interacting character, RunDialogue disables the entrance barrier,
 * locks the player, places Teru's run target beside the player and shows a WAIT! line. Teru then
 * pathfinds there, both characters are turned toward each other and the barrier is re-enabled. The
 * rest is a series of dialogue groups separated by Sleep pauses. After them, Anten and Teru are
 * flagged as in the party, the player gets control back and Teru is sent after the player.
 */
using System;
using Godot;
using System.Threading.Tasks;

using Thecablepost.assets;
using Thecablepost.assets.common;
using Thecablepost.assets.common.interactable;
using Thecablepost.assets.gui.dialogueCs;
using Thecablepost.assets.characters;

public partial class Wait : InteractableCs
{
	[Export]
	private CharacterController teru;
	[Export]
	private Marker2D teruRunToMarker;
	[Export]
	private CollisionShape2D entranceBarrier;
    public override void _Ready()
    {
        SetupInteractable();
    }

    public override async void _Process(double delta)
    {
        // if player is interacting with this object, run dialogue
        CharacterController player = ProcessInteractable();
        if (player != null)
        {
            await RunDialogue(player);
        }
    }

    private async Task RunDialogue(CharacterController player)
    {
        entranceBarrier.Disabled = true;
        player.InputMode = CharacterInputMode.Locked;
        // The marker is moved 20 pixels to the player's left on each run, so Teru stops beside
        // wherever the player triggered this. The LockTo calls below then face Teru right and the
        // player left, toward each other.
        teruRunToMarker.GlobalPosition = player.GlobalPosition + new Vector2(-20f, 0);
        {
            // Each block builds its own DialogueCsManager and closes it before the next movement
            // or pause, so no dialogue box stays open during them.
            var dialogue = new DialogueCsManager(this);
            await dialogue.RunDialogue(TheCablePostDialogueFrames.Empty, "", "WAIT!", "Next", "", 10, 100);
            dialogue.Close();
        }
		
        await teru.PathfindTo(teruRunToMarker, 1000, 10, false, false);
        teru.LockTo(Vector2.Right);
        player.LockTo(Vector2.Left);
        // The barrier stays disabled only while Teru's run to the marker is awaited.
        entranceBarrier.Disabled = false;

        {
            var dialogue = new DialogueCsManager(this);
            await dialogue.RunDialogue(TheCablePostDialogueFrames.TeruDefault, "Teru", "W-whew! Huff... Puff... G-give me a minute!!", "Next", "", 10, 100);
            await dialogue.RunDialogue(TheCablePostDialogueFrames.TeruDefault2, "Teru", "R-Running is... Hard... Phew...", "Next", "", 10, 100);
            dialogue.Close();
        }
	
        await TheCablePostUtils.Sleep(2000);

        {
            var dialogue = new DialogueCsManager(this);
            await dialogue.RunDialogue(TheCablePostDialogueFrames.TeruDefault, "Teru", "I-I think the Oubliette used to be a place where Tennans lived. Now... It’s just a glorified dumping ground for CABLEPOST. I don't even know how the rubbish ends up here... Cablepost is so far away from here...", "Next", "", 10, 100);
            await dialogue.RunDialogue(TheCablePostDialogueFrames.TeruDefault2, "Teru", "Ooh... The way forward looks pretty precarious! M-maybe we should give up and go back or something, I dunno...", "Next", "", 10, 100);
            dialogue.Close();
        }

        await TheCablePostUtils.Sleep(5000);

        {
            var dialogue = new DialogueCsManager(this);
            await dialogue.RunDialogue(TheCablePostDialogueFrames.TeruSmiling, "Teru", "A-Ah... Aha, ha... I-I’m just kidding... U-umm, I wouldn't do something as spineless as that! I-I think we can get through here by using my umbrella... Though I don’t know how many hits it can take... It’s been through a lot and I don’t fancy thinking about what would happen if something falls on my head. Severe trauma? Memory loss? Pain?", "Next", "", 10, 100);
            await dialogue.RunDialogue(TheCablePostDialogueFrames.TeruDefault2, "Teru", "Umm wait... What was I talking about again? A-ah, sorry for rambling on...", "Next", "", 10, 100);
            await dialogue.RunDialogue(TheCablePostDialogueFrames.TeruShouting, "Teru", "L-Let's do this!”", "Next", "", 10, 100);
            dialogue.Close();
        }
		GameState.Instance.AntenState.InParty	= true;
		GameState.Instance.TeruState.InParty = true;
		
        player.InputMode = CharacterInputMode.Player;
		// This call is not awaited, so RunDialogue completes while the follow call keeps running,
		// and CanSwapTo is set right away.
		teru.PathfindTo(player, 999999, 40, true, false);
		teru.CanSwapTo = true;
    }
}
