/*
 * Shows one character's health bar and, when health changes, a pop-up card with a profile picture
 * that depends on health, closing it again after about four seconds. _Ready and ChangeCharacter
 * reset the card to its title view and bind the state for _character. _Process polls that state
 * each frame, compares it with _lastHealth and uses _timeSinceHealthChange as the close timer.
 */
using Godot;
using System;
using Thecablepost.assets.common;

namespace Thecablepost.assets.gui.hud;

public partial class CharacterHud : Control
{
    // Called when the node enters the scene tree for the first time.
    public override void _Ready()
    {
        _playerWindow.Visible = false;
        _playerProfilePic.Visible = false;
        _playerWindowTitle.Visible = true;
        _characterState = GameState.Instance.GetCharacterState(_character);
        _lastHealth = _characterState.GetHealth();
    }

    public void ChangeCharacter(Characters newCharacter, bool popUp)
    {
        _character = newCharacter;
        _playerWindow.Visible = false;
        _playerProfilePic.Visible = false;
        _playerWindowTitle.Visible = true;
        _characterState = GameState.Instance.GetCharacterState(_character);
        // Resetting the last health keeps a character switch from counting as a health change,
        // unless a pop-up asks for the card.
        _lastHealth = popUp ? -1 : _characterState.GetHealth();
        if (popUp) { _timeSinceHealthChange = 0; }
    }
    
    public override void _Process(double delta)
    {
        // A negative timer means it is stopped. It starts at 0, so it also runs once after the
        // node is created.
        if (_timeSinceHealthChange >= 0)
        {
            _timeSinceHealthChange += delta;
        }
        
        if (_timeSinceHealthChange > 4)
        {
            _playerWindow.Visible = false;
            _playerProfilePic.Visible = false;
            _playerWindowTitle.Visible = true;
            _timeSinceHealthChange = -1;
        }

        int health = _characterState.GetHealth();
        _healthBar.Value = TheCablePostUtils.MapRange(health, 0, 100, 21, 95);
        
        if (health != _lastHealth || ForceOpenCard)
        {                        
            _timeSinceHealthChange = 0;
            if (health == _lastHealth)
            {
                // When ForceOpenCard opens the card with unchanged health, the timer starts at
                // 3.9, so the card closes about 0.1 seconds after the flag is cleared. While the
                // flag stays true, this resets the timer every frame.
                _timeSinceHealthChange = 3.9f;
            }
                     
            _playerWindow.Visible = true;
            _playerProfilePic.Visible = true;
            _playerWindowTitle.Visible = false;
            // The index scales health onto the array's index range and rounds it. With a linear
            // mapping, health 60 and five pictures give 2.4, so index 2.
            _playerProfilePic.Texture = _profilePicHealthLevels[(int)Math.Round(TheCablePostUtils.MapRange(health, 0,100, 0, _profilePicHealthLevels.Length-1))];
        }
        // The name label sits at y 4 beside the title and moves up to -47 while the card is shown.
        _charNameLabel.Position = new Vector2(_charNameLabel.Position.X, _playerWindowTitle.Visible ? 4 : -47);

        _lastHealth = health;
    }

    [Export] private TextureProgressBar _healthBar;
    [Export] private TextureRect _playerWindow;
    [Export] private TextureRect _playerProfilePic;
    [Export] private TextureRect _playerWindowTitle;
    [Export] private Characters _character;
    [Export] private Texture2D[] _profilePicHealthLevels;
    [Export] private RichTextLabel _charNameLabel;

    private CharacterState _characterState;
    private int _lastHealth = 0;
    private double _timeSinceHealthChange = 0;
    public bool ForceOpenCard = false;
}
