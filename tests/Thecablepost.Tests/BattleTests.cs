/*
 * Drives a Battle node through whole turns by menu input and checks the health, flags, labels and
 * scene changes that follow. Open builds one scene per test: Anten and Teru as the two sides,
 * every sprite, container and label that Battle is handed through Set, an examine option, the swap
 * targets and an exit node. The helpers send each action only once Battle reports it is ready for
 * the next tick, and Until waits on the condition each step should produce. The assertions take
 * both Anten and Teru as starting at 100 health.
 */
using System;
using System.Linq;
using Godot;
using Thecablepost.assets.areas._1_oubliette._1._7.battle;
using Thecablepost.assets.common;
using Thecablepost.assets.common.battle;
using Xunit;

public class BattleTests
{
	private const string WinScene = "res://assets/areas/1_oubliette/1.7/Oubliette1.7.tscn";
	private const string FleeScene = "res://assets/areas/1_oubliette/1.6/Oubliette1.6.tscn";

	/// <summary>
	/// xUnit builds a new BattleTests instance for each test method, so every test gets its own
	/// Game.
	/// </summary>
	private readonly Game _game = new();
	private Battle _battle;
	private CharacterController _anten, _teru;

	/// <summary>
	/// canFlee is written to CanFlee. examinable decides whether the Rubbish option is registered
	/// as examineOption1; it is added as a child either way. twoMembers adds a second Anten at x 40
	/// as myTeamMember2.
	/// </summary>
	private void Open(bool canFlee = false, bool examinable = true, bool twoMembers = false)
	{
		_game.Open(root =>
		{
			_anten = Game.Character(root, "Anten", Characters.ANTEN, 0, 100);
			_teru = Game.Character(root, "Teru", Characters.TERU, 0, 0);
			_battle = new Battle { Name = "Battle" };
			// Set finds members by the string given, so these names must match Battle's members,
			// and renaming one there means renaming it here.
			_battle.Set("myTeamMember1", _anten);
			if (twoMembers) _battle.Set("myTeamMember2", Game.Character(root, "AntenAgain", Characters.ANTEN, 40, 100));
			_battle.Set("enemyTeamMember1", _teru);
			_battle.Set("myTeamCharacterHud", MenuAndHudTests.Card(_battle, "Hud", Characters.ANTEN));
			foreach (string name in new[] { "FightButtonBg", "ExamineButtonBg", "RunAwayButtonBg", "FightUiBg" })
			{
				_battle.Set(name, Scenes.Add<AnimatedSprite2D>(_battle, name));
			}
			foreach (string name in new[] { "FightUiContainer", "AttackUiContainer", "ItemsUiContainer", "ExamineUiContainer" })
			{
				_battle.Set(name, Scenes.Add<CanvasGroup>(_battle, name));
			}
			foreach (string name in new[] { "FightButtonTxt", "ExamineButtonTxt", "RunAwayButtonTxt", "FightUiAttackTxt", "FightUiDefendTxt",
				"FightUiMechanismsTxt", "FightUiItemsTxt", "AttackEnemyTeamMember1", "AttackEnemyTeamMember2", "AttackEnemyTeamMember3",
				"AttackEnemyTeamMember4", "ItemsLabel", "ExamineUiOption1", "ExamineUiOption2", "ExamineUiOption3", "ExamineUiOption4" })
			{
				_battle.Set(name, Scenes.Add<RichTextLabel>(_battle, name));
			}
			var examine = new ExamineOption { Name = "Rubbish", Dialogue1 = "A pile of cables.", Dialogue2 = "Some still spark.", Dialogue3 = "" };
			_battle.AddChild(examine);
			if (examinable) _battle.Set("examineOption1", examine);
			_battle.Set("CanFlee", canFlee);
			_battle.Set("swapScene", Scenes.Add<SwapScene>(_battle, "SwapScene"));
			_battle.Set("swapScenePath", FleeScene);
			// A plain Node2D stands for the win screen; the first test polls its Visible flag to
			// know the screen is up.
			_battle.Set("_youWonScreen", Scenes.Add<Node2D>(_battle, "YouWon"));
			_battle.Set("_winScenePath", WinScene);
			root.AddChild(_battle);
			var exit = new Ob1_7_1ExitBattle { Name = "ExitBattle" };
			exit.Set("_battle", _battle);
			root.AddChild(exit);
		});
		Game.Hold("Debug_Skip");
	}

	/// <summary>
	/// Press and WaitForMainMenu gate on this flag, so no action is sent while Battle is still
	/// working through a tick.
	/// </summary>
	private bool Ready => _battle.Get("readyForNextTick").As<bool>();
	/// <summary>
	/// Health is read from GameState rather than from the CharacterControllers, so the checks
	/// follow the stored values.
	/// </summary>
	private int AntenHealth => GameState.Instance.AntenState.GetHealth();
	private int TeruHealth => GameState.Instance.TeruState.GetHealth();

