/*
 * Runs a title card and a text console menu, driven by polling input each frame. _Ready loads
 * audio settings, resets health and builds the main-menu option list. _Process scales and pulses
 * the lights, then either waits for Enter on the title card or draws the current options as
 * centered BBCode and acts on keys on the frame they are first pressed. Each option pairs a label
 * with a Func<bool> action, and actions change screens through SetMenu, which rebuilds the list
 * from GetMenuOptions. On the Options screen, left and right change the selected row's volume, and
 * leaving through Back saves the settings.
 */
using System;
using System.Collections.Generic;
using Godot;
using Thecablepost.assets.common;

namespace Thecablepost.assets.areas._0_main_menu;

public partial class MainMenu : Node2D
{
    [Export] private Sprite2D _titleCardBackground;
    [Export] private PointLight2D _titleCardLighting;
    [Export] private Sprite2D _background;
    [Export] private PointLight2D _backgroundLighting;
    [Export] private SwapScene _swapScene;
    [Export] private AudioStreamPlayer _menuSelectSfx;
    [Export] private AudioStreamPlayer _menuConfirmSfx;
    [Export] private AudioStreamPlayer _menuReturnSfx;

    [Export] private RichTextLabel _consoleText;

    /// <summary>
    /// Starts true and is cleared by the first Enter press; no code shown here sets it back to
    /// true.
    /// </summary>
    private bool _onTitleCard = true;
    /// <summary>
    /// Accumulated seconds, used only as the phase of the light pulse.
    /// </summary>
    private double _timer = 0;

    private MainMenuScreen _mainMenuScreen = MainMenuScreen.MainMenu;
    /// <summary>
    /// Label/action pairs for the current screen; null until SetMenu runs in _Ready, and _Process
    /// returns early while it is null.
    /// </summary>
    private List<(string, Func<bool>)> _menuOptions = null;
    /// <summary>
    /// Index into _menuOptions; up and down wrap it around both ends.
    /// </summary>
    private int _selectedOption = 0;
    /// <summary>
    /// Previous-frame key states; comparing against them makes a held key act once, on the frame it
    /// goes from released to pressed.
    /// </summary>
    private bool _upLast = false;
    private bool _downLast = false;
    private bool _leftLast = false;
    private bool _rightLast = false;
    private bool _enterLast = false;

    public override void _Ready()
    {
        // Loaded before any Options labels read AudioSettings.Data.
        AudioSettings.Load();
        GameState.Instance.ResetHealth();
        SetMenu(MainMenuScreen.MainMenu);
    }

