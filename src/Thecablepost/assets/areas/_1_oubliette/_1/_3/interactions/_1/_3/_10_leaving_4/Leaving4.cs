/*
 * Runs a scripted cutscene when ProcessInteractable, polled every frame, reports a player. The
 * sequence locks the player's input and walks Teru into place. It then alternates four Teru
 * dialogue lines with stepped crack animations, hides the player when the hole appears, and swaps
 * Teru for a run sprite that paces up and down. The last pacing moves run in a method that is not
 * awaited, so they go on while the scene swap is awaited. Fixed Sleep calls between steps set the
 * timing.
 */
using System.Threading.Tasks;
using Godot;

using Thecablepost.assets.characters;
using Thecablepost.assets.common;
using Thecablepost.assets.common.interactable;
using Thecablepost.assets.gui.dialogueCs;

namespace Thecablepost.assets.areas._1_oubliette._1._3.interactions._1._3._10_leaving_4;

public partial class Leaving4 : InteractableCs
{
    /// <summary>
    /// The character that walks in at the start and is later hidden and replaced on screen by
    /// teruRunAnimatedSprite2D.
    /// </summary>
    [Export] private CharacterController teru;
    [Export] private Marker2D teruStartMarker;
    [Export] private Marker2D teruRunToMarker;
    [Export] private Marker2D antenStepForwardMarker;
    [Export] private AnimatedSprite2D animatedSprite2D;
    [Export] private AnimatedSprite2D teruRunAnimatedSprite2D;
    [Export] private SwapScene swapScene;

    public override void _Ready() { SetupInteractable(); }

    public override async void _Process(double delta)
    {
        // A non-null result is the player who triggered the interaction and starts the sequence.
        CharacterController player = ProcessInteractable();
        if (player is not null)
        {
            await RunDialogue(player);
        }
    }

