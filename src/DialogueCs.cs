using Godot;
using System.Linq;
using System;
using System.Threading.Tasks;
using Thecablepost.assets.common;

public partial class DialogueCs : CanvasLayer
{
	private Control _dialogueContainer;
	private TextureRect _img;
	private TextureRect _dialogueBg; // primary bg, has name plate
	private RichTextLabel _charNameLabel;
	private RichTextLabel _messageLabel;
	private RichTextLabel _optionALabel;
	private RichTextLabel _optionBLabel;
	private TextureButton _optionA;
	private TextureButton _optionB;

	[Export] Texture2D dialogueBgTex;
	[Export] Texture2D dialogueBgTexNoNameplate;
	[Export] AudioStreamPlayer _voiceSfx;

	// optional single "next" prompt
	[Export] RichTextLabel _nextLabel;
	
	private Texture2D[] _frames = Array.Empty<Texture2D>();
	private int _frameIndex = 0;
	private double _frameDelay = 0.5;
	private double _timeOnFrame = 0;

	
	// Components to support "next" is one unified option and not two split
	private bool _leftLast = false;
	private bool _rightLast = false;
	/// <summary>
	/// Starts true so an Enter still held from the previous screen is not read as a fresh press and
	/// does not pick an option at once.
	/// </summary>
	private bool _enterLast = true;
	private bool _selectedAWithKeyboard = false;
	private bool _selectedBWithKeyboard = false;

	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		_dialogueContainer = GetNode<Control>("Dialogue");
		_img = GetNode<TextureRect>("Dialogue/Img");
		_dialogueBg = GetNode<TextureRect>("Dialogue/TextBg");
		_charNameLabel = GetNode<RichTextLabel>("Dialogue/CharacterNameLabel");
		_messageLabel = GetNode<RichTextLabel>("Dialogue/Message");
		_optionALabel = GetNode<RichTextLabel>("Dialogue/OptionButtonA/Label");
		_optionBLabel = GetNode<RichTextLabel>("Dialogue/OptionButtonB/Label");
		_optionA = GetNode<TextureButton>("Dialogue/OptionButtonA");
		_optionB = GetNode<TextureButton>("Dialogue/OptionButtonB");
		
