/*
 * Builds a name-entry screen and turns keyboard input into a player name. _Ready creates 11 name
 * slots, 10 underlines and a grid of letter labels, 13 per row, whose last entry is "[Done]".
 * _Input adds typed letters, spaces and backspaces, and it also lets the arrow keys move a
 * highlight over the grid. Enter adds the highlighted letter, or on the Done entry stores the
 * trimmed name in GameState and sets Done. _Process redraws the name every frame with a blinking
 * trailing dot and rocks the _chibbi sprite. _nameLabel must be filled in _Ready before _Process
 * or UpdateSelectionIndicator index into it.
 */
using System;
using System.Collections.Generic;
using Godot;
using Thecablepost.assets.common;

public partial class NameInputScreen : CanvasLayer
{
    // Called when the node enters the scene tree for the first time.
    public override void _Ready()
    {
        // Ten slots hold name characters, and the eleventh lets the blinking dot show after a full
        // ten-character name. Only the first ten slots get an underline.
        for (int i =0; i < 11; i++)
        {
            RichTextLabel label = new RichTextLabel();
            // Slots sit 150 px apart horizontally, starting at the exported _textLabelStartPos.
            label.GlobalPosition = new Vector2(_textLabelStartPos.X + i * 75*2, _textLabelStartPos.Y);
            label.Size = new Vector2(100,140); // Set the size to a larger area
            label.Scale = new Vector2(4,4); // Scale the size of the text
            label.ScrollActive = false;
            label.Text = " ";
            _nameLabel.Add(label);
            AddChild(label);
            if (i < 10)
            {
                RichTextLabel underline = new RichTextLabel();
                underline.GlobalPosition = new Vector2(_textLabelStartPos.X + i * 75*2, _textLabelStartPos.Y+24);
                underline.Size = new Vector2(100,140); // Set the size to a larger area
                underline.Scale = new Vector2(4,4); // Scale the size of the text
                underline.ScrollActive = false;
                underline.Text = "_";
                AddChild(underline);
            }
        }

        for(int i =0; i < _letters.Length; i++)
        {
            RichTextLabel label = new RichTextLabel();
            // The grid column is i % rowSize and the row is floor(i / rowSize), each step 240 px,
            // starting 340 px below the name line. For example, i = 27 gives column 1 and row 2,
            // so the offsets are x + 340 and y + 820.
            label.GlobalPosition = new Vector2(_nameLabel[0].GlobalPosition.X + (i % (rowSize)) * 120*2 +100, _nameLabel[0].GlobalPosition.Y + 340 + (int)MathF.Floor((float)i / (rowSize)) * 120*2);
            label.Size = new Vector2(100,140); // Set the size to a larger area
            label.Scale = new Vector2(4,4); // Scale the size of the text
            label.ScrollActive = false;
            label.Text = _letters.Substring(i, 1);
            // The '*' in _letters marks the Done entry, so its label is widened to fit "[Done]".
            if(label.Text == "*")
            {
                label.Text = "[Done]";
                label.Size = new Vector2(440, 140);
                label.Scale = new Vector2(4, 4);
            }
            AddChild(label);
        }
        UpdateSelectionIndicator();
    }

