/*
 * Ways a character's movement can be driven or locked.
 */
namespace Thecablepost.assets.characters;

public enum CharacterInputMode {
    Pathfind,
    ContinuousPathfind,
    Player,
    PlayerLeftRight,
    Locked,
}
