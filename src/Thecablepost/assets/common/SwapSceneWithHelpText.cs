/*
 * Fades the screen out, optionally types a help message over the black screen and waits for the
 * player to press and release Menu_Enter, then changes to the target scene. Before anything else
 * it records the current scene path in GameState. The fade canvas and the help layer are both
 * added to the tree root, not the current scene. A non-empty TargetScenePath overrides
 * TargetScene.
 */
using Godot;
using System;
using System.Threading.Tasks;

namespace Thecablepost.assets.common;

public partial class SwapSceneWithHelpText : SwapScene
{

    [Export(PropertyHint.MultilineText)]
    public string HelpText = "";

    [Export]
    public float HelpTextDuration = 3.0f;

    public async override Task TriggerSwap()
    {
        GameState.Instance.PreviousScenePath = GetTree().CurrentScene.SceneFilePath;

        var fadeOutCanvasScene = GD.Load<PackedScene>("res://assets/common/teleporter/FadeoutCanvas.tscn");
        var fadeOutCanvas = fadeOutCanvasScene.Instantiate<FadeOutCanvas>();
        // Adding the canvas to the root means the scene change frees only the current scene, so
        // the canvas survives to fade back in.
        GetTree().Root.AddChild(fadeOutCanvas);
        await fadeOutCanvas.FadeOut(SwapSceneApi.FadeTime);

        if (!string.IsNullOrEmpty(HelpText))
        {
            var helpLabel = new Label();
            helpLabel.Text = "";
            helpLabel.HorizontalAlignment = HorizontalAlignment.Center;
            helpLabel.VerticalAlignment = VerticalAlignment.Center;
            helpLabel.AddThemeColorOverride("font_color", Colors.White);
            helpLabel.AddThemeFontSizeOverride("font_size", 48);
            helpLabel.SetAnchorsPreset(Control.LayoutPreset.FullRect);
            
            var canvasLayer = new CanvasLayer();
            // Layer 100 draws above any canvas layer with a lower number.
            canvasLayer.Layer = 100;
            canvasLayer.AddChild(helpLabel);
            GetTree().Root.AddChild(canvasLayer);

            // Each character adds a 50 ms pause, so a 20-character message takes about one second
            // to appear.
            foreach (var c in HelpText) {
                helpLabel.Text += c;
                await Task.Delay(50);
            }
            helpLabel.Text += "\n\n[Press Enter to continue]";

            // The first loop waits for a press and the second waits for release, so a held key is
            // not still down when the new scene starts.
            while (Input.GetActionStrength("Menu_Enter") == 0.0f) {
                await Task.Delay(10);
            }
            while (Input.GetActionStrength("Menu_Enter") > 0.0f) {
                await Task.Delay(10);
            }

            canvasLayer.QueueFree();
        }

        fadeOutCanvas.FadeInIn = 1.5f;
        PackedScene targetScene = TargetScene;
        if (!string.IsNullOrEmpty(TargetScenePath)) {
            targetScene = GD.Load<PackedScene>(TargetScenePath);
        }
        // If neither a scene nor a path is set, no change happens.
        if (targetScene != null)
        {
            GetTree().ChangeSceneToPacked(targetScene);
        }

    }
}
