/*
 * Base for Area2D triggers that a player-controlled character can activate. Subclasses call
 * SetupInteractable before ProcessInteractable. ProcessInteractable shows or hides a prompt sprite
 * and returns the triggering character. After a trigger, CanTrigger is false, so it fires again
 * only if CanTrigger is set back to true.
 */
using Godot;
using Thecablepost.assets.characters;
using Thecablepost.assets.common;

namespace Thecablepost.assets.common.interactable;

public abstract partial class InteractableCs : Area2D
{
	[Export]
	public bool CanTrigger = true;

	[Export]
	public bool AutomaticTrigger = false;

	/// <summary>
	/// Specifies that a character may trigger this interactable even if they are facing away from it.
	/// </summary>
	[Export]
	public bool BypassLookingAtCheck = false;

	[Export]
	private Node2D _interactSprite = null;
	
	protected void SetupInteractable() {

		// A sprite assigned in the editor is kept. ProcessInteractable uses the sprite without a
		// null check, so setup must run first.
		if (_interactSprite ==  null) {
			_interactSprite = GD.Load<PackedScene>("res://assets/common/interactable/InteractableSprite.tscn")
				.Instantiate<Node2D>();
				AddChild(_interactSprite);
		}

	}

	protected CharacterController ProcessInteractable() {
		
		if (!CanTrigger) {
			_interactSprite.Visible = false;
			return null;
		}

		var playerInRange = PlayerInRange();
		// The prompt is hidden for automatic triggers, since no key press is needed.
		_interactSprite.Visible = CanTrigger && playerInRange != null && !AutomaticTrigger;

		if (playerInRange != null && (AutomaticTrigger || Input.GetActionStrength("Game_Interact") > 0.0f)) {
			CanTrigger = false;
			return playerInRange;
		}

		return null;
	}

	private CharacterController PlayerInRange() {
		var tree = GetTree();
		// Only direct children of the current scene are searched, so characters nested deeper are
		// never found.
		var children = tree.CurrentScene.GetChildren();
		foreach (var child in children)
		{
			if (!(child is CharacterController character)) { continue; }
			if (character.InputMode != CharacterInputMode.Player && character.InputMode != CharacterInputMode.PlayerLeftRight) { continue; }
			if (!OverlapsBody(child)) { continue; }
			// Automatic triggers and bypass skip the facing check; the first character passing all
			// checks is returned.
			if (!(BypassLookingAtCheck || AutomaticTrigger) && !character.LookingAtNode(this)) { continue; }

			return character;
		}

		return null;
	}
}
