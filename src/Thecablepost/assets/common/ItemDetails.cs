/*
 * Describes an item: its display text, the menu screen it belongs to, and a use callback that maps
 * a CharacterState and an int to an ItemUseResult.
 */
using System;
using Thecablepost.assets.gui.hud.menu;

namespace Thecablepost.assets.common;

public record struct ItemDetails
{
    public string Name { get; init; }
    public string Description { get; init; }
    public InGameMenuScreen Screen { get; init; }
    public Func<CharacterState, int, ItemUseResult> OnUse { get; init; }
}
