/*
 * Screens the in-game menu can show, from main menu to options.
 */
namespace Thecablepost.assets.gui.hud.menu;

public enum InGameMenuScreen {
    MainMenu,
    Items,
    Armour,
    Weapons,
    Mechanics,
    Options,
}