    private void UpdateSelectionIndicator()
    {
        // This uses the same grid math as the letter labels in _Ready, nudged 18 px left and 20 px
        // down, so it must change along with that layout.
        _selectionIndicator.GlobalPosition = new Vector2(_nameLabel[0].GlobalPosition.X + (_selectedLetter % (rowSize)) * 120*2 - 20 + 2, _nameLabel[0].GlobalPosition.Y + 340 + (int)MathF.Floor((float)_selectedLetter / (rowSize)) * 120*2 + 20);
    }
    // Called every frame. 'delta' is the elapsed time since the previous frame.
    public override void _Process(double delta)
    {
        _flashTimer += delta;
        // When the timer is past 0.7 s a "." is appended, so the dot shows for the second half of
        // each 1.4 s cycle. PadRight(11) keeps Substring(i, 1) in range for short names.
        string display = (PlayerName + (_flashTimer > 0.7 ? "." : "")).PadRight(11);
        for(int i = 0; i < 11; i++)
        {
            _nameLabel[i].Text = display.Substring(i,1);
        }

        if (_flashTimer > 1.4)
        {
            _flashTimer = 0.0;
        }

        _chibbiTimer += delta;
        // The sprite swings by up to ±0.1 rad, and the timer wraps at 2π so the sine continues
        // without a jump.
        _chibbi.Rotation = (float)Math.Sin(_chibbiTimer) * 0.1f;

        if (_chibbiTimer > 2 * Math.PI)
        {
            _chibbiTimer = 0.0;
        }
    }
    public override void _Input(InputEvent @event)
    {
        // After the name is confirmed all input is ignored, and nothing in this class clears Done
        // again.
        if (Done)
        {
            return;
        }
        // Check if the event is a keyboard input

        if (@event is InputEventKey keyEvent && keyEvent.Pressed)
        {
            // Each letter key adds its letter, upper case when Shift is held. Enter adds the
            // letter at the grid highlight.
            switch (keyEvent.Keycode)
            {
                case Key.A:
                    PlayerName +=  keyEvent.ShiftPressed ? "A" : "a"; // Update the variable with the typed letter
                    break;
                case Key.B:
                    PlayerName += keyEvent.ShiftPressed ? "B" : "b";
                    break;
                case Key.C:
                    PlayerName += keyEvent.ShiftPressed ? "C" : "c";
                    break;
                case Key.D:
                    PlayerName += keyEvent.ShiftPressed ? "D" : "d";
                    break;
                case Key.E:
                    PlayerName += keyEvent.ShiftPressed ? "E" : "e";
                    break;
                case Key.F:
                    PlayerName += keyEvent.ShiftPressed ? "F" : "f";
                    break;
                case Key.G:
                    PlayerName += keyEvent.ShiftPressed ? "G" : "g";
                    break;
                case Key.H:
                    PlayerName += keyEvent.ShiftPressed ? "H" : "h";
                    break;
                case Key.I:
                    PlayerName += keyEvent.ShiftPressed ? "I" : "i";
                    break;
                case Key.J:
                    PlayerName += keyEvent.ShiftPressed ? "J" : "j";
                    break;
                case Key.K:
                    PlayerName += keyEvent.ShiftPressed ? "K" : "k";
                    break;
                case Key.L:
                    PlayerName += keyEvent.ShiftPressed ? "L" : "l";
                    break;
                case Key.M:
                    PlayerName += keyEvent.ShiftPressed ? "M" : "m";
                    break;
                case Key.N:
                    PlayerName += keyEvent.ShiftPressed ? "N" : "n";
                    break;
                case Key.O:
                    PlayerName += keyEvent.ShiftPressed ? "O" : "o";
                    break;
                case Key.P:
                    PlayerName += keyEvent.ShiftPressed ? "P" : "p";
                    break;
                case Key.Q:
                    PlayerName += keyEvent.ShiftPressed ? "Q" : "q";
                    break;
                case Key.R:
                    PlayerName += keyEvent.ShiftPressed ? "R" : "r";
                    break;
                case Key.S:
                    PlayerName += keyEvent.ShiftPressed ? "S" : "s";
                    break;
                case Key.T:
                    PlayerName += keyEvent.ShiftPressed ? "T" : "t";
                    break;
                case Key.U:
                    PlayerName += keyEvent.ShiftPressed ? "U" : "u";
                    break;
                case Key.V:
                    PlayerName += keyEvent.ShiftPressed ? "V" : "v";
                    break;
                case Key.W:
                    PlayerName += keyEvent.ShiftPressed ? "W" : "w";
                    break;
                case Key.X:
                    PlayerName += keyEvent.ShiftPressed ? "X" : "x";
                    break;
                case Key.Y:
                    PlayerName += keyEvent.ShiftPressed ? "Y" : "y";
                    break;
                case Key.Z:
                    PlayerName += keyEvent.ShiftPressed ? "Z" : "z";
                    break;
                case Key.Space:
                    PlayerName +=  " ";
                    break;
                case Key.Backspace:
                    // Backspace on an empty name does nothing.
                    if(PlayerName.Length > 0)
                    {
                        PlayerName = PlayerName.Substring(0, PlayerName.Length - 1);
                    }
                    break;
                case Key.Enter:
                    _menuConfirmSfx?.Play();
                    // The last index is the '*' Done entry, so Enter there commits the name
                    // without leading or trailing spaces.
                    if (_selectedLetter == _letters.Length-1)
                    {
                        GameState.Instance.PlayerName = PlayerName.Trim();
                        Done = true;
                    } else
                    {
                        PlayerName += _letters.Substring(_selectedLetter, 1);
                    }
                    break;
                case Key.Down:
                    _menuSelectSfx?.Play();
                    // Moving up or down jumps a whole row and can go out of range. The clamp below
                    // fixes that, so from index 45, Down gives 58, which becomes 52, the Done
                    // entry.
                    _selectedLetter += rowSize;
                    break;
                case Key.Left:
                    _menuSelectSfx?.Play();
                    // Left at column 0 wraps to column 12 of the same row. On the last row, index
                    // 52 wraps to 64, which the clamp returns to 52.
                    if (_selectedLetter % (rowSize) == 0)
                    {
                        _selectedLetter += rowSize - 1;
                    } else
                    {
                        _selectedLetter -= 1;
                    }
                    break;
                case Key.Right:
                    _menuSelectSfx?.Play();
                    // Right at column 12 wraps back to column 0 of the same row.
                    if (_selectedLetter % (rowSize) == rowSize-1)
                    {
                        _selectedLetter -= rowSize - 1;
                    }
                    else
                    {
                        _selectedLetter += 1;
                    }
                    break;
                case Key.Up:
                    _menuSelectSfx?.Play();
                    _selectedLetter -= rowSize;
                    break;
                default:
                    break;
            }
            // This clamp keeps _selectedLetter a valid index into _letters after any navigation.
            if (_selectedLetter < 0)
            {
                _selectedLetter = 0;
            }
            if (_selectedLetter > _letters.Length-1)
            {
                _selectedLetter = _letters.Length - 1;
            }
            UpdateSelectionIndicator();
            // Names are limited to 10 characters by dropping the tail after each key, so extra
            // characters are thrown away.
            while (PlayerName.Length > 10)
            {
                PlayerName = PlayerName.Substring(0, PlayerName.Length - 1);
            }
        }
    }