    public override void _Process(double delta)
    {
        // Add null checks for the nodes
        if (_titleCardBackground == null || _titleCardLighting == null || 
            _background == null || _backgroundLighting == null || _consoleText == null)
        {
            // Returning here skips all drawing and input handling for the frame.
            GD.Print("Something is null I can feel it");
            return;
        }

        //get inputs
        var inputUp = Input.GetActionStrength("Game_Forward") > 0;
        var inputDown = Input.GetActionStrength("Game_Backward") > 0;
        var inputLeft = Input.GetActionStrength("Game_Left") > 0;
        var inputRight = Input.GetActionStrength("Game_Right") > 0;
        var inputEnter = Input.GetActionStrength("Menu_Enter") > 0;

        // Change the scale of the background so to always works
        var baseResolutionWidth = 1152f;
        var baseResolutionHeight = 648f;
        var currentResolutionWidth = GetViewport().GetVisibleRect().Size.X;
        var currentResolutionHeight = GetViewport().GetVisibleRect().Size.Y;
        // Takes the larger ratio so the background covers the viewport: at 2560x1080 the ratios
        // are 2.22 and 1.67, so 2.22 is used and the height overflows.
        var scaleFactor = Mathf.Max(currentResolutionWidth / baseResolutionWidth,
            currentResolutionHeight / baseResolutionHeight);
        _titleCardBackground.Scale = new Vector2(scaleFactor / 3, scaleFactor / 3);
        _titleCardLighting.Scale = new Vector2(scaleFactor * 18.156f, scaleFactor * 10.219f);
        _background.Scale = new Vector2(scaleFactor / 3, scaleFactor / 3);
        _backgroundLighting.Scale = new Vector2(scaleFactor * 18.188f, scaleFactor * 8.406f);

        _timer += delta;
        // Sine of elapsed seconds, so both lights pulse with a period of about 6.28 seconds.
        _titleCardLighting.Energy = (float)Mathf.Sin(_timer) * 0.5f + 0.1f;
        _backgroundLighting.Energy = (float)Mathf.Sin(_timer) * 0.1f + 0.0f;

        string menuText;
        if (_onTitleCard)
        {
            _titleCardBackground.Visible = true;
            _titleCardLighting.Visible = true;
            _background.Visible = false;
            _backgroundLighting.Visible = false;
            _consoleText.Visible = false;

            if (inputEnter)
            {
                // Marking Enter as held keeps the same press from also triggering the first menu
                // option on the next frame, because the menu only acts on a rising edge.
                _enterLast = true;
                _onTitleCard = false;

                _menuConfirmSfx?.Play();
            }
        }
        else
        {
            _titleCardBackground.Visible = false;
            _titleCardLighting.Visible = false;
            _background.Visible = true;
            _backgroundLighting.Visible = true;
            _consoleText.Visible = true;

            // Update the RichTextLabel with the options
            if (_menuOptions == null)
            {
                GD.Print("_menuOptions is null");
                // Returning here also skips the update of the previous-frame key states.
                return;
            }

            menuText = "";
            // Generate the console text based on the current state
            for (var i = 0; i < _menuOptions.Count; i++)
            {
                // Unselected rows get the same markers in a fully transparent colour, so each row
                // keeps its width and the centered text does not shift as the cursor moves.
                var prefix = (_selectedOption == i) ? "> " : "[color=#00000000]> [/color]";
                var suffix = (_selectedOption == i) ? " <" : "[color=#00000000] <[/color]";

                menuText += prefix + _menuOptions[i].Item1 + suffix + "\n";
            }

            _consoleText.Text = "[center]" + menuText + "[/center]";
            // Needed for the center and color tags to be read as markup rather than shown as text.
            _consoleText.BbcodeEnabled = true;

            // Update the input handling to call the action functions
            if (inputUp && !_upLast)
            {
                // From row 0, pressing up goes to Count - 1, for example row 4 on the five-row
                // Options screen.
                _selectedOption--;
                if (_selectedOption < 0)
                {
                    _selectedOption = _menuOptions.Count - 1;
                }

                _menuSelectSfx?.Play();
            }

            if (inputDown && !_downLast)
            {
                _selectedOption++;
                if (_selectedOption >= _menuOptions.Count)
                {
                    _selectedOption = 0; // Loop back to the first option
                }

                _menuSelectSfx?.Play();
            }

            if (inputEnter && !_enterLast)
            {
                // The return sound depends only on the label containing "Back", so "Return to main
                // menu" plays the confirm sound.
                var isBackOption = _menuOptions[_selectedOption].Item1.Contains("Back");
                if (isBackOption)
                    _menuReturnSfx?.Play();
                else
                    _menuConfirmSfx?.Play();
                // The action may call SetMenu, which replaces the list and resets the selection
                // within this frame; the volume check below then sees the new screen.
                _menuOptions[_selectedOption].Item2.Invoke(); // Call the action method
            }

            // On the Back row, left or right still plays the sound and rebuilds the list, but
            // AdjustVolume changes no volume.
            if (_mainMenuScreen == MainMenuScreen.Options)
            {
                if (inputLeft && !_leftLast)
                {
                    AdjustVolume(_selectedOption, -10);
                    _menuSelectSfx?.Play();
                }

                if (inputRight && !_rightLast)
                {
                    AdjustVolume(_selectedOption, 10);
                    _menuSelectSfx?.Play();
                }
            }

            // Stored after every action so the next frame's edge checks compare against this
            // frame's keys.
            _upLast = inputUp;
            _downLast = inputDown;
            _leftLast = inputLeft;
            _rightLast = inputRight;
            _enterLast = inputEnter;
        }
    }