		// the next label is optional
		if (_nextLabel != null)
			_nextLabel.Visible = false;
	}

	// Called every frame. 'delta' is the elapsed time since the previous frame.
	public override void _Process(double delta)
	{
		var scale = 1.8f;
		
		_dialogueContainer.Scale = new Vector2(scale, scale);

		// Animation controls
		if (_frames.Any())
		{
			_timeOnFrame += delta;

			// if we have been on the frame for the desired time, go to the next frame or stay on the frame
			if (_timeOnFrame >= _frameDelay)
			{
				_timeOnFrame = 0;
				_frameIndex++;

				if (_frameIndex >= _frames.Length)
				{
					_frameIndex = 0;
				}

				// The frame is advanced only after frameDelay has passed; e.g. 0.5 s delay with 3
				// frames loops the pose every 1.5 s.
				_img.Texture = _frames[_frameIndex];
			}
		}
		else
		{
			// No frames leaves the portrait empty, overriding the first frame set by RunDialogue.
			_timeOnFrame =  0;
			_img.Texture = null;
		}

		// react only on the frame an input is first pressed
		var left = Input.GetActionStrength("Game_Left") > 0;
		// Edge detection: an action counts only on the frame it goes from released to pressed, so
		// holding an arrow toggles the selection once instead of every frame.
		var leftHeld = left && _leftLast;
		var right = Input.GetActionStrength("Game_Right") > 0;
		var rightHeld = right && _rightLast;
		var enter = Input.GetActionStrength("Menu_Enter") > 0;
		var enterHeld = enter && _enterLast;

		// Conversation Options Arrow Indicator
		if (!string.IsNullOrEmpty(_optionBLabel.Text) && (left && !leftHeld || right && !rightHeld))
		{
			// Solution to react correctly to Left and Right inputs as to not ignore during different frames of button presses
			if (_optionALabel.Text.StartsWith("[center]>"))
			{
				// The selected option is marked by the "[center]>" prefix; stripping and re-adding
				// the arrows moves the mark between A and B, and the Enter handler reads the same
				// prefix.
				_optionALabel.Text = "[center]" + _optionALabel.Text.Replace("[center]", "").Replace(">", "").Replace("<", "").Trim();
				_optionBLabel.Text = "[center]> " + _optionBLabel.Text.Replace("[center]", "").Trim() + " <";
			}
			else
			{
				_optionALabel.Text = "[center]> " + _optionALabel.Text.Replace("[center]", "").Trim() + " <";
				_optionBLabel.Text = "[center]" + _optionBLabel.Text.Replace("[center]", "").Replace(">", "").Replace("<", "").Trim();
			}
		}

		// Update Selected Conversatoin Option on Enter Key
		if (enter && !enterHeld)
		{
			// With no A arrow, Enter sets the B flag; in single "next" mode the wait loop maps
			// that to 1.
			if (_optionALabel.Text.StartsWith("[center]>"))
			{
				_selectedAWithKeyboard = true;
			}
			else
			{
				_selectedBWithKeyboard = true;
			}
		}
			
		_leftLast = left;
		_rightLast = right;
		_enterLast = enter;
	}

	// run the dialogue, awaiting after return to collapse ui or continue
	// frames: cycle of character poses / expression
	// frameDelay: how long each pose is there, can change throughout
	// characterName: the character's name, if empty will not print
	// message: the thing the character is speaking
	// optionALabel: the first option - if ends with "next" it will expect one label and return anyway
	// optionBLabel: the second option whose existence controls the if labels do dialogue or confirmation. 
	// Dialogue mode if you just need the user to press a button and the function returns.
	// Confirmation Mode returns a number 1 or 2 depending on which button is pressed
	public async Task<int> RunDialogue(
		Texture2D[] frames, 
		string characterName, 
		string message, 
		string optionALabel, 
		string optionBLabel,
		double frameDelay,
		int charDelay,
		int delayBeforeButtons,
		float imgOffsetX,
		float imgOffsetY
	)
	{
		// VISUAL TWEAK SET DURING DIALOGUE
		_img.GlobalPosition += new Vector2(imgOffsetX, imgOffsetY);
		

		// clear
		_img.Texture = frames.FirstOrDefault();
		_frames = frames;
		_frameDelay = frameDelay;
		_frameIndex = 0;
		_charNameLabel.Text = characterName;
		
		// the dialogueBg being the one with name plate or not is controlled by if theres a name speaking
		_dialogueBg.Texture = string.IsNullOrEmpty(characterName) ? dialogueBgTexNoNameplate : dialogueBgTex;
		_messageLabel.Text = "";
		// Clearing B also turns off left/right toggling in _Process, which runs only while B has
		// text.
		_optionBLabel.Text = "";
		_optionA.Visible = false;
		_optionA.Disabled = true;
		_optionB.Visible = false;
		_optionB.Disabled = true;
		
		if(_nextLabel != null)
			_nextLabel.Visible = false;
		
		// print character by character per char delay
		foreach (var c in message)
		{
			// wait for charDelay if skip action not pressed
			if (Input.GetActionStrength("Debug_Skip") == 0)
			{
				// Holding Debug_Skip removes the per-character wait but still plays the blips.
				await TheCablePostUtils.Sleep(charDelay);
			}
			_messageLabel.Text += c;

			// Whitespace gets no voice blip, so pauses between words stay silent.
			if (!char.IsWhiteSpace(c))
			{
				_voiceSfx?.Play();
			}
		}
		
		await TheCablePostUtils.Sleep(delayBeforeButtons);

		// if we got here, we were in a conversation where we either want one or two options
		bool useSingleNextLabel =
			!string.IsNullOrEmpty(optionALabel) &&
			string.IsNullOrEmpty(optionBLabel) &&
			optionALabel.Equals("next", StringComparison.OrdinalIgnoreCase) &&
			_nextLabel != null;
		
		int selected = 0;
		Action pressedA = null, pressedB = null;
		if (!string.IsNullOrEmpty(optionALabel))
		{
			
			if (useSingleNextLabel)
			{
				_nextLabel.Visible = true;
			} else
			{
				// Button A starts selected, so Enter right away picks 1.
				_optionALabel.Text = "[center]> " + optionALabel + " <";
				_optionA.Visible = true;
				_optionA.Disabled = false;
				// Each call adds a handler for its own captured variable and removes it once answered.
				_optionA.Pressed += pressedA = () =>
				{
					GD.Print("[Dialogue CS] Pressed button A");
					selected = 1;
				};
			}
		}
		
		if (!string.IsNullOrEmpty(optionBLabel))
		{
			_optionBLabel.Text = "[center]" + optionBLabel;
			_optionB.Visible = true;
			_optionB.Disabled = false;
			_optionB.Pressed += pressedB = () =>
			{
				GD.Print("[Dialogue CS] Pressed button B");
				selected = 2;
			};
		}
		// With no options the call returns 0 right after the delay, with no input awaited.
		if (string.IsNullOrEmpty(optionALabel) && string.IsNullOrEmpty(optionBLabel))
		{
			GD.Print("[Dialogue CS] Proceeded as no buttons to press");
			// VISUAL TWEAK RESET AFTER DIALOGUE
			_img.GlobalPosition -= new Vector2(imgOffsetX, imgOffsetY);
			
			return 0;
		}

		// achieve waits for selection, a confirmation with 2 labels or dialogue with next with either remaining button pressed
		// A press made while the message typed, or during an earlier dialogue, is dropped here.
		_selectedAWithKeyboard = false;
		_selectedBWithKeyboard = false;
		while (selected == 0)
		{
			if (_selectedAWithKeyboard)
			{
				selected = 1;
			}
			if (_selectedBWithKeyboard)
			{
				// In single "next" mode option B is never shown, so any keyboard confirmation
				// means the one "next" answer, returned as 1.
				selected = useSingleNextLabel ? 1 : 2;
			}

			// Flags are cleared on every pass so a press is read once.
			_selectedAWithKeyboard = false;
			_selectedBWithKeyboard = false;
			// Polls once per delay; the loop ends when a Pressed handler or a keyboard flag sets a
			// nonzero choice.
			await Task.Delay(1);
		}
		if (pressedA != null) _optionA.Pressed -= pressedA;
		if (pressedB != null) _optionB.Pressed -= pressedB;

		// VISUAL TWEAK RESET AFTER DIALOGUE
		_img.GlobalPosition -= new Vector2(imgOffsetX, imgOffsetY);
		
		return selected;
	}
	
}
