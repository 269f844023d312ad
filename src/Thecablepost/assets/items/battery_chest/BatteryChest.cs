using System;
using Godot;
using Thecablepost.assets.common;
using Thecablepost.assets.common.interactable;
using Thecablepost.assets.gui.dialogueCs;
namespace Thecablepost.assets.items.battery_chest {
	public partial class BatteryChest : InteractableCs {
		[Export] private ItemType _itemToGive = ItemType.TestItem;
		
		[Export] private AnimatedSprite2D _sprite;

		[Export] private AudioStreamPlayer _pickUpSfx;

		private bool _opened = false;

		public override void _Ready() {
			SetupInteractable();
		}

		/// <summary>
		/// Runs every frame, but the body acts only on the frame ProcessInteractable returns a
		/// player.
		/// </summary>
		public override async void _Process(double delta) {
			CharacterController player = ProcessInteractable();
			if (player is not null) {
				DialogueCsManager dialogue = new DialogueCsManager(this);
				if (_opened) {
					await dialogue.RunDialogue(TheCablePostDialogueFrames.Empty, "",
						"You have already opened this chest", "Ok");
				}
				else {
					// The open animation and sound play before inventory space is checked, so a
					// full inventory still shows the chest opening.
					_sprite.Play();
					_pickUpSfx?.Play();
					await dialogue.RunDialogue(TheCablePostDialogueFrames.Empty, "",
						"You got: " + ItemTypeUtils.GetItemDetails(_itemToGive).Value.Name, "Ok");
					//This is a bit odd, we open the chest then check if we got space for the item
					if (InventoryUtils.AddToInventory(_itemToGive)) {
						// The chest stays closed when the inventory is full, so the player can
						// come back and try again.
						_opened = true;
					}
					else {
						await dialogue.RunDialogue(TheCablePostDialogueFrames.Empty, "",
							"But your inventory was full", "Ok");
					}
				}

				dialogue.Close();
				// Re-arms the trigger after the dialogue, so a full inventory can be tried again.
				CanTrigger = true;
			}
		}
	}
}
