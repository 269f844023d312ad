/*
 * Keeps the HUD menu and the two character cards visible and sized to the window. On ready it
 * loads each character's icon image. On ready and every frame it recomputes visibility from the
 * public Show and InGameMenuOpen flags and from GameState, and each frame it rescales from the
 * viewport size.
 */
using Godot;
using System;
using Thecablepost.assets.common;

namespace Thecablepost.assets.gui.hud;
public partial class Hud : Node
{
	[Export] private Control _menu;
    [Export] public CharacterHud AntenCard;
    [Export] public CharacterHud TeruCard;

    public bool Show = true;

    public bool InGameMenuOpen = false;

	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		foreach(var characterState in GameState.Instance.GetCharacterStates()) {
			characterState.LoadIconImage();
		}
		_menu.Visible = Show;
		// A card shows only if Show is set and that character is in the party, and then only if it
		// is forced open, the menu is open or DangerZone is set.
		AntenCard.Visible = (AntenCard.ForceOpenCard || InGameMenuOpen || GameState.Instance.DangerZone) && Show && GameState.Instance.AntenState.InParty;
		TeruCard.Visible = (TeruCard.ForceOpenCard || InGameMenuOpen || GameState.Instance.DangerZone) && Show && GameState.Instance.TeruState.InParty;
	}

	public CharacterHud GetHudOfCharacter(Characters character) {
        switch (character) {
			case Characters.ANTEN:
				return AntenCard;
			case Characters.TERU:
				return TeruCard;
			default:
				// Any character other than ANTEN or TERU throws.
				throw new Exception("No card on HUD for character: " + character);
		}
    }

    // Called every frame. 'delta' is the elapsed time since the previous frame.
    public override void _Process(double delta)
	{
		_menu.Visible = Show;
		AntenCard.Visible = (AntenCard.ForceOpenCard || InGameMenuOpen || GameState.Instance.DangerZone) && Show && GameState.Instance.AntenState.InParty;
		TeruCard.Visible = (TeruCard.ForceOpenCard || InGameMenuOpen || GameState.Instance.DangerZone) && Show && GameState.Instance.TeruState.InParty;
		// Takes the smaller of the width and height ratios against 1152x648, times 2.5, so a
		// 2304x648 viewport gives min(2, 1) * 2.5 = 2.5.
		var scaling = (Mathf.Min(GetViewport().GetVisibleRect().Size.X / 1152, GetViewport().GetVisibleRect().Size.Y / 648)) * 2.5f;

        // The menu is drawn 1.5 times larger than the cards.
        _menu.Scale = new Vector2(scaling * 1.5f, scaling * 1.5f);

        AntenCard.Scale = new Vector2(scaling, scaling);

        TeruCard.Scale = new Vector2(scaling, scaling);
		
	}
}
