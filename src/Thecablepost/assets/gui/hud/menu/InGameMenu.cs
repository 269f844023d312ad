/*
 * Runs a keyboard-driven pause menu drawn as text: a main list of screens, a scrollable list for
 * items, accessories, weapons and audio options, and a pop-up for choosing which party member
 * receives an item. _Ready builds the main options, and each frame _Process expires timed
 * messages, redraws every label from current state, then acts on keys that went from released to
 * pressed. Every option pairs a label with a Func<bool> action, and SetMenu switches screen,
 * rebuilds the scrollable rows through GetMenuOptions and resets selection, scroll and pop-up
 * state. Item use goes through UseItem and the item's own OnUse, volume changes go through
 * AudioSettings, and the scene tree's pause follows the menu's visibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using Thecablepost.assets.common;

namespace Thecablepost.assets.gui.hud.menu
{
    public partial class InGameMenu : Control
    {
        /// <summary>
        /// Each action's pressed state from the previous frame, compared in _Process so that an
        /// action fires once per press instead of on every frame it is held.
        /// </summary>
        private bool _menuKeyLast = false;
        private bool _upLast = false;
        private bool _downLast = false;
        private bool _leftLast = false;
        private bool _rightLast = false;
        private bool _enterLast = false;

        /// <summary>
        /// Receives the InGameMenuOpen flag and supplies each character's HUD card, whose
        /// ForceOpenCard flag the apply-to pop-up drives.
        /// </summary>
        [Export]
        private Hud _hud;

        /// <summary>
        /// Root of the menu; its Visible flag is the menu's open state, and pausing the tree and
        /// the Hud flag are both set from it.
        /// </summary>
        [Export]
        private Control _menuContent;

        [Export]
        private RichTextLabel _consoleText;

        /// <summary>
        /// Background and text of the scrollable list; SetMenu shows them on every screen except
        /// the main menu.
        /// </summary>
        [Export]
        private Sprite2D _scrollableWindowBg;
        
        [Export]
        private RichTextLabel _scrollableWindowText;
        
        /// <summary>
        /// Description box, drawn by _Process only on the Items and Armour screens, when the
        /// selected row holds an item or a use message is pending.
        /// </summary>
        [Export]
        private Sprite2D _itemDescriptionBg;
        
        [Export]
        private RichTextLabel _itemDescriptionText;
        
        /// <summary>
        /// Apply-to pop-up and its stats column, visible only while _itemApplyToOpen is true.
        /// </summary>
        [Export]
        private Sprite2D _itemApplyToBg;
        
        [Export]
        private RichTextLabel _itemApplyToText;
        
        [Export]
        private RichTextLabel _itemApplyToCharStatsText;

        /// <summary>
        /// Sound players are optional: every call goes through ?. so an unset player stays silent.
        /// </summary>
        [Export]
        private AudioStreamPlayer _menuSelectSfx;

        [Export]
        private AudioStreamPlayer _menuConfirmSfx;

        [Export]
        private AudioStreamPlayer _menuReturnSfx;

        /// <summary>
        /// Screen currently shown; the Armour value is the one listed as "Accessories".
        /// </summary>
        private InGameMenuScreen _inGameMenuScreen = InGameMenuScreen.MainMenu;
        /// <summary>
        /// Item rows encode their inventory slot after a '|', as in "Name|3"; the drawing code
        /// splits on it to show only the name and to find characters whose armour or weapon slot is
        /// that number.
        /// </summary>
        private List<(string, Func<bool>)> _menuOptions = null;
        private List<(string, Func<bool>)> _scrollableWindowOptions = null;

        /// <summary>
        /// Index into _menuOptions, wrapping at both ends.
        /// </summary>
        private int _selectedOption = 0;

        /// <summary>
        /// Index into _scrollableWindowOptions; on the Options screen it also picks the volume
        /// channel that AdjustVolume changes.
        /// </summary>
        private int _scrollableWindowSelectedOption = 0;

        /// <summary>
        /// First line shown in the scrollable window, kept by UpdateScrollTo so the selection stays
        /// within the 8 visible lines.
        /// </summary>
        private int _scrollableWindowLastLineScrolledTo = 0;
        private const int LinesInViewOnScrollableWindow = 8;

        /// <summary>
        /// Pop-up state: the inventory slot being applied and the highlighted party member, where
        /// an index equal to the party size means the Back row.
        /// </summary>
        private bool _itemApplyToOpen = false;
        private int _selectedItemSlot = 0;
        private int _itemApplyToSelectedOption = 0;

        /// <summary>
        /// Message returned by an item use, shown in the description box until the timer, in
        /// seconds, runs out.
        /// </summary>
        private string _itemUseMessage = null;
        private double _itemUseMessageTimer = 0;
        
        /// <summary>
        /// Leaves the menu uninitialised if any required exported node is unset, so _menuOptions
        /// stays null; _Process runs the same check and returns early on every frame.
        /// </summary>
        public override void _Ready()
        {
            if (_hud is null ||
                _menuContent is null ||
                _consoleText is null ||
                _scrollableWindowBg is null ||
                _scrollableWindowText is null ||
                _itemDescriptionBg is null ||
                _itemDescriptionText is null ||
                _itemApplyToBg is null ||
                _itemApplyToText is null ||
                _itemApplyToCharStatsText is null)
            {
                GD.Print("Something is null I can feel it");
                return;
            }

            // The menu starts hidden and is opened by the inventory key.
            _menuContent.Visible = false;
            
            // List order is the on-screen order and the order that _selectedOption walks through.
            _menuOptions = new List<(string, Func<bool>)>
            {
                ("Items", () => SetMenu(InGameMenuScreen.Items)),
                ("Accessories", () =>  SetMenu(InGameMenuScreen.Armour)),
                ("Weapons", () =>  SetMenu(InGameMenuScreen.Weapons)),
                ("Mechanisms", () => SetMenu(InGameMenuScreen.Mechanics)),
                ("Options", () => SetMenu(InGameMenuScreen.Options)),
                ("Close", () => {
                    // Close hides and unpauses directly instead of going through SetMenu, and the
                    // screen is already MainMenu when this row can be chosen.
                    GetTree().Paused = false;
                    _menuContent.Visible = false;
                    _hud.InGameMenuOpen = false;
                    return false;
                }),
            };
            
            // Runs before the first _Process so _scrollableWindowOptions is not null, since the
            // drawing loop reads it without a check.
            SetMenu(InGameMenuScreen.MainMenu);
        }

        /// <summary>
        /// Per frame, in order: count down the use message, read input, handle the menu key, redraw
        /// the lists, description and pop-up, navigate if open, then store key states for edge
        /// detection.
        /// </summary>
        public override void _Process(double delta)
        {
            if (_hud is null ||
                _menuContent is null ||
                _consoleText is null ||
                _scrollableWindowBg is null ||
                _scrollableWindowText is null ||
                _itemDescriptionBg is null ||
                _itemDescriptionText is null ||
                _itemApplyToBg is null ||
                _itemApplyToText is null ||
                _itemApplyToCharStatsText is null)
            {
                GD.Print("Something is null I can feel it");
                return;
            }

            // Counts down by frame delta; a timer of 2 with 60 fps frames clears the message after
            // about 120 frames.
            if (_itemUseMessageTimer > 0)
            {
                _itemUseMessageTimer -= delta;
                if (_itemUseMessageTimer <= 0)
                {
                    _itemUseMessage = null;
                }
            }
            
            // Any strength above zero counts as pressed, so analog input triggers the same as a
            // key.
            bool menuKey = Input.GetActionStrength("Game_Inventory") > 0;
            bool up = Input.GetActionStrength("Game_Forward") > 0;
            bool down = Input.GetActionStrength("Game_Backward") > 0;
            bool left = Input.GetActionStrength("Game_Left") > 0;
            bool right = Input.GetActionStrength("Game_Right") > 0;
            bool enter = Input.GetActionStrength("Menu_Enter") > 0;

            // On a fresh press, from the main menu visibility toggles; from a sub-screen the menu
            // stays open and goes back to the main menu. SetMenu then resets all sub-screen state,
            // and pause and the Hud flag follow visibility.
            if (!_menuKeyLast && menuKey)
            {
                if (_inGameMenuScreen == InGameMenuScreen.MainMenu)
                {
                    _menuContent.Visible = !_menuContent.Visible;
                    if (_menuContent.Visible)
                    {
                        _menuConfirmSfx?.Play();
                    }
                    else
                    {
                        _menuReturnSfx?.Play();
                    }
                }
                else
                {
                    _menuReturnSfx?.Play();
                }

                SetMenu(InGameMenuScreen.MainMenu);
                GetTree().Paused = _menuContent.Visible;
                _hud.InGameMenuOpen = _menuContent.Visible;
            }


            if (_menuOptions is null)
            {
                GD.Print("_menuOptions is null");
                return;
            }
            

            // Rebuilt each frame, with " > " marking the selected row and three spaces padding the
            // others so labels stay aligned.
            var menuTxt = "";
            for (var i = 0; i < _menuOptions.Count; i++)
            {
                menuTxt += (_selectedOption == i ? " > " : "   ") + _menuOptions[i].Item1 + "\n";
            }
            _consoleText.Text = menuTxt;

            // Redrawn each frame even while hidden. Each row writes the part before '|', then a
            // 100 by 100 icon for every character whose ArmourSlot or WeaponSlot equals the number
            // after '|'; rows with no '|', such as Back and the volume sliders, get no icons.
            _scrollableWindowText.Clear();
            for (int i = 0; i < _scrollableWindowOptions.Count; i++)
            {
                _scrollableWindowText.AddText((_scrollableWindowSelectedOption == i ? " > " : "   ") + _scrollableWindowOptions[i].Item1.Split("|")[0] + "   ");
                foreach(CharacterState c in GameState.Instance.GetCharacterStates())
                {
                    var idxSplit = _scrollableWindowOptions[i].Item1.Split("|");
                    if (idxSplit.Length == 2)
                    {
                        if (c.ArmourSlot == int.Parse(idxSplit[1]) || c.WeaponSlot == int.Parse(idxSplit[1]))
                        {
                            if (c.IconImg is not null)
                            {
                                _scrollableWindowText.AddImage(c.IconImg, 100, 100, new Color(1f, 1f, 1f, 1f));
                            }
                        }
                    }
                }
                _scrollableWindowText.AddText("\n");
            }
            
            // A pending use message takes priority over the item's description. A row with no slot
            // (selectedSlot of -1, such as Back) or an empty or out-of-range slot hides the box.
            // The Weapons screen is not included here.
            if (_inGameMenuScreen == InGameMenuScreen.Items || _inGameMenuScreen == InGameMenuScreen.Armour)
            {
                var selectedSplit = _scrollableWindowOptions[_scrollableWindowSelectedOption].Item1.Split("|");
                var selectedSlot = selectedSplit.Length == 2 ? int.Parse(selectedSplit[1]) : -1;
                if (_itemUseMessage is not null)
                {
                    _itemDescriptionText.Text = _itemUseMessage;
                    _itemDescriptionBg.Visible = true;
                }
                else if (selectedSlot >= 0 && selectedSlot < GameState.Instance.InventoryState.Slots.Length && 
                    GameState.Instance.InventoryState.Slots[selectedSlot] is not null)
                {
                    _itemDescriptionText.Text = ItemTypeUtils.GetItemDetails(GameState.Instance.InventoryState.Slots[selectedSlot]).Value.Description;
                    _itemDescriptionBg.Visible = true;
                }
                else
                {
                    _itemDescriptionText.Text = "";
                    _itemDescriptionBg.Visible = false;
                }
            }
            // Lists party members in GetCharacterStates order, then Back. Only the highlighted
            // member's HUD card is forced open, so the player sees the stats of whoever would
            // receive the item.
            if (_itemApplyToOpen)
            {
                _itemApplyToBg.Visible = true;
                _itemApplyToText.Visible = true;
                _itemApplyToCharStatsText.Visible = true;

                _itemApplyToText.Clear();
                _itemApplyToCharStatsText.Clear();

                List<CharacterState> partyMembers = GameState.Instance.GetCharacterStates().Where(x => x.InParty).ToList();
                for (int i = 0; i < partyMembers.Count; i++)
                {
                    _itemApplyToText.AddText(_itemApplyToSelectedOption == i ? " > " : "   ");
                    _itemApplyToText.AddText(partyMembers[i].Name);

                    Characters c = GameState.Instance.GetCharacterFromState(partyMembers[i]);
                    CharacterHud ch = _hud.GetHudOfCharacter(c);
                    ch.ForceOpenCard = _itemApplyToSelectedOption == i;

                    // Stats are rebuilt in parallel with the names, giving one block of lines per
                    // member.
                    _itemApplyToCharStatsText.AddText("HP: " + partyMembers[i].GetHealth());
                    _itemApplyToCharStatsText.Newline();
                    _itemApplyToCharStatsText.AddText("FP: TODO");
                    _itemApplyToCharStatsText.Newline();
                    // Attack and defence are read from the equipped item's description with every
                    // non-digit removed, so "Deals 12 damage" gives 12. A slot of -1 or an empty
                    // slot leaves the value at 0.
                    int attack = 0;
                    if (partyMembers[i].WeaponSlot != -1 && GameState.Instance.InventoryState.Slots[partyMembers[i].WeaponSlot] is not null)
                    {
                        attack = int.Parse(System.Text.RegularExpressions.Regex.Replace(ItemTypeUtils.GetItemDetails(GameState.Instance.InventoryState.Slots[partyMembers[i].WeaponSlot]).Value.Description, "[^\\d]", ""));
                    }
                    int defence = 0;
                    if (partyMembers[i].ArmourSlot != -1 && GameState.Instance.InventoryState.Slots[partyMembers[i].ArmourSlot] is not null)
                    {
                        defence = int.Parse(System.Text.RegularExpressions.Regex.Replace(ItemTypeUtils.GetItemDetails(GameState.Instance.InventoryState.Slots[partyMembers[i].ArmourSlot]).Value.Description, "[^\\d]", ""));
                    }
                    _itemApplyToCharStatsText.AddText("Attack: " + attack);
                    _itemApplyToCharStatsText.Newline();
                    _itemApplyToCharStatsText.AddText("Defence: " + defence);
                    _itemApplyToCharStatsText.Newline();
                    _itemApplyToCharStatsText.AddText("Luck: TODO");
                    _itemApplyToCharStatsText.Newline();

                    _itemApplyToText.Newline();
                }

                // The Back row's index equals the party size, matching the wrap bounds used by up
                // and down.
                _itemApplyToText.AddText((_itemApplyToSelectedOption == partyMembers.Count ? " > " : "   ") + "Back");
            }
            else
            {
                // With the pop-up closed, every HUD card's forced-open flag is cleared each frame.
                _itemApplyToBg.Visible = false;
                _itemApplyToText.Visible = false;
                _itemApplyToCharStatsText.Visible = false;
                
                // Every character except NONE and Sarah has a HUD card to reset. GetHudOfCharacter
                // is not called for them.
                foreach (Characters c in Enum.GetValues(typeof(Characters)))
                {
                    if (c == Characters.NONE || c == Characters.Sarah)
                    {
                        continue;
                    }

                    CharacterHud ch = _hud.GetHudOfCharacter(c);
                    ch.ForceOpenCard = false;
                }
            }

            
            // Navigation runs only while open; up and down wrap within whichever list is active:
            // the main list, the pop-up (party size + 1 rows), or the scrollable list.
            if (_menuContent.Visible)
            {  
                if (up && !_upLast)
                {
                    _menuSelectSfx?.Play();
                    if (_inGameMenuScreen == InGameMenuScreen.MainMenu)
                    {
                        _selectedOption--;
                        if (_selectedOption < 0)
                        {
                            _selectedOption = _menuOptions.Count - 1;
                        }
                    }
                    else
                    {
                        if (_itemApplyToOpen)
                        {
                            _itemApplyToSelectedOption--;
                            if (_itemApplyToSelectedOption < 0)
                            {
                                // Wraps to the party size, which is the Back row.
                                _itemApplyToSelectedOption = GameState.Instance.GetCharacterStates().Where(x => x.InParty).ToList().Count;
                            }
                        }
                        else
                        {
                            _scrollableWindowSelectedOption--;
                            if (_scrollableWindowSelectedOption < 0)
                            {
                                _scrollableWindowSelectedOption = _scrollableWindowOptions.Count - 1;
                            }
                            // Moves the scroll window if the new selection falls outside the
                            // visible lines.
                            UpdateScrollTo();
                        }
                    }
                    
                }

                if (down && !_downLast)
                {
                    _menuSelectSfx?.Play();
                    if (_inGameMenuScreen == InGameMenuScreen.MainMenu)
                    {
                        _selectedOption++;
                        if (_selectedOption >= _menuOptions.Count)
                        {
                            _selectedOption = 0;
                        }
                    }
                    else
                    {
                        if (_itemApplyToOpen)
                        {
                            _itemApplyToSelectedOption++;
                            // With 3 party members the rows are 0 to 3, and moving down from 3
                            // returns to 0.
                            if (_itemApplyToSelectedOption >= GameState.Instance.GetCharacterStates().Where(x => x.InParty).ToList().Count + 1)
                            {
                                _itemApplyToSelectedOption = 0;
                            }
                        }
                        else
                        {
                            _scrollableWindowSelectedOption++;
                            if (_scrollableWindowSelectedOption >= _scrollableWindowOptions.Count)
                            {
                                _scrollableWindowSelectedOption = 0;
                            }
                            UpdateScrollTo();
                        }
                    }
                }

                if (enter && !_enterLast)
                {
                    if (_inGameMenuScreen == InGameMenuScreen.MainMenu)
                    {
                        // Close is matched by its label only to choose the return sound; its
                        // action runs either way.
                        bool isCloseOption = _menuOptions[_selectedOption].Item1.Contains("Close");
                        if (isCloseOption)
                        {
                            _menuReturnSfx?.Play();
                        }
                        else
                        {
                            _menuConfirmSfx?.Play();
                        }
                        // Screen rows call SetMenu; Close hides the menu and unpauses.
                        _menuOptions[_selectedOption].Item2();
                    }
                    else
                    {
                        if (_itemApplyToOpen)
                        {
                            var partyMembers = GameState.Instance.GetCharacterStates().Where(x => x.InParty).ToList();
                            // The Back row closes the pop-up and keeps the current list.
                            if (_itemApplyToSelectedOption >= partyMembers.Count)
                            {
                                _menuReturnSfx?.Play();
                                _itemApplyToOpen = false;
                            }
                            else
                            {
                                // dirty way of handling weapons, remove when more items are made
                                if (_inGameMenuScreen == InGameMenuScreen.Items || _inGameMenuScreen == InGameMenuScreen.Armour ||
                                    _inGameMenuScreen == InGameMenuScreen.Weapons)
                                {
                                    // UseItem runs the item's OnUse for the chosen member. A
                                    // result that carries a message keeps the player on this
                                    // screen and shows the message for 2 seconds. A result without
                                    // one returns to the main menu.
                                    var useResult = UseItem(_selectedItemSlot, partyMembers[_itemApplyToSelectedOption]);
                                    if (useResult.Message is not null)
                                    {
                                        _itemUseMessage = useResult.Message;
                                        _itemUseMessageTimer = 2;
                                        _itemApplyToOpen = false;

                                        // Shows the list and description again so the message is
                                        // visible after the pop-up closes.
                                        _scrollableWindowBg.Visible = true;
                                        _scrollableWindowText.Visible = true;
                                        _itemDescriptionBg.Visible = true;
                                        _itemDescriptionText.Visible = true;
                                    }
                                    else
                                    {
                                        _menuConfirmSfx?.Play();
                                        SetMenu(InGameMenuScreen.MainMenu);
                                    }
                                }
                                else
                                {
                                    _menuConfirmSfx?.Play();
                                    _itemApplyToOpen = false;
                                }
                            }
                        }
                        else
                        {
                            // Back is recognised by label text. Item rows open the pop-up, volume
                            // rows do nothing, and Back rows call SetMenu or ExitOptions.
                            bool isBackOption = _scrollableWindowOptions[_scrollableWindowSelectedOption].Item1.Contains("Back");
                            if (isBackOption)
                            {
                                _menuReturnSfx?.Play();
                            }
                            else
                            {
                                _menuConfirmSfx?.Play();
                            }
                            _scrollableWindowOptions[_scrollableWindowSelectedOption].Item2();
                        }
                    }
                }

                // Left and right change the selected channel by 10; on the Back row (index 4)
                // AdjustVolume matches no case.
                if (_inGameMenuScreen == InGameMenuScreen.Options)
                {
                    if (left && !_leftLast)
                    {
                        AdjustVolume(_scrollableWindowSelectedOption, -10);
                        _menuSelectSfx?.Play();
                    }

                    if (right && !_rightLast)
                    {
                        AdjustVolume(_scrollableWindowSelectedOption, 10);
                        _menuSelectSfx?.Play();
                    }
                }
            }
            

            // Stored after all handling, including while the menu is closed, so the next frame's
            // edges compare against this frame.
            _upLast = up;
            _downLast = down;
            _leftLast = left;
            _rightLast = right;
            _enterLast = enter;
            _menuKeyLast = menuKey;
        }

        private void UpdateScrollTo()
        {
            if (_scrollableWindowOptions.Count <= LinesInViewOnScrollableWindow)
            {
                return;
            }

            if (_scrollableWindowSelectedOption >= _scrollableWindowLastLineScrolledTo + LinesInViewOnScrollableWindow)
            {
                while(_scrollableWindowSelectedOption >= _scrollableWindowLastLineScrolledTo + LinesInViewOnScrollableWindow)
                {
                    _scrollableWindowLastLineScrolledTo++;
                }
                _scrollableWindowText.ScrollToLine(_scrollableWindowLastLineScrolledTo);
            }
            if (_scrollableWindowSelectedOption < _scrollableWindowLastLineScrolledTo)
            {
                while(_scrollableWindowSelectedOption < _scrollableWindowLastLineScrolledTo)
                {
                    _scrollableWindowLastLineScrolledTo--;
                }
                _scrollableWindowText.ScrollToLine(_scrollableWindowLastLineScrolledTo);
            }
        }

        /// <summary>
        /// Item screens list each occupied inventory slot whose item's Screen matches the current
        /// screen, in slot order, followed by Back. Options builds four sliders from AudioSettings
        /// at call time, which is why AdjustVolume rebuilds the list. Any other screen, MainMenu
        /// included, gets one placeholder row.
        /// </summary>
        private List<(string, Func<bool>)> GetMenuOptions()
        {
            if (_inGameMenuScreen == InGameMenuScreen.Items || _inGameMenuScreen == InGameMenuScreen.Armour ||
                _inGameMenuScreen == InGameMenuScreen.Weapons)
            {
                var menuOptions = new List<(string, Func<bool>)>();

                for(var i = 0; i < GameState.Instance.InventoryState.Slots.Length; i++)
                {
                    var itemDetails = ItemTypeUtils.GetItemDetails(GameState.Instance.InventoryState.Slots[i]);
                    if (itemDetails != null && itemDetails.Value.Screen == _inGameMenuScreen)
                    {
                        // Copied on each pass so each closure captures its own slot number instead
                        // of the single shared loop variable.
                        var slotIndex = i;
                        menuOptions.Add((itemDetails.Value.Name + "|" + slotIndex, () => 
                        {
                            _selectedItemSlot = slotIndex;
                            _itemApplyToSelectedOption = 0;
                            _itemApplyToOpen = true;
                            return true;
                        }));
                    }
                }
                // The "// Back" label has no '|', so it gets no icons and no description.
                menuOptions.Add(("// Back", () => SetMenu(InGameMenuScreen.MainMenu)));
                return menuOptions;
            }
            else if (_inGameMenuScreen == InGameMenuScreen.Options)
            {
                return new List<(string, Func<bool>)>
                {
                    (FormatVolumeSlider("Master", AudioSettings.Data.MasterVolume), () => false),
                    (FormatVolumeSlider("Music", AudioSettings.Data.MusicVolume), () => false),
                    (FormatVolumeSlider("SFX", AudioSettings.Data.SfxVolume), () => false),
                    (FormatVolumeSlider("Dialog", AudioSettings.Data.DialogVolume), () => false),
                    ("// Back", ExitOptions),
                };
            }
            else
                return new List<(string, Func<bool>)> { ("UNKNOWN SCREEN", () => false) };
        }

        /// <summary>
        /// Switches screens and resets all per-screen state, including the pop-up and any pending
        /// use message. It returns false so it can be used directly as an option action.
        /// </summary>
        private bool SetMenu(InGameMenuScreen screen)
        {
            _inGameMenuScreen = screen;
            _scrollableWindowOptions = GetMenuOptions();
            _scrollableWindowLastLineScrolledTo = 0;
            _scrollableWindowSelectedOption = 0;
            _itemApplyToSelectedOption = 0;
            _itemApplyToOpen = false;
            _itemUseMessage = null;
            _itemUseMessageTimer = 0;
            // The main menu hides the scrollable window. The description box starts hidden, and
            // _Process shows it when there is something to describe.
            _scrollableWindowBg.Visible = screen != InGameMenuScreen.MainMenu;
            _scrollableWindowText.Visible = screen != InGameMenuScreen.MainMenu;
            _itemDescriptionBg.Visible = false;
            _itemDescriptionText.Visible = screen != InGameMenuScreen.MainMenu;

            _scrollableWindowText.ScrollToLine(0);

            return false;
        }

        /// <summary>
        /// Calls the item's OnUse with the target and slot, and empties the slot here when the
        /// result reports Consumed. If the slot has no details or no OnUse, the result is
        /// ItemUseResult.Fail().
        /// </summary>
        private ItemUseResult UseItem(int slot, CharacterState applyTo)
        {
            var itemDetails = ItemTypeUtils.GetItemDetails(GameState.Instance.InventoryState.Slots[slot]);
            if (itemDetails != null && itemDetails.Value.OnUse != null)
            {
                var result = itemDetails.Value.OnUse(applyTo, slot);
                if (result.Consumed)
                {
                    GameState.Instance.InventoryState.Slots[slot] = null;
                }
                return result;
            }
            else
            {
                return ItemUseResult.Fail();
            }
        }

        /// <summary>
        /// Integer division rounds down, so 75 gives 7 blocks and "Master   [=======   ]  75%". The
        /// bar needs volume/10 to stay between 0 and 10, or new string receives a negative count.
        /// </summary>
        private static string FormatVolumeSlider(string label, int volume)
        {
            // Each block represents 10%: at 100% all 10 are filled
            var blocks = volume / 10;
            var bar = new string('=', blocks) + new string(' ', 10 - blocks);
            return $"{label,-8} [{bar}] {volume,3}%";
        }

        /// <summary>
        /// The index follows the Options rows: 0 is master, 1 music, 2 SFX and 3 dialog. The setter
        /// receives the current value plus delta. The rows are rebuilt so the slider shows the new
        /// value, and the selection is kept because SetMenu is not called.
        /// </summary>
        private void AdjustVolume(int optionIndex, int delta)
        {
            switch (optionIndex)
            {
                case 0: AudioSettings.SetMasterVolume(AudioSettings.Data.MasterVolume + delta); break;
                case 1: AudioSettings.SetMusicVolume(AudioSettings.Data.MusicVolume + delta); break;
                case 2: AudioSettings.SetSfxVolume(AudioSettings.Data.SfxVolume + delta); break;
                case 3: AudioSettings.SetDialogVolume(AudioSettings.Data.DialogVolume + delta); break;
            }
            _scrollableWindowOptions = GetMenuOptions();
        }

        /// <summary>
        /// Volumes are saved only when Options is left through Back; leaving with the menu key
        /// calls SetMenu directly and skips Save.
        /// </summary>
        private bool ExitOptions()
        {
            AudioSettings.Save();
            return SetMenu(InGameMenuScreen.MainMenu);
        }
    }  
}