	/// <summary>Presses each action once the battle waits for input.</summary>
	private void Press(params string[] actions)
	{
		foreach (string action in actions)
		{
			// Each action waits for its own ready state, so one Press call can walk several menu
			// levels in order.
			_game.Until(() => Ready, what: "the battle to take input");
			_game.Press(action);
		}
	}

	/// <summary>
	/// Ready alone is not enough. playerChoosingMainOption must also hold, which tells the main
	/// menu apart from the fight, attack and examine submenus.
	/// </summary>
	private void WaitForMainMenu() => _game.Until(() => Ready && _battle.playerChoosingMainOption, what: "the main menu");

	/// <summary>
	/// GetParsedText drops BBCode tags, so assertions can look for plain markers such as "&gt;
	/// Fight! &lt;" around the highlighted choice.
	/// </summary>
	private string Label(string name) => _battle.GetNode<RichTextLabel>(name).GetParsedText();

	[Fact]
	public void AttackingUntilTheEnemyFallsWinsTheBattle()
	{
		Open();
		// Teru drops from 100 to 20, so two attacks of 10 finish the fight: 20 to 10 in the first
		// round and 10 to 0 in the second.
		GameState.Instance.TeruState.SubtractHealth(80);
		bool won = false;
		_battle.OnWin += () => won = true;

		WaitForMainMenu();
		_game.Frame();
		Assert.Contains("> Fight! <", Label("FightButtonTxt"));
		// The first Enter picks Fight on the main menu and the second picks Attack, which brings
		// up the target list with Teru highlighted.
		Press("Menu_Enter", "Menu_Enter");
		Assert.Contains("> Teru <", Label("AttackEnemyTeamMember1"));
		Press("Menu_Enter");
		_game.Until(() => TeruHealth == 10);
		// Teru's reply costs Anten 10, from 100 to 90, before the main menu returns.
		_game.Until(() => AntenHealth == 90, what: "the enemy turn");
		WaitForMainMenu();

		Press("Menu_Enter", "Menu_Enter", "Menu_Enter");
		_game.Until(() => _battle.GetNode<Node2D>("YouWon").Visible, what: "the win screen");
		Assert.Equal(0, TeruHealth);
		Assert.Equal(90, AntenHealth);
		// DoneBattle stays false and OnWin does not fire until one more Enter on the win screen;
		// only after that is the scene swapped to WinScene.
		Assert.False(GameState.Instance.DoneBattle);
		Press("Menu_Enter");
		Assert.True(won);
		Assert.True(GameState.Instance.DoneBattle);
		_game.Until(() => _game.Scene.SceneFilePath == WinScene);
	}

	[Fact]
	public void AWeaponDoublesTheDamageAndDefendingHalvesIt()
	{
		Open();
		// With a TestItem in slot 4 set as Anten's weapon, the hit is 20 (100 to 80). With Teru
		// defending, it is halved to 10 (80 to 70).
		GameState.Instance.InventoryState.Slots[4] = ItemType.TestItem;
		GameState.Instance.AntenState.WeaponSlot = 4;
		WaitForMainMenu();
		Press("Menu_Enter", "Menu_Enter", "Menu_Enter");
		_game.Until(() => TeruHealth == 80);
		WaitForMainMenu();
		_teru.IsDefending = true;
		Press("Menu_Enter", "Menu_Enter", "Menu_Enter");
		_game.Until(() => TeruHealth == 70);
	}

	[Fact]
	public void DefendingHalvesTheEnemysHitUntilStruck()
	{
		Open();
		WaitForMainMenu();
		// Game_Backward moves the fight menu from Attack to Defend. With the other tests, the
		// order reads Mechanisms, Defend, Attack, Items, where Backward steps left and Forward
		// steps right.
		Press("Menu_Enter", "Game_Backward");
		Assert.Contains("> Defend <", Label("FightUiDefendTxt"));
		Press("Menu_Enter");
		Assert.True(_anten.IsDefending);
		// Teru's usual 10 is halved to 5 while Anten defends, and the defending flag is cleared
		// once that hit lands.
		_game.Until(() => AntenHealth == 95, what: "the enemy turn");
		WaitForMainMenu();
		Assert.False(_anten.IsDefending);
		Assert.Equal(100, TeruHealth);
	}

