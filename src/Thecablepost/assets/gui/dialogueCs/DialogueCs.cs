/*
 * Shows character dialogue from a Node2D by wrapping a DialogueCs scene in a CanvasLayer.
 * DialogueCsManager builds the layer and the scene when it is constructed. It forwards each
 * RunDialogue call to the scene along with an animation's frames, frame timing and offsets, and it
 * takes both nodes down on Close. The animations come from TheCablePostDialogueFrames, whose
 * static fields stay null until Setup runs. The manager's constructor calls Setup, and a done flag
 * makes repeat calls return at once.
 */
using Godot;
using System;
using System.Threading.Tasks;

namespace Thecablepost.assets.gui.dialogueCs;

/// <summary>
/// One portrait animation: its frames, the seconds between them, and a fixed image offset that is
/// added to any per-call offset.
/// </summary>
public class DialogueAnimation
{
    public Texture2D[] Frames { get; init; }
    public double FrameDelay { get; init; } // How many seconds apart each frame should be shown

    public int AnimationOffsetX { get; init; }
    public int AnimationOffsetY { get; init; }

    public DialogueAnimation(Texture2D[] frames, double frameDelay, int animationOffsetX, int animationOffsetY)
    {
        Frames = frames;
        FrameDelay = frameDelay;
        AnimationOffsetX = animationOffsetX;
        AnimationOffsetY = animationOffsetY;
    }
}

public class DialogueCsManager
{
    private readonly Node2D _parent;
    private readonly CanvasLayer _canvasLayer;
    private readonly DialogueCs _dialogue;

    public DialogueCsManager(Node2D parent)
    {
        // This makes sure the shared frames exist before any caller reads them to pass into
        // RunDialogue.
        TheCablePostDialogueFrames.Setup();
        _parent = parent;

        // A CanvasLayer draws on its own layer, so the dialogue is placed apart from the parent's
        // 2D transform and camera.
        _canvasLayer = new CanvasLayer();
        parent.AddChild(_canvasLayer);

        var dialogueScene = GD.Load<PackedScene>("res://assets/gui/dialogueCs/DialogueCs.tscn");
        _dialogue = dialogueScene.Instantiate<DialogueCs>();
        _canvasLayer.AddChild(_dialogue);
    }

    /// <summary>
    /// Offsets add up: a call with imgOffsetX 10 on an animation whose AnimationOffsetX is 5 passes
    /// 15. The returned number comes straight from the scene's RunDialogue.
    /// </summary>
    public async Task<int> RunDialogue(DialogueAnimation animation, string characterName, string message,
        string optionALabel, string optionBLabel = "", int charDelay = 10, int delayBeforeButtons = 100, float imgOffsetX = 0, float imgOffsetY = 0) =>
        await _dialogue.RunDialogue(animation.Frames, characterName, message, optionALabel, optionBLabel,
            animation.FrameDelay, charDelay, delayBeforeButtons, imgOffsetX + animation.AnimationOffsetX, imgOffsetY + animation.AnimationOffsetY);

    public void Close()
    {
        // The layer is detached at once, while both nodes are only queued for freeing at the end
        // of the frame; afterwards the manager holds references to freed nodes.
        _parent.RemoveChild(_canvasLayer);
        _dialogue.QueueFree();
        _canvasLayer.QueueFree();
    }
}

/// <summary>
/// In this class all the frames used by The Cable Post are loaded into their relevant class variable.
/// Should avoid doing any loading in here, rather you should create array with results of ResourceLoader.Load
/// </summary> 
public static class TheCablePostDialogueFrames
{
    public static DialogueAnimation Empty;
    public static DialogueAnimation TeruDefault;
    public static DialogueAnimation TeruDefault2;
    public static DialogueAnimation TeruNervous;
    public static DialogueAnimation TeruSmiling;
    public static DialogueAnimation TeruUmbrella;
    public static DialogueAnimation TeruSad;
    public static DialogueAnimation TeruShouting;
    public static DialogueAnimation TeruScared;
    public static DialogueAnimation Weyland1;
    public static DialogueAnimation WeylandShrug;
    
    private static bool _doneSetup;

    public static void Setup()
    {
        // Loading happens once per run; later calls return at once.
        if (_doneSetup) return;
        
        // This entry has no frames, unlike every other entry.
        Empty = new DialogueAnimation(Array.Empty<Texture2D>(), 1, 0, 0);
        TeruDefault = new DialogueAnimation(new []
        {
            GD.Load<Texture2D>("res://assets/characters/teru/illustrations/teru_default.png"),
        }, 1, 0, 0);
    
        TeruDefault2 = new DialogueAnimation(new []
        {
            GD.Load<Texture2D>("res://assets/characters/teru/illustrations/teru_default_2.png"),
        }, 1, 0, 0);

        // Three frames with a 0.05 s delay between them, which is 20 frames per second;
        // single-image entries use a 1 s delay.
        TeruNervous = new DialogueAnimation(new []
        {
            GD.Load<Texture2D>("res://assets/characters/teru/illustrations/teru_nervous_1.png"),
            GD.Load<Texture2D>("res://assets/characters/teru/illustrations/teru_nervous_2.png"),
            GD.Load<Texture2D>("res://assets/characters/teru/illustrations/teru_nervous_3.png"),
        }, 0.05, 0, 0);

        TeruSmiling = new DialogueAnimation(new []
        {
            GD.Load<Texture2D>("res://assets/characters/teru/illustrations/teru_smiling.png"),
        }, 1, 0, 0);

        TeruUmbrella = new DialogueAnimation(new []
        {
            GD.Load<Texture2D>("res://assets/characters/teru/illustrations/teru_umbrella.png"),
        }, 1, 0, 0);

        TeruSad = new DialogueAnimation(new []
        {
            GD.Load<Texture2D>("res://assets/characters/teru/illustrations/teru_sad.png"),
        }, 1, 0, 0);

        TeruShouting = new DialogueAnimation(new []
        {
            GD.Load<Texture2D>("res://assets/characters/teru/illustrations/teru_shouting_1.png"),
            GD.Load<Texture2D>("res://assets/characters/teru/illustrations/teru_shouting_2.png"),
            GD.Load<Texture2D>("res://assets/characters/teru/illustrations/teru_shouting_3.png"),
        }, 0.15, 0, 0);

        TeruScared = new DialogueAnimation(new []
        {
            GD.Load<Texture2D>("res://assets/characters/teru/illustrations/teru_scared_1.png"),
            GD.Load<Texture2D>("res://assets/characters/teru/illustrations/teru_scared_2.png"),
            GD.Load<Texture2D>("res://assets/characters/teru/illustrations/teru_scared_3.png"),
        }, 0.07, 0, 0);

        Weyland1 = new DialogueAnimation(new []
        {
            GD.Load<Texture2D>("res://assets/characters/weyland/illustrations/weyland_1.png"),
        }, 1, 0, 0);

        WeylandShrug = new DialogueAnimation(new []
        {
            GD.Load<Texture2D>("res://assets/characters/weyland/illustrations/weyland_shrug.png"),
        }, 1, 0, 0);

        // The flag is set last, so it only marks setup as complete once every field above is
        // assigned; a load that throws leaves it false, and the next call runs the loading again.
        _doneSetup = true;
    }
}
