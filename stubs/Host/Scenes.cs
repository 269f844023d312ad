// Stand-in for the engine scenes that scripts load by path and cast to a script class: each is
// built in code with just the nodes and exports that its script looks up. The real game has them
// as .tscn files.
using System;
using Godot;
using Thecablepost.assets.areas._0_main_menu;
using Thecablepost.assets.common.death;
using Thecablepost.assets.gui.save_screen;

public static class Scenes
{
	public const string MainMenu = "res://assets/areas/0_main_menu/0.1_main_menu.tscn";

	public static void RegisterAll()
	{
		Register("res://assets/gui/dialogueCs/DialogueCs.tscn", BuildDialogue);
		Register("res://assets/common/teleporter/FadeoutCanvas.tscn", BuildFadeoutCanvas);
		Register("res://assets/common/interactable/InteractableSprite.tscn", () => new Sprite2D { Name = "InteractableSprite" });
		Register("res://assets/gui/save_screen/SaveScreen.tscn", BuildSaveScreen);
		Register("res://assets/common/death/DeathScreen.tscn", BuildDeathScreen);
		Register(MainMenu, BuildMainMenu);
	}

	private static void Register(string path, Func<Node> build) => ResourceLoader.Register(path, new PackedScene(build));

	/// <summary>Adds a new node of that name under the parent, as a scene file lists it.</summary>
	public static T Add<T>(Node parent, string name) where T : Node, new()
	{
		var node = new T { Name = name };
		parent.AddChild(node);
		return node;
	}

	private static Node BuildDialogue()
	{
		var dialogue = new DialogueCs { Name = "DialogueCs" };
		var container = Add<Control>(dialogue, "Dialogue");
		Add<TextureRect>(container, "Img");
		Add<TextureRect>(container, "TextBg");
		Add<RichTextLabel>(container, "CharacterNameLabel");
		Add<RichTextLabel>(container, "Message");
		Add<RichTextLabel>(Add<TextureButton>(container, "OptionButtonA"), "Label");
		Add<RichTextLabel>(Add<TextureButton>(container, "OptionButtonB"), "Label");
		var next = Add<RichTextLabel>(container, "NextLabel");
		next.Text = "[Enter] Next";
		dialogue.Set("_nextLabel", next);
		dialogue.Set("dialogueBgTex", new Texture2D());
		dialogue.Set("dialogueBgTexNoNameplate", new Texture2D());
		var voice = Add<AudioStreamPlayer>(dialogue, "VoiceSfx");
		voice.Bus = "Dialog";
		dialogue.Set("_voiceSfx", voice);
		return dialogue;
	}

	private static Node BuildFadeoutCanvas()
	{
		var canvas = new FadeOutCanvas { Name = "FadeoutCanvas" };
		Add<ColorRect>(Add<CanvasLayer>(canvas, "CanvasLayer"), "ColorRect").Color = Color.FromHtml("#00000000");
		return canvas;
	}

	private static Node BuildSaveScreen()
	{
		var screen = new SaveScreen { Name = "SaveScreen" };
		var control = Add<Control>(screen, "Control");
		screen.Set("_control", control);
		screen.Set("_text", Add<RichTextLabel>(control, "Text"));
		screen.Set("_book", Add<AnimatedSprite2D>(control, "Book"));
		return screen;
	}

	private static Node BuildDeathScreen()
	{
		var screen = new DeathScreen { Name = "DeathScreen" };
		var container = Add<CanvasGroup>(screen, "DeathUiContainer");
		screen.Set("DeathUiContainer", container);
		screen.Set("DeathUiReload", Add<RichTextLabel>(container, "Reload"));
		screen.Set("DeathUiMainMenu", Add<RichTextLabel>(container, "MainMenu"));
		var window = new PackedScene(() => new Sprite2D { Name = "DeadWindow" }) { ResourcePath = "res://assets/common/death/DeadWindow.tscn" };
		screen.Set("_deadWindow", window);
		return screen;
	}

	private static Node BuildMainMenu()
	{
		var menu = new MainMenu { Name = "MainMenu" };
		menu.Set("_titleCardBackground", Add<Sprite2D>(menu, "TitleCardBackground"));
		menu.Set("_titleCardLighting", Add<PointLight2D>(menu, "TitleCardLighting"));
		menu.Set("_background", Add<Sprite2D>(menu, "Background"));
		menu.Set("_backgroundLighting", Add<PointLight2D>(menu, "BackgroundLighting"));
		menu.Set("_swapScene", Add<SwapScene>(menu, "SwapScene"));
		menu.Set("_consoleText", Add<RichTextLabel>(menu, "ConsoleText"));
		return menu;
	}
}
