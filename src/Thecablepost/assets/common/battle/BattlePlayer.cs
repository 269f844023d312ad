/*
 * Carries the character controller for one battle participant, which is set only during
 * initialization.
 */
using Godot;

namespace Thecablepost.assets.common.battle;

public class BattlePlayer
{
	public CharacterController CharacterController { get; init; } = null;
}