	[Fact]
	public void UsingAnItemHealsEmptiesTheSlotAndEndsTheTurn()
	{
		Open();
		GameState.Instance.AntenState.SubtractHealth(30);
		GameState.Instance.InventoryState.Slots[0] = ItemType.HealingPotion;
		WaitForMainMenu();
		// Enter opens Fight, Game_Forward moves from Attack to Items, and Enter opens the item
		// list, where the HealingPotion in slot 0 is labelled Imperfect cell.
		Press("Menu_Enter", "Game_Forward", "Menu_Enter");
		Assert.Contains("> Imperfect cell <", Label("ItemsLabel"));
		Press("Menu_Enter");
		// The slot must already be empty when the press returns.
		Assert.Null(GameState.Instance.InventoryState.Slots[0]);
		_game.Until(() => AntenHealth == 70, what: "the heal and the enemy turn");
		WaitForMainMenu();
	}

	[Fact]
	public void MechanismsLeavesTheFightMenuOpen()
	{
		Open();
		WaitForMainMenu();
		Press("Menu_Enter", "Game_Backward", "Game_Backward");
		Assert.Contains("> Mechanisms <", Label("FightUiMechanismsTxt"));
		Press("Menu_Enter");
		// After five frames the battle is expected to still be in the fight menu, so choosing
		// Mechanisms does not pass the turn.
		_game.Frame(5);
		Assert.True(_battle.playerChoosingFightOption);
		// Two Forward steps lead back from Mechanisms through Defend to Attack.
		Press("Game_Forward", "Game_Forward");
		Assert.Contains("> Attack <", Label("FightUiAttackTxt"));
		Press("Menu_Enter");
		Assert.True(_battle.playerChoosingWhoToAttack);
	}

	[Fact]
	public void ExamineShowsItsPagesThenTheMainMenu()
	{
		Open();
		WaitForMainMenu();
		// Game_Right moves the main menu from Fight to Examine.
		Press("Game_Right", "Menu_Enter");
		Assert.Contains("> Rubbish <", Label("ExamineUiOption1"));
		Press("Menu_Enter");
		// Only the two non-empty pages are answered before the main menu is expected, so the empty
		// Dialogue3 is expected to be skipped.
		_game.Answer("A pile of cables.");
		_game.Answer("Some still spark.");
		WaitForMainMenu();
		// Anten is still at 100, so examining was not followed by an enemy hit.
		Assert.Equal(100, AntenHealth);
	}

	[Fact]
	public void ExamineWithNothingToExamineKeepsTheMainMenu()
	{
		Open(examinable: false);
		WaitForMainMenu();
		// With no examineOption1 set, the last Enter finds nothing to pick. The battle returns to
		// the main menu with Examine still highlighted.
		Press("Game_Right", "Menu_Enter", "Menu_Enter");
		WaitForMainMenu();
		Assert.Equal(-1, _battle.playerChoosingExamineOption);
		Assert.Contains("> Examine... <", Label("ExamineButtonTxt"));
	}

	[Fact]
	public void RunningAwayIsRefusedWhenTheBattleForbidsIt()
	{
		Open();
		WaitForMainMenu();
		// Game_Left moves the main menu from Fight to Run away.
		Press("Game_Left", "Menu_Enter");
		_game.Answer("You cannot run away from this battle");
		WaitForMainMenu();
		// The scene path is still the test scene's, so no swap happened.
		Assert.Equal("res://test_scene.tscn", _game.Scene.SceneFilePath);
	}

	[Fact]
	public void RunningAwaySwapsToTheFleeScene()
	{
		Open(canFlee: true);
		bool fled = false;
		_battle.OnFlee += () => fled = true;
		WaitForMainMenu();
		Press("Game_Left", "Menu_Enter");
		// OnFlee has already fired when Press returns; the swap to FleeScene comes later, so the
		// test waits for it.
		Assert.True(fled);
		_game.Until(() => _game.Scene.SceneFilePath == FleeScene);
	}

	[Fact]
	public void AntenFallingTurnsToTheDeathScreen()
	{
		Open(twoMembers: true);
		// Anten starts at 5, less than Teru's 10-point hit, so that hit takes Anten to 0, the
		// floor shown in HealthRules.
		GameState.Instance.AntenState.SubtractHealth(95);
		WaitForMainMenu();
		Press("Menu_Enter", "Menu_Enter", "Menu_Enter", "Menu_Enter", "Menu_Enter");
		_game.Until(() => _game.Swaps().Any(), what: "the swap");
		// Exactly one swap is expected, to the death screen, even with myTeamMember2 also in the
		// battle.
		Assert.Single(_game.Swaps());
		_game.Until(() => _game.Scene.SceneFilePath == "res://assets/common/death/DeathScreen.tscn");
		Assert.Equal(0, AntenHealth);
	}
}
