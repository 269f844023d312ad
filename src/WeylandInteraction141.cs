/*
 * Offers a save point at a Weyland NPC. On interaction, RunDialogue turns Anten toward Weyland,
 * locks Anten's input and asks a yes/no question. A reply of 1, the Yes option, writes the save's
 * display name, scene path and Anten's current position into GameState and opens the save screen,
 * handing the return of control to that screen's OnClose delegate. Any other reply shows a
 * farewell line and restores control at once.
 */
using System;
using Godot;
using System.Threading.Tasks;
using Thecablepost.assets;
using Thecablepost.assets.common;
using Thecablepost.assets.common.interactable;
using Thecablepost.assets.gui.dialogueCs;
using Thecablepost.assets.characters;
using Thecablepost.assets.gui.save_screen;

public partial class WeylandInteraction141 : InteractableCs
{
    [Export] CharacterController _anten = null;
    [Export] private CharacterController _weyland = null;
    public override void _Ready()
    {
        SetupInteractable();
    }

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
        // The player argument serves only as the trigger; every change here targets the exported
        // Anten controller.
        _anten.LookAt(_weyland);
        _anten.InputMode = CharacterInputMode.Locked;

        var dialogue = new DialogueCsManager(this);

        var ayeNay = await dialogue.RunDialogue(TheCablePostDialogueFrames.Weyland1, "Weyland", "Would you like to confess thy journey so far, my child of the Trispark?", "Yes", "No", 10, 100);
        if (ayeNay == 1)
        {
            GameState.Instance.LastSaveDisplayName = "Oubliette";
            GameState.Instance.LastSavePointScenePath =
                "res://assets/areas/1_oubliette/1.4/Oubliette1.4.tscn";
            GameState.Instance.SavePointPositionX = _anten.GlobalPosition.X;
            GameState.Instance.SavePointPositionY = _anten.GlobalPosition.Y;

            dialogue.Close();
            var saveScene = GD.Load<PackedScene>("res://assets/gui/save_screen/SaveScreen.tscn");
            var saveSceneInstance = saveScene.Instantiate<SaveScreen>();
            // Input and CanTrigger are restored only when the save screen invokes this delegate,
            // not when this method returns.
            saveSceneInstance.OnClose = delegate
            {
                _anten.InputMode = CharacterInputMode.Player;
                this.CanTrigger = true;
                return true;
            };
            AddChild(saveSceneInstance);
        }
        else
        {
            await dialogue.RunDialogue(TheCablePostDialogueFrames.Weyland1, "Weyland", "May your journey forward be without peril, my child.", "Next", "", 10, 100);
            dialogue.Close();

            _anten.InputMode = CharacterInputMode.Player;
            this.CanTrigger = true;
        }
    }
}
