/*
 * Runs a turn-based menu battle between up to four team members and up to four enemies, polling
 * input once per frame. _Ready wraps each assigned controller in a BattlePlayer, locks its facing
 * and opens the main menu. _Process starts a new async Tick only after the previous one has
 * finished, so a tick that awaits a dialogue or a pause holds back every later tick. Tick acts as
 * a state machine over the public flags below (main menu, fight menu, target choice, items list,
 * examine list, then an enemy phase indexed by enemyTeamFightingBack). Each team member picks one
 * action in turn; after the last, enemies strike back one per tick and the main menu reopens.
 * Health lives in GameState character states, so damage outlasts this node.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Thecablepost.assets.common;
using Thecablepost.assets.common.battle;
using Thecablepost.assets.gui.dialogueCs;
using Thecablepost.assets.gui.hud;

public partial class Battle : Node2D
{
	/// <summary>
	/// Slots left null are skipped in _Ready, so myTeam keeps slot order with the gaps closed up.
	/// </summary>
	[Export]
	[ExportCategory("My Team")]
	private CharacterController myTeamMember1 = null;

	[Export]
	private CharacterController myTeamMember2 = null;

	[Export]
	private CharacterController myTeamMember3 = null;

	[Export]
	private CharacterController myTeamMember4 = null;

	/// <summary>
	/// Hidden at start and after the enemy phase, shown when Fight is chosen.
	/// </summary>
	[Export]
	private CharacterHud myTeamCharacterHud = null;

	/// <summary>
	/// Null slots are skipped here too, so enemyTeam indices, not slot numbers, drive
	/// chosenWhoToAttack, enemyTeamFightingBack and the four attack labels; with slot 1 empty, the
	/// first label names slot 2's enemy.
	/// </summary>
	[Export]
	[ExportCategory("Enemy Team")]
	private CharacterController enemyTeamMember1 = null;

	[Export]
	private CharacterController enemyTeamMember2 = null;

	[Export]
	private CharacterController enemyTeamMember3 = null;

	[Export]
	private CharacterController enemyTeamMember4 = null;

	/// <summary>
	/// Filled once in _Ready and never changed afterwards, so a dead enemy keeps its index and
	/// stays selectable.
	/// </summary>
	private List<BattlePlayer> myTeam = new List<BattlePlayer>();
	private List<BattlePlayer> enemyTeam = new List<BattlePlayer>();

	/// <summary>
	/// All four slots go into examineOptions, nulls included, so index i always matches option i+1;
	/// the examine cursor treats the first null as the end of the list.
	/// </summary>
	[Export]
	[ExportCategory("Examine options")]
	private ExamineOption examineOption1 = null;

	[Export]
	private ExamineOption examineOption2 = null;

	[Export]
	private ExamineOption examineOption3 = null;

	[Export]
	private ExamineOption examineOption4 = null;

	private List<ExamineOption> examineOptions = new List<ExamineOption>();

	// Battle UI
	[Export]
	[ExportCategory("Battle UI")]
	private AnimatedSprite2D FightButtonBg = null;
	[Export]
	private RichTextLabel FightButtonTxt = null;

	[Export]
	private AnimatedSprite2D ExamineButtonBg = null;
	[Export]
	private RichTextLabel ExamineButtonTxt = null;

	[Export]
	private AnimatedSprite2D RunAwayButtonBg = null;
	[Export]
	private RichTextLabel RunAwayButtonTxt = null;

	// Fight UI
	[Export]
	[ExportCategory("Fight UI")]
	private CanvasGroup FightUiContainer = null;
	[Export]
	private AnimatedSprite2D FightUiBg = null;
	[Export]
	private RichTextLabel FightUiAttackTxt = null;
	[Export]
	private RichTextLabel FightUiDefendTxt = null;
	[Export]
	private RichTextLabel FightUiMechanismsTxt = null;
	[Export]
	private RichTextLabel FightUiItemsTxt = null;

	[Export]
	[ExportCategory("Attack UI")]
	private CanvasGroup AttackUiContainer = null;
	[Export]
	private RichTextLabel AttackEnemyTeamMember1 = null;
	[Export]
	private RichTextLabel AttackEnemyTeamMember2 = null;
	[Export]
	private RichTextLabel AttackEnemyTeamMember3 = null;
	[Export]
	private RichTextLabel AttackEnemyTeamMember4 = null;

	[Export]
	[ExportCategory("Items UI")]
	private CanvasGroup ItemsUiContainer = null;
	[Export]
	private RichTextLabel ItemsLabel = null;

	[Export]
	[ExportCategory("Examine UI")]
	private CanvasGroup ExamineUiContainer = null;
	[Export]
	private RichTextLabel ExamineUiOption1 = null;
	[Export]
	private RichTextLabel ExamineUiOption2 = null;
	[Export]
	private RichTextLabel ExamineUiOption3 = null;
	[Export]
	private RichTextLabel ExamineUiOption4 = null;

	/// <summary>
	/// With CanFlee set, Run Away emits OnFlee and has swapScene load swapScenePath; without it a
	/// dialogue refuses. swapScene also loads _winScenePath after a win.
	/// </summary>
	[ExportCategory("Fleeing")]
	[Export]
	private bool CanFlee = false;
	[Export]
	private SwapScene swapScene = null;
	[Export]
	private string swapScenePath = "";

	[Export]
	[ExportCategory("Menu Sounds")]
	private AudioStreamPlayer _menuSelectSfx;

	[Export]
	private AudioStreamPlayer _menuConfirmSfx;

	[Export]
	private AudioStreamPlayer _menuReturnSfx;

	[Export]
	[ExportCategory("Battle Sounds")]
	private AudioStreamPlayer _hitSfx;

	[Export]
	private AudioStreamPlayer _killingStrikeSfx;

	/// <summary>
	/// Both signals are emitted just before the scene swap starts.
	/// </summary>
	[Signal]
	public delegate void OnWinEventHandler();
	[Signal]
	public delegate void OnFleeEventHandler();

	/// <summary>
	/// Optional; hidden in _Ready and shown on every tick once won is set.
	/// </summary>
	[Export]
	[ExportCategory("Win State")]
	private CanvasItem _youWonScreen;

	[Export]
	private string _winScenePath = "";


	private Random _random = new Random();
	
	/// <summary>
	/// The playerChoosing* flags select which menu Tick handles; each confirm handler returns at
	/// once so that only one transition happens per tick.
	/// </summary>
	public bool playerChoosingMainOption = false;
	public string chosenMainOption = "FIGHT";

	/// <summary>
	/// Index into myTeam of the member now picking an action, or -1 outside the fight phase; it
	/// moves up by one after each Defend, Attack or item use.
	/// </summary>
	public int playerChoosingSubOptionForCharacter = -1;

	public bool playerChoosingFightOption = false;
	public string chosenFightOption = "ATTACK";

	public bool playerChoosingWhoToAttack = false;
	public int chosenWhoToAttack = 0;

	public bool playerChoosingItem = false;
	public int chosenItemToUse = 0;

	/// <summary>
	/// -1 while the examine list is closed, otherwise an index 0 to 3 into examineOptions.
	/// </summary>
	public int playerChoosingExamineOption = -1;

	/// <summary>
	/// -1 except during the enemy phase, where it is the enemyTeam index of the enemy that strikes
	/// on the next tick.
	/// </summary>
	public int enemyTeamFightingBack = -1;

	/// <summary>
	/// Held state from the previous tick, used to turn held actions into single presses.
	/// </summary>
	private bool _upLast = false;
	private bool _downLast = false;
	private bool _leftLast = false;
	private bool _rightLast = false;
	private bool _enterLast = false;
	private bool _backLast = false;
	
	/// <summary>
	/// _Process is async void and is called every frame whatever awaits are pending, so this flag
	/// keeps ticks from overlapping.
	/// </summary>
	private bool readyForNextTick = false;

	/// <summary>
	/// Once set, Tick only updates the held-key state and returns.
	/// </summary>
	private bool lost = false;
	private bool won = false;

	public override void _Ready()
	{
		if(myTeamMember1 != null) {
			myTeam.Add(new BattlePlayer{CharacterController = myTeamMember1});
		}
		if(myTeamMember2 != null) {
			myTeam.Add(new BattlePlayer{CharacterController = myTeamMember2});
		}
		if(myTeamMember3 != null) {
			myTeam.Add(new BattlePlayer{CharacterController = myTeamMember3});
		}
		if(myTeamMember4 != null) {
			myTeam.Add(new BattlePlayer{CharacterController = myTeamMember4});
		}
		
		if(enemyTeamMember1 != null) {
			enemyTeam.Add(new BattlePlayer{CharacterController = enemyTeamMember1});
		}
		if(enemyTeamMember2 != null) {
			enemyTeam.Add(new BattlePlayer{CharacterController = enemyTeamMember2});
		}
		if(enemyTeamMember3 != null) {
			enemyTeam.Add(new BattlePlayer{CharacterController = enemyTeamMember3});
		}
		if(enemyTeamMember4 != null) {
			enemyTeam.Add(new BattlePlayer{CharacterController = enemyTeamMember4});
		}

		examineOptions.Add(examineOption1);
		examineOptions.Add(examineOption2);
		examineOptions.Add(examineOption3);
		examineOptions.Add(examineOption4);

		// Team members face up and enemies face down, and both switch to battle animations.
		foreach(BattlePlayer battlePlayer in myTeam) {
			battlePlayer.CharacterController.LockTo(Vector2.Up);
			battlePlayer.CharacterController.HasStringSwapAnimations = false;
			battlePlayer.CharacterController.UseBattleAnimation = true;
		}

		foreach(BattlePlayer battlePlayer in enemyTeam) {
			battlePlayer.CharacterController.LockTo(Vector2.Down);
			battlePlayer.CharacterController.HasStringSwapAnimations = false;
			battlePlayer.CharacterController.UseBattleAnimation = true;
		}

		playerChoosingMainOption = true;
		myTeamCharacterHud.Visible = false;
		myTeamCharacterHud.ForceOpenCard = true;

		if(_youWonScreen != null) {
			_youWonScreen.Visible = false;
		}

		// Set last, so no tick runs before both teams and the examine list are built.
		readyForNextTick = true;
	}

	public override async void _Process(double delta)
	{
		if(!readyForNextTick) {
			return;
		}
		readyForNextTick = false;
		await DoTick();
	}

	/// <summary>
	/// Re-arms readyForNextTick only after the whole Tick, including its sleeps, dialogues and
	/// scene swaps, has completed.
	/// </summary>
	public async Task DoTick()
	{
		await Tick();
		readyForNextTick = true;
	}

	public async Task Tick()
	{
		bool upNow = Input.GetActionStrength("Game_Forward") > 0;
		bool downNow = Input.GetActionStrength("Game_Backward") > 0;
		bool leftNow = Input.GetActionStrength("Game_Left") > 0;
		bool rightNow = Input.GetActionStrength("Game_Right") > 0;
		bool enterNow = Input.GetActionStrength("Menu_Enter") > 0;
		bool backNow = Input.GetActionStrength("Menu_Back") > 0;

		// A press counts only on the tick where the action goes from released to held; holding
		// Enter for three frames gives enter true on the first frame only.
		bool up = upNow && !this._upLast;
		bool down = downNow && !this._downLast;
		bool left = leftNow && !this._leftLast;
		bool right = rightNow && !this._rightLast;
		bool enter = enterNow && !this._enterLast;
		bool back = backNow && !this._backLast;

		// Updated before the early returns, so a key still held when the state changes does not
		// count as a second press.
		this._upLast = upNow;
		this._downLast = downNow;
		this._leftLast = leftNow;
		this._rightLast = rightNow;
		this._enterLast = enterNow;
		this._backLast = backNow;

		if(this.lost) {
			return;
		}

		// After a win the screen stays up until Enter, which emits OnWin and swaps to
		// _winScenePath.
		if(this.won) {
			if(_youWonScreen != null) {
				_youWonScreen.Visible = true;
			}

			if(enter) {
				_menuConfirmSfx?.Play();
				this.EmitSignal(SignalName.OnWin);

				swapScene.TargetScenePath = _winScenePath;
				await swapScene.TriggerSwap();
			}
			return;
		}

		// Button visibility follows the flag on every tick, so the buttons hide as soon as a
		// submenu opens.
		FightButtonTxt.Visible = playerChoosingMainOption;
		FightButtonBg.Visible = playerChoosingMainOption;
		ExamineButtonTxt.Visible = playerChoosingMainOption;
		ExamineButtonBg.Visible = playerChoosingMainOption;
		RunAwayButtonTxt.Visible = playerChoosingMainOption;
		RunAwayButtonBg.Visible = playerChoosingMainOption;
		if(playerChoosingMainOption) {
			if(enter) {
				_menuConfirmSfx?.Play();
				playerChoosingMainOption = false;
				// Fight starts the per-member loop at myTeam index 0 and shows the HUD with that
				// member's character.
				if(chosenMainOption == "FIGHT") {
					playerChoosingFightOption = true;
					playerChoosingSubOptionForCharacter = 0;
					myTeamCharacterHud.Visible = true;
					myTeamCharacterHud.ChangeCharacter(myTeam.First().CharacterController.Character, true);
				} else if(chosenMainOption == "EXAMINE") {
					playerChoosingExamineOption = 0;
					// With nothing to examine, the main menu stays open
					if(examineOption1 == null) {
						playerChoosingExamineOption = -1;
						playerChoosingMainOption = true;
					}
				} else if(chosenMainOption == "RUN_AWAY") {
					// The refusal dialogue is awaited, so no other tick runs until it is
					// dismissed; the main menu then reopens.
					if(this.CanFlee) {
						this.EmitSignal(SignalName.OnFlee);
						
						swapScene.TargetScenePath = swapScenePath;
						await swapScene.TriggerSwap();
					} else {
						DialogueCsManager dialogue = new DialogueCsManager(this);
						await dialogue.RunDialogue(
							TheCablePostDialogueFrames.Empty,
							"",
							"You cannot run away from this battle",
							"Ok",
							"",
							10,
							100,
							0,
							0
						);
						dialogue.Close();
						this.playerChoosingMainOption = true;
					}
				}
				// Returning here keeps the same enter press from also confirming the menu that was
				// just opened later in this tick.
				return;
			} else if(left) {
				_menuSelectSfx?.Play();
				// Left cycles FIGHT, RUN_AWAY, EXAMINE; Right cycles the other way.
				chosenMainOption = chosenMainOption switch {
					"FIGHT" => "RUN_AWAY",
					"EXAMINE" => "FIGHT",
					"RUN_AWAY" => "EXAMINE",
					_ => chosenMainOption
				};
			} else if(right) {
				_menuSelectSfx?.Play();
				chosenMainOption = chosenMainOption switch {
					"FIGHT" => "EXAMINE",
					"EXAMINE" => "RUN_AWAY",
					"RUN_AWAY" => "FIGHT",
					_ => chosenMainOption
				};
			}
			// Labels are BBCode; the chosen entry is framed with arrows, as in " > Fight! < ".
			FightButtonTxt.Text = "[center]" + (chosenMainOption == "FIGHT" ? " > " : "") + "Fight!" + (chosenMainOption == "FIGHT" ? " < " : "");
			ExamineButtonTxt.Text = "[center]" + (chosenMainOption == "EXAMINE" ? " > " : "") + "Examine..." + (chosenMainOption == "EXAMINE" ? " < " : "");
			RunAwayButtonTxt.Text = "[center]" + (chosenMainOption == "RUN_AWAY" ? " > " : "") + "Run Away!" + (chosenMainOption == "RUN_AWAY" ? " < " : "");
		}
		
		FightUiContainer.Visible = playerChoosingFightOption;
		if(playerChoosingFightOption) {
			if(enter) {
				_menuConfirmSfx?.Play();
				playerChoosingFightOption = false;
				if(chosenFightOption == "ATTACK") {
					playerChoosingWhoToAttack = true;
					chosenWhoToAttack = 0;
				} else if(chosenFightOption == "DEFEND") {
					// IsDefending stays set until an enemy strikes this member, and it halves that
					// hit.
					myTeam[playerChoosingSubOptionForCharacter].CharacterController.IsDefending = true;
					playerChoosingFightOption = true;
					playerChoosingSubOptionForCharacter++;
					// After the last member has acted, the enemy phase starts with enemy 0 on the
					// next tick.
					if(playerChoosingSubOptionForCharacter >= myTeam.Count) {
						playerChoosingFightOption = false;
						playerChoosingSubOptionForCharacter = -1;
						enemyTeamFightingBack = 0;
					}
					await TheCablePostUtils.Sleep(800);
				} else if(chosenFightOption == "MECHANISMS") {
					// Nothing to do yet, so the fight menu stays open
					playerChoosingFightOption = true;
				} else if(chosenFightOption == "ITEMS") {
					playerChoosingItem = true;
					chosenItemToUse = 0;
				} else {
					throw new Exception("Unknown fight option: " + chosenFightOption);
				}
				return;
			} else if(up) {
				_menuSelectSfx?.Play();
				// Down walks ATTACK, DEFEND, MECHANISMS, ITEMS; Up walks the same ring backwards.
				chosenFightOption = chosenFightOption switch {
					"ATTACK" => "ITEMS",
					"ITEMS" => "MECHANISMS",
					"MECHANISMS" => "DEFEND",
					"DEFEND" => "ATTACK",
					_ => chosenFightOption
				};
			}
			else if(down) {
				_menuSelectSfx?.Play();
				chosenFightOption = chosenFightOption switch {
					"ATTACK" => "DEFEND",
					"DEFEND" => "MECHANISMS",
					"MECHANISMS" => "ITEMS",
					"ITEMS" => "ATTACK",
					_ => chosenFightOption
				};
			}
			FightUiAttackTxt.Text = "[center]" + (chosenFightOption == "ATTACK" ? " > " : "") + "Attack" + (chosenFightOption == "ATTACK" ? " < " : "");
			FightUiDefendTxt.Text = "[center]" + (chosenFightOption == "DEFEND" ? " > " : "") + "Defend" + (chosenFightOption == "DEFEND" ? " < " : "");
			FightUiMechanismsTxt.Text = "[center]" + (chosenFightOption == "MECHANISMS" ? " > " : "") + "Mechanisms" + (chosenFightOption == "MECHANISMS" ? " < " : "");
			FightUiItemsTxt.Text = "[center]" + (chosenFightOption == "ITEMS" ? " > " : "") + "Items" + (chosenFightOption == "ITEMS" ? " < " : "");
		}
		
		AttackUiContainer.Visible = playerChoosingWhoToAttack;
		if(playerChoosingWhoToAttack) {
			if(enter) {
				_menuConfirmSfx?.Play();
				AttackUiContainer.Visible = false;
				playerChoosingWhoToAttack = false;

				CharacterState myCharacterState = GameState.Instance.GetCharacterState(myTeam[playerChoosingSubOptionForCharacter].CharacterController.Character);
				CharacterState enemyCharacterState = GameState.Instance.GetCharacterState(enemyTeam[chosenWhoToAttack].CharacterController.Character);

				// A negative WeaponSlot means no weapon; otherwise the inventory slot is read, and
				// an empty slot also counts as no weapon.
				ItemType? weapon = myCharacterState.WeaponSlot < 0 ? null : GameState.Instance.InventoryState.Slots[myCharacterState.WeaponSlot];

				// Damage is 10, plus 10 with a weapon, then halved by integer division if the
				// target defends: armed against a defender gives 20/2 = 10, unarmed gives 10/2 =
				// 5.
				int attackDamage = 10;

				if(weapon != null) {
					attackDamage += 10;
				}

				if(enemyTeam[chosenWhoToAttack].CharacterController.IsDefending) {
					attackDamage /= 2;
				}

				// SubtractHealth reports whether the hit killed, which picks the killing-strike
				// sound over the normal hit sound.
				bool enemyKilled = enemyCharacterState.SubtractHealth(attackDamage);
				if(enemyKilled) {
					_killingStrikeSfx?.Play();
				} else {
					_hitSfx?.Play();
				}

				// The attacker always animates; a defending target gets no damage animation.
				myTeam[playerChoosingSubOptionForCharacter].CharacterController.AttackAnimationScheduled = true;
				if(!enemyTeam[chosenWhoToAttack].CharacterController.IsDefending) {
					enemyTeam[chosenWhoToAttack].CharacterController.DamageAnimationScheduled = true;
				}

				playerChoosingFightOption = true;
				playerChoosingSubOptionForCharacter++;
				if(playerChoosingSubOptionForCharacter >= myTeam.Count) {
					playerChoosingFightOption = false;
					playerChoosingSubOptionForCharacter = -1;
					enemyTeamFightingBack = 0;
				}

				// The pause lets the animations play before the win check, which needs every
				// enemy's health at zero or below.
				await TheCablePostUtils.Sleep(2000);

				bool allEnemiesDead = enemyTeam.All(enemy => GameState.Instance.GetCharacterState(enemy.CharacterController.Character).GetHealth() <= 0);
				if(allEnemiesDead) {
					won = true;
					return;
				}
				return;

			} else if(up || down) {
				_menuSelectSfx?.Play();
				// Targets sit in a grid, 0 1 over 2 3: Up/Down swaps rows (0 and 2, 1 and 3) and
				// falls back to 0 when the partner is missing, so with three enemies Down from 1
				// goes to 0.
				chosenWhoToAttack = chosenWhoToAttack switch {
					0 => enemyTeam.Count > 2 ? 2 : 0,
					2 => 0,
					1 => enemyTeam.Count > 3 ? 3 : 0,
					3 => enemyTeam.Count > 1 ? 1 : 0,
					_ => chosenWhoToAttack
				};
			}
			// A separate if, not else if, so a vertical and a horizontal press on the same tick
			// both apply, vertical first; Left/Right swaps columns (0 and 1, 2 and 3) with the
			// same fallback to 0.
			if(left || right) {
				_menuSelectSfx?.Play();
				chosenWhoToAttack = chosenWhoToAttack switch {
					0 => enemyTeam.Count > 1 ? 1 : 0,
					1 => 0,
					2 => enemyTeam.Count > 3 ? 3 : 0,
					3 => enemyTeam.Count > 2 ? 2 : 0,
					_ => chosenWhoToAttack
				};
			}
			// Labels past the enemy count are blanked so leftovers from the scene do not show.
			if(enemyTeam.Count > 0) {
				AttackEnemyTeamMember1.Text = "[center]" + (chosenWhoToAttack == 0 ? " > " : "") + GameState.Instance.GetCharacterState(enemyTeam[0].CharacterController.Character).Name + (chosenWhoToAttack == 0 ? " < " : "");
			} else {
				AttackEnemyTeamMember1.Text = "";
			}
			
			if(enemyTeam.Count > 1) {
				AttackEnemyTeamMember2.Text = "[center]" + (chosenWhoToAttack == 1 ? " > " : "") + GameState.Instance.GetCharacterState(enemyTeam[1].CharacterController.Character).Name + (chosenWhoToAttack == 1 ? " < " : "");
			} else {
				AttackEnemyTeamMember2.Text = "";
			}

			if(enemyTeam.Count > 2) {
				AttackEnemyTeamMember3.Text = "[center]" + (chosenWhoToAttack == 2 ? " > " : "") + GameState.Instance.GetCharacterState(enemyTeam[2].CharacterController.Character).Name + (chosenWhoToAttack == 2 ? " < " : "");
			} else {
				AttackEnemyTeamMember3.Text = "";
			}

			if(enemyTeam.Count > 3) {
				AttackEnemyTeamMember4.Text = "[center]" + (chosenWhoToAttack == 3 ? " > " : "") + GameState.Instance.GetCharacterState(enemyTeam[3].CharacterController.Character).Name + (chosenWhoToAttack == 3 ? " < " : "");
			} else {
				AttackEnemyTeamMember4.Text = "";
			}
		}

		ItemsUiContainer.Visible = playerChoosingItem;
		if(playerChoosingItem) {

			// The cursor wraps within 0 to 9, ten entries, independent of how many slots the label
			// lists.
			if(up) {
				_menuSelectSfx?.Play();
				chosenItemToUse--;
				if(chosenItemToUse < 0) {
					chosenItemToUse = 9;
				}
			}
			if(down) {
				_menuSelectSfx?.Play();
				chosenItemToUse++;
				if(chosenItemToUse > 9) {
					chosenItemToUse = 0;
				}
			}

			// Back returns to the fight menu for the same member, who has not spent a turn.
			if(back) {
				_menuReturnSfx?.Play();
				playerChoosingFightOption = true;
				chosenItemToUse = 0;
				playerChoosingItem = false;
				return;
			}

			if(enter) {
				CharacterState myCharacterState = GameState.Instance.GetCharacterState(myTeam[playerChoosingSubOptionForCharacter].CharacterController.Character);
				ItemType? chosenItemType = GameState.Instance.InventoryState.Slots[chosenItemToUse];
				// Empty slots give no details, so Enter on them does nothing: no sound, and the
				// list stays open.
				ItemDetails? itemDetails = chosenItemType.GetItemDetails();
				if(itemDetails != null) {
					_menuConfirmSfx?.Play();
					// OnUse gets the user's state and the slot index; the slot is emptied only if
					// the result says Consumed, and an item without OnUse still spends the turn.
					if(itemDetails.Value.OnUse != null) {
						ItemUseResult result = itemDetails.Value.OnUse(myCharacterState, chosenItemToUse);
						if(result.Consumed) {
							GameState.Instance.InventoryState.Slots[chosenItemToUse] = null;
						}

					}

					// Advances to the next member exactly as Attack and Defend do, starting the
					// enemy phase after the last.
					chosenItemToUse = 0;
					playerChoosingItem = false;
					playerChoosingFightOption = true;
					playerChoosingSubOptionForCharacter++;
					if(playerChoosingSubOptionForCharacter >= myTeam.Count) {
						playerChoosingFightOption = false;
						playerChoosingSubOptionForCharacter = -1;
						enemyTeamFightingBack = 0;
					}
					await TheCablePostUtils.Sleep(800);
					return;
				}
			}

			// Rebuilt on every tick, one line per inventory slot, with "(Empty)" for slots without
			// details.
			string txt = "[center]\n";
			for(int i = 0; i < GameState.Instance.InventoryState.Slots.Length; i++) {
				if(i == chosenItemToUse) {
					txt += "> ";
				}

				var itemDetails = GameState.Instance.InventoryState.Slots[i].GetItemDetails();
				if(itemDetails == null) {
					txt += "(Empty)";
				} else {
					txt += itemDetails.Value.Name;
				}

				if(i == chosenItemToUse) {
					txt += " <";
				}

				txt += "\n";
			}
			ItemsLabel.Text = txt;
		}

		// The enemy phase handles one enemy per tick, and the 2000 ms pause below spaces the
		// strikes.
		if(enemyTeamFightingBack >= 0) {


			// Random.Next excludes its upper bound, so each team member is an equally likely
			// target.
			int randomMyCharacterIndex = _random.Next(0, myTeam.Count);
			CharacterState randomMyCharacterState = GameState.Instance.GetCharacterState(myTeam[randomMyCharacterIndex].CharacterController.Character);
			CharacterState enemyCharacterState = GameState.Instance.GetCharacterState(enemyTeam[enemyTeamFightingBack].CharacterController.Character);
			// Enemy damage is a flat 10 with no weapon bonus, halved to 5 against a defending
			// member.
			int attackDamage = 10;
			if(myTeam[randomMyCharacterIndex].CharacterController.IsDefending) {
				attackDamage /= 2;
			}
			bool playerKilled = randomMyCharacterState.SubtractHealth(attackDamage);
			if(playerKilled) {
				_killingStrikeSfx?.Play();
			} else {
				_hitSfx?.Play();
			}

			enemyTeam[enemyTeamFightingBack].CharacterController.AttackAnimationScheduled = true;
			if(!myTeam[randomMyCharacterIndex].CharacterController.IsDefending) {
				myTeam[randomMyCharacterIndex].CharacterController.DamageAnimationScheduled = true;
			}

			await TheCablePostUtils.Sleep(2000);

			// Only the struck member drops Defend; other defenders keep it for later strikes.
			myTeam[randomMyCharacterIndex].CharacterController.IsDefending = false;


			// After the last enemy the HUD hides and the main menu reopens; chosenMainOption keeps
			// its last value.
			enemyTeamFightingBack++;
			if(enemyTeamFightingBack >= enemyTeam.Count) {
				enemyTeamFightingBack = -1;
				myTeamCharacterHud.Visible = false;
				this.playerChoosingMainOption = true;
			}

			// Losing depends on the health of the Characters.ANTEN state; at zero or below the
			// death screen opens and lost stops later ticks.
			for(int i = 0; i < myTeam.Count; i++) {
				if(GameState.Instance.GetCharacterState(Characters.ANTEN).GetHealth() <= 0) {
					TheCablePostUtils.GoDeathScreen(this);
					lost = true;
					break;
				}
			}
		} else {
			// The examine list is only handled outside the enemy phase.
			ExamineUiContainer.Visible = playerChoosingExamineOption != -1;
			if(playerChoosingExamineOption != -1) {

				if(examineOption1 != null) {
					ExamineUiOption1.Text = "[center]" + (playerChoosingExamineOption == 0 ? "> " : "") + examineOption1.Name + (playerChoosingExamineOption == 0 ? " <" : "");
				} else {
					ExamineUiOption1.Text = "";
				}
				if(examineOption2 != null) {
					ExamineUiOption2.Text = "[center]" + (playerChoosingExamineOption == 1 ? "> " : "") + examineOption2.Name + (playerChoosingExamineOption == 1 ? " <" : "");
				} else {
					ExamineUiOption2.Text = "";
				}
				if(examineOption3 != null) {
					ExamineUiOption3.Text = "[center]" + (playerChoosingExamineOption == 2 ? "> " : "") + examineOption3.Name + (playerChoosingExamineOption == 2 ? " <" : "");
				} else {
					ExamineUiOption3.Text = "";
				}
				if(examineOption4 != null) {
					ExamineUiOption4.Text = "[center]" + (playerChoosingExamineOption == 3 ? "> " : "") + examineOption4.Name + (playerChoosingExamineOption == 3 ? " <" : "");
				} else {
					ExamineUiOption4.Text = "";
				}

				// Up from 0 wraps to the last option set among slots 2 to 4: with only options 1
				// and 2 set, Up from 0 lands on 1.
				if(up) {
					_menuSelectSfx?.Play();
					playerChoosingExamineOption--;
					if(playerChoosingExamineOption == -1) {
						playerChoosingExamineOption = 3;
						if(examineOption4 == null) {
							playerChoosingExamineOption = 2;
						}
						if(examineOption3 == null) {
							playerChoosingExamineOption = 1;
						}
						if(examineOption2 == null) {
							playerChoosingExamineOption = 0;
						}
					}
				}
				if(down) {
					_menuSelectSfx?.Play();
					playerChoosingExamineOption++;
					// Down past index 3 or onto a null slot wraps back to 0.
					if(playerChoosingExamineOption > examineOptions.Count - 1 || examineOptions[playerChoosingExamineOption] == null) {
						playerChoosingExamineOption = 0;
					}
				}

				// Shows up to three pages under the option's name; Dialogue2 and Dialogue3 are
				// skipped when blank.
				if(enter) {
					_menuConfirmSfx?.Play();
					ExamineUiContainer.Visible = false;
					DialogueCsManager dialogue = new DialogueCsManager(this);
					await dialogue.RunDialogue(
						TheCablePostDialogueFrames.Empty,
						examineOptions[playerChoosingExamineOption].Name,
						examineOptions[playerChoosingExamineOption].Dialogue1,
						"Next",
						"",
						10,
						100,
						0,
						0
						);
					if(!string.IsNullOrWhiteSpace(examineOptions[playerChoosingExamineOption].Dialogue2)) {
						await dialogue.RunDialogue(
							TheCablePostDialogueFrames.Empty,
							examineOptions[playerChoosingExamineOption].Name,
							examineOptions[playerChoosingExamineOption].Dialogue2,
							"Next",
							"",
							10,
							100,
							0,
							0
							);
					}
					if(!string.IsNullOrWhiteSpace(examineOptions[playerChoosingExamineOption].Dialogue3)) {
						await dialogue.RunDialogue(
							TheCablePostDialogueFrames.Empty,
							examineOptions[playerChoosingExamineOption].Name,
							examineOptions[playerChoosingExamineOption].Dialogue3,
							"Next",
							"",
							10,
							100,
							0,
							0
							);
					}
					
					dialogue.Close();
					// After a brief pause the list closes and the main menu reopens.
					await TheCablePostUtils.Sleep(10);
					playerChoosingExamineOption = -1;
					playerChoosingMainOption = true;
				}
			}
		}
	}



}