    private async Task RunDialogue(CharacterController player)
    {
        // Input is locked before anything moves and is not unlocked anywhere in this class; the
        // sequence ends with the scene swap instead.
        player.InputMode = CharacterInputMode.Locked;
        // Teleporting first means the run to teruRunToMarker starts from the same place every
        // time.
        teru.TeleportTo(teruStartMarker);
        await teru.PathfindTo(teruRunToMarker, 1000, 5, false, false);
        await TheCablePostUtils.Sleep(500);

        player.LockTo(Vector2.Left);
        // A new dialogue manager is made for each line and closed once that line's await finishes,
        // before the next animation step.
        DialogueCsManager dialogue = new DialogueCsManager(this);
        await dialogue.RunDialogue(TheCablePostDialogueFrames.TeruDefault, "Teru", "A-ah! Ah... Umm s-stop...",
            "Next", "");
        dialogue.Close();
        await TheCablePostUtils.Sleep(500);

        await player.PathfindTo(antenStepForwardMarker, 1000, 1, false, false);
        player.LockTo(Vector2.Right);
        await TheCablePostUtils.Sleep(500);

        // Each crack stage is shown for a 500 sleep before the next dialogue line, so the cracks
        // visibly grow between lines.
        animatedSprite2D.Animation = "crack_1";
        await TheCablePostUtils.Sleep(500);

        dialogue = new DialogueCsManager(this);
        await dialogue.RunDialogue(TheCablePostDialogueFrames.TeruShouting, "Teru", "S-STOP!",
            "Next", "");
        dialogue.Close();
        await TheCablePostUtils.Sleep(500);

        animatedSprite2D.Animation = "crack_2";
        await TheCablePostUtils.Sleep(500);

        dialogue = new DialogueCsManager(this);
        await dialogue.RunDialogue(TheCablePostDialogueFrames.TeruScared, "Teru", "E-eep! U-umm... Step towards me s-slowly!",
            "Next", "");
        dialogue.Close();
        await TheCablePostUtils.Sleep(500);

        animatedSprite2D.Animation = "crack_3";
        await TheCablePostUtils.Sleep(500);

        dialogue = new DialogueCsManager(this);
        await dialogue.RunDialogue(TheCablePostDialogueFrames.TeruScared, "Teru", "Eep!",
            "Next", "");
        dialogue.Close();

        // The hole frame and hiding the player happen together, so the player seems to drop
        // through.
        animatedSprite2D.Animation = "hole";
        player.HideCharacter();
        await TheCablePostUtils.Sleep(2000);

        // The run sprite is placed on Teru before Teru is hidden, so the swap of visuals is not
        // seen.
        teruRunAnimatedSprite2D.GlobalPosition = teru.GlobalPosition;
        teru.HideCharacter();
        teruRunAnimatedSprite2D.Play("runDown");
        // At 1.2 per step, 30 steps down moves 36 and each 60-step leg moves 72. The sprite goes
        // from its start to +36, then -36, +36, -36 and +36, pacing evenly around Teru's spot.
        for (int i = 0; i < 30; i++)
        {
            await TheCablePostUtils.Sleep(1);
            teruRunAnimatedSprite2D.GlobalPosition += new Vector2(0, 1.2f);
        }

        teruRunAnimatedSprite2D.Play("runUp");
        for (int i = 0; i < 60; i++)
        {
            await TheCablePostUtils.Sleep(1);
            teruRunAnimatedSprite2D.GlobalPosition -= new Vector2(0, 1.2f);
        }

        teruRunAnimatedSprite2D.Play("runDown");
        for (int i = 0; i < 60; i++)
        {
            await TheCablePostUtils.Sleep(1);
            teruRunAnimatedSprite2D.GlobalPosition += new Vector2(0, 1.2f);
        }

        teruRunAnimatedSprite2D.Play("runUp");
        for (int i = 0; i < 60; i++)
        {
            await TheCablePostUtils.Sleep(1);
            teruRunAnimatedSprite2D.GlobalPosition -= new Vector2(0, 1.2f);
        }

        teruRunAnimatedSprite2D.Play("runDown");
        for (int i = 0; i < 60; i++)
        {
            await TheCablePostUtils.Sleep(1);
            teruRunAnimatedSprite2D.GlobalPosition += new Vector2(0, 1.2f);
        }

        // This matches the 1.2 step used above, so the background pacing keeps the same speed and
        // range.
        float teruPanicRunSpeed = 1.2f;
        // The async void run is not awaited, so the scene swap below starts without waiting for the
        // panic run to finish; its steps go on in later frames.
        ContinueTeruPanicRun(teruPanicRunSpeed);
        // Swap the scene while panicking
        await swapScene.TriggerSwap();
    }

    /// <summary>
    /// Four more 72-unit legs start from +36 and end back at +36. The empty catch keeps any
    /// exception from leaving this async void method, which has no caller to observe it.
    /// </summary>
    private async void ContinueTeruPanicRun(float teruPanicRunSpeed)
    {
        
        
        //Fire off the panic running in the background so we can swap scenes
        try{
            // continue panic running after scene swap
            teruRunAnimatedSprite2D.Play("runUp");
            for (int i = 0; i < 60; i++)
            {
                await TheCablePostUtils.Sleep(1);
                teruRunAnimatedSprite2D.GlobalPosition -= new Vector2(0, teruPanicRunSpeed);
            }

            teruRunAnimatedSprite2D.Play("runDown");
            for (int i = 0; i < 60; i++)
            {
                await TheCablePostUtils.Sleep(1);
                teruRunAnimatedSprite2D.GlobalPosition += new Vector2(0, teruPanicRunSpeed);
            }

            teruRunAnimatedSprite2D.Play("runUp");
            for (int i = 0; i < 60; i++)
            {
                await TheCablePostUtils.Sleep(1);
                teruRunAnimatedSprite2D.GlobalPosition -= new Vector2(0, teruPanicRunSpeed);
            }

            teruRunAnimatedSprite2D.Play("runDown");
            for (int i = 0; i < 60; i++)
            {
                await TheCablePostUtils.Sleep(1);
                teruRunAnimatedSprite2D.GlobalPosition += new Vector2(0, teruPanicRunSpeed);
            }
        } catch (System.Exception){}
    }
}