    /// <summary>
    /// This is the name being edited. It is copied, trimmed, to GameState.Instance.PlayerName only
    /// when Done is chosen.
    /// </summary>
    public string PlayerName = "";
    /// <summary>
    /// _Ready fills this with exactly 11 labels, which _Process indexes 0 to 10.
    /// </summary>
    private List<RichTextLabel> _nameLabel = new List<RichTextLabel>();
    [Export]
    private RichTextLabel _selectionIndicator = null;

    [Export]
    private Sprite2D _chibbi = null;
    /// <summary>
    /// The layout, the indicator position and the Left/Right wrapping all share this row width.
    /// </summary>
    static int rowSize = 13;
    /// <summary>
    /// 53 characters, giving four full rows of 13 plus the Done entry at index 52.
    /// </summary>
    static string _letters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ*";
    [Export]
    private AudioStreamPlayer _menuSelectSfx;
    [Export]
    private AudioStreamPlayer _menuConfirmSfx;

    /// <summary>
    /// This timer drives the blinking dot and resets once it passes 1.4 s.
    /// </summary>
    private double _flashTimer = 0.0;
    private double _chibbiTimer = 0.0;
    public bool Done = false;
    /// <summary>
    /// This index into _letters marks the highlighted grid entry.
    /// </summary>
    private int _selectedLetter = 0;
    [Export]
    private Vector2 _textLabelStartPos;
}