    /// <summary>
    /// Builds fresh labels on each call, so the save-slot names and volume bars show current
    /// values. Volume rows have do-nothing actions, so Enter on them only plays the confirm sound.
    /// </summary>
    private List<(string, Func<bool>)> GetMenuOptions()
    {
        return _mainMenuScreen switch
        {
            MainMenuScreen.MainMenu =>

                new List<(string, Func<bool>)>
                {
                    ("New Game", NewGame),
                    ("Load Game", () => SetMenu(MainMenuScreen.LoadGame)),
                    ("Options", () => SetMenu(MainMenuScreen.Options)),
                    ("Quit", () => SetMenu(MainMenuScreen.QuitConfirm))
                },
            MainMenuScreen.LoadGame =>

                new List<(string, Func<bool>)>
                {
                    ("Slot 1 [" + GameState.GetSave(1).LastSaveDisplayName + "]", () => LoadGame(1)),
                    ("Slot 2 [" + GameState.GetSave(2).LastSaveDisplayName + "]", () => LoadGame(2)),
                    ("Slot 3 [" + GameState.GetSave(3).LastSaveDisplayName + "]", () => LoadGame(3)),
                    ("Back", () => SetMenu(MainMenuScreen.MainMenu))
                },
            MainMenuScreen.QuitConfirm =>

                new List<(string, Func<bool>)>
                {
                    ("Confirm Quit", Quit),
                    ("Return to main menu", () => SetMenu(MainMenuScreen.MainMenu))
                },
            MainMenuScreen.Options =>

                new List<(string, Func<bool>)>
                {
                    (FormatVolumeSlider("Master", AudioSettings.Data.MasterVolume),
                        (() => false)),
                    (FormatVolumeSlider("Music", AudioSettings.Data.MusicVolume),
                        (() => false)),
                    (FormatVolumeSlider("SFX", AudioSettings.Data.SfxVolume),
                        (() => false)),
                    (FormatVolumeSlider("Dialog", AudioSettings.Data.DialogVolume),
                        (() => false)),
                    ("Back", ExitOptions)
                },

            _ =>
                new List<(string, Func<bool>)>
                {
                    ("UNKNOWN SCREEN", (() => false))
                }
        };
    }

    /// <summary>
    /// Returns bool so it can serve directly as a Func&lt;bool&gt; option action; it always returns
    /// false.
    /// </summary>
    private bool SetMenu(MainMenuScreen screen)
    {
        _mainMenuScreen = screen;
        _menuOptions = GetMenuOptions();
        _selectedOption = 0;
        return false;
    }

    private bool NewGame()
    {
        if (_swapScene == null)
        {
            GD.Print("_swapScene is null");
            return false;
        }

        // A new game state is created before the scene swap is triggered.
        GameState.New();

        _swapScene.TargetScenePath = "res://assets/areas/1_oubliette/1.1/Oubliette1.1.tscn";
        // The result of TriggerSwap is discarded, and the menu keeps processing frames.
        _ = _swapScene.TriggerSwap();
        return false;
    }

    private bool LoadGame(int slot)
    {
        GameState.LoadAndStart(this, slot);
        return false;
    }

    private bool Quit()
    {
        GetTree().Quit();
        return false;
    }

    /// <summary>
    /// Volume 75 gives 7 '=' and 3 spaces, "Master   [=======   ]  75%". Only volumes from -9 to
    /// 109 give non-negative repeat counts; outside that range the string constructor throws.
    /// </summary>
    private static string FormatVolumeSlider(string label, int volume)
    {
        var filled  = volume / 10;
        var bar     = new string('=', filled) + new string(' ', 10 - filled);
        return $"{label,-8} [{bar}] {volume,3}%";
    }

    /// <summary>
    /// Indices 0 to 3 match the first four Options rows; any other index changes nothing. The list
    /// is rebuilt without touching _selectedOption, so the cursor stays on its row.
    /// </summary>
    private void AdjustVolume(int optionIndex, int delta)
    {
        switch (optionIndex)
        {
            case 0: AudioSettings.SetMasterVolume(AudioSettings.Data.MasterVolume   + delta); break;
            case 1: AudioSettings.SetMusicVolume(AudioSettings.Data.MusicVolume     + delta); break;
            case 2: AudioSettings.SetSfxVolume(AudioSettings.Data.SfxVolume         + delta); break;
            case 3: AudioSettings.SetDialogVolume(AudioSettings.Data.DialogVolume   + delta); break;
        }
        _menuOptions = GetMenuOptions();
    }

    private bool ExitOptions()
    {
        // Settings are written only when leaving Options through Back, and then the main-menu list
        // is rebuilt.
        AudioSettings.Save();
        return SetMenu(MainMenuScreen.MainMenu);
    }
}

public enum MainMenuScreen
{
    MainMenu,
    LoadGame,
    Options,
    QuitConfirm,
}
