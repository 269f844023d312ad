/*
 * Plays the death sequence: a three-second pause, then "dead window" sprites pile up over many
 * frames, then a second three-second wait. After that it either goes straight to the main menu or
 * shows a Respawn/MainMenu choice. The choice is driven by inputs that fire once per press. Once a
 * scene change has started, every later frame returns at once.
 */
using Godot;
using System;

namespace Thecablepost.assets.common.death;

public partial class DeathScreen : Node2D
{
	[Export] private CanvasGroup DeathUiContainer = null;
	[Export] private RichTextLabel DeathUiReload = null;
	[Export] private RichTextLabel DeathUiMainMenu = null;
	/// <summary>
	/// 0 selects Respawn and 1 selects MainMenu.
	/// </summary>
	private int _deathOptionSelected = 0;
	
	private int lostWindowCount = 0;
	/// <summary>
	/// This counts down only before the first window appears. After that it is reused, starting
	/// from about zero, as the wait before the menu.
	/// </summary>
	private double holdTimer = 3; 
	[Export] private PackedScene _deadWindow = default;
	private bool startedSceneSwap = false;
	
	private bool _upLast = false;
	private bool _downLast = false;
	private bool _leftLast = false;
	private bool _rightLast = false;
	private bool _enterLast = false;
	private bool _backLast = false;

	private Random _random = new Random();
	public override void _Ready()
	{
		DeathUiContainer.Visible = false;
	}

	public override void _Process(double delta)
	{
		if (startedSceneSwap)
		{
			return;
		}
		
		if (lostWindowCount == 0 && holdTimer > 0)
		{
			holdTimer -= delta;
			return;
		}
		// Game_Forward, Game_Backward
		var actionUp = Input.GetActionStrength("Game_Forward")>0;
		var actionDown = Input.GetActionStrength("Game_Backward")>0;
		var actionLeft = Input.GetActionStrength("Game_Left")>0;
		var actionRight = Input.GetActionStrength("Game_Right")>0;
		var actionEnter = Input.GetActionStrength("Menu_Enter")>0;
		var actionBack = Input.GetActionStrength("Menu_Back")>0;

		// A press counts only on the frame its action goes from released to held, so holding a key
		// does not repeat it.
		var upJustPressed = actionUp && !_upLast;
		var downJustPressed = actionDown && !_downLast;
		var leftJustPressed = actionLeft && !_leftLast;
		var rightJustPressed = actionRight && !_rightLast;
		var enterJustPressed = actionEnter && !_enterLast;
		var backJustPressed = actionBack && !_backLast;

		_upLast = actionUp;
		_downLast = actionDown;
		_leftLast = actionLeft;
		_rightLast = actionRight;
		_enterLast = actionEnter;
		_backLast = actionBack;
		
		// Windows keep spawning until there are 41. Each of the first five has only a 5% chance
		// per frame, and later ones have 80%.
		if (lostWindowCount <= 40 )
		{
			if (lostWindowCount > 4)
			{
				if (_random.NextDouble() < .2)
				{
					return;
				}
			}
			else
			{
				if (_random.NextDouble() < .95)
				{
					return;
				}
			}
			
			var newWindow = _deadWindow.Instantiate<Sprite2D>();
			AddChild(newWindow);
			// The window lands anywhere in a 4608 by 2592 area, which is four times 1152 by 648.
			newWindow.GlobalPosition = new Vector2(
				(float)(_random.NextDouble() * 1152 * 4),
				(float)(_random.NextDouble() * 648 * 4)
			);
			lostWindowCount += 1;
			
			
			
			// Windows 39 to 41 sit at the centre of that area, scaled 8.4 times instead of 3.
			if (lostWindowCount >= 39)
			{
				newWindow.GlobalPosition = new Vector2(2304, 1296);
				newWindow.Scale *= 8.4f;
				
			} else {
				newWindow.Scale *= 3;
			}
		}
		else
		{
			holdTimer+=delta;
			if (holdTimer > 3)
			{
				// A slot of -1 skips the choice. Any other slot is passed to LoadAndStart for
				// Respawn.
				if (GameState.Instance.LoadedFromSlot == -1)
				{
					TheCablePostUtils.GoMainMenu(this);
					startedSceneSwap = true;
				}
				else
				{
					DeathUiContainer.Visible = true;
					// The labels are rebuilt every frame, so the markers follow a toggle on the
					// next frame.
					DeathUiReload.Text = "[center]" + (_deathOptionSelected==0?" > ":"") + "Respawn" + (_deathOptionSelected==0?" < ":"");
					DeathUiMainMenu.Text = "[center]" + (_deathOptionSelected==1?" > ":"") + "MainMenu" + (_deathOptionSelected==1?" < ":"");

					if (leftJustPressed || rightJustPressed)
					{
						_deathOptionSelected = _deathOptionSelected == 0 ? 1 : 0;
					}
					else if (enterJustPressed)
					{
						if (_deathOptionSelected == 0)
						{
							GameState.LoadAndStart(this, GameState.Instance.LoadedFromSlot);
							startedSceneSwap = true;
							return;
						}
						TheCablePostUtils.GoMainMenu(this);
						startedSceneSwap = true;
					}
				}

				
			}
		}
	}
	
}
