/*
 * Lets the player pick one of three save slots and write the game to it. _Ready loads the
 * summaries of slots 1 to 3 into _slots and renders them. _Process hides the text while the book
 * animation plays and moves the 1-based selection on fresh up or down presses. On a fresh confirm
 * it saves to the selected slot, calls OnClose and frees the node.
 */
using Godot;
using System;
using System.Collections.Generic;
using Thecablepost.assets.common;

namespace Thecablepost.assets.gui.save_screen;

public partial class SaveScreen : CanvasLayer
{
    public Func<bool> OnClose = null;

    [Export] private Control _control;
    [Export] private RichTextLabel _text;
    [Export] private AnimatedSprite2D _book;

    [Export] private AudioStreamPlayer _menuSelectSfx;
    [Export] private AudioStreamPlayer _menuConfirmSfx;
    
    private List<GameStateInstance> _slots = new();
    private int _selectedSlot = 1;
    private bool _upLast = false;
    private bool _downLast = false;
    /// <summary>
    /// Starting true means a confirm already held when the screen opens is ignored until it is
    /// released, so that press cannot save at once.
    /// </summary>
    private bool _enterLast = true;
    private double _time = 0;
    public override void _Ready()
    {
        if (_text == null) GD.Print("Text is null"); else
        {
            _text.Visible = false;
            _slots.Add(GameState.GetSave(1));
            _slots.Add(GameState.GetSave(2));
            _slots.Add(GameState.GetSave(3));
            UpdateText();
        }
    }

   

    public override void _Process(double delta)
    {
        _time += delta;
        // If any exported node is missing, the frame only logs a message and the previous-input
        // flags are not updated.
        if (_control == null) 
        {
            GD.Print("Control is null");
        } else if (_book == null)
        {
            GD.Print("Book is null");
        } else if (_text == null)
        {
            GD.Print("Text is null");
        } else
        {
            _text.Visible = !_book.IsPlaying();
            // Grab the input state
            bool up = Input.GetActionStrength("Game_Forward") > 0;
            bool down = Input.GetActionStrength("Game_Backward") > 0;
            bool enter = Input.GetActionStrength("Menu_Enter") > 0;

            // Act on them if they are pressed, and just pressed
            if (up && !_upLast)
            {
                _selectedSlot--;
                // Selection wraps: up from slot 1 goes to 3, and down from 3 returns to 1.
                if (_selectedSlot <= 0)
                {
                    _selectedSlot = 3;
                }
                _menuSelectSfx?.Play();
                UpdateText();
            }

            if (down && !_downLast)
            {
                _selectedSlot++;
                if (_selectedSlot > 3)
                {
                    _selectedSlot = 1;
                }
                _menuSelectSfx?.Play();
                UpdateText();
            }

            if (enter && !_enterLast)
            {
                _menuConfirmSfx?.Play();
                // The save is written before OnClose runs and before the node is queued for
                // freeing.
                GameState.Save(_selectedSlot);
                OnClose?.Invoke();
                this.QueueFree();
            }

            _upLast = up;
            _downLast = down;
            _enterLast = enter;
        }
    }

    /// <summary>
    /// Builds four lines plus a blank line per slot and marks the selected slot with arrows; slot i
    /// reads _slots[i-1].
    /// </summary>
    private void UpdateText()
    {
        if (_text == null) GD.Print("Text is null"); else
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            for (int i = 1; i <= 3; i++)
            {
                if (_selectedSlot == i) { builder.Append($"----- > File {i} < -----\n"); }
                else                    { builder.Append($"-----   File {i}   -----\n"); }
                builder.Append($"{_slots[i-1].PlayerName}\n");
                builder.Append($"{_slots[i-1].PlayTime}\n");
                builder.Append($"{_slots[i-1].LastSaveDisplayName}\n");
                builder.Append("\n");
            }
            _text.Text = builder.ToString();
        }
    }
}
