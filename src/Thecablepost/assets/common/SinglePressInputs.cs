/*
 * Reports the swap-character action as a single press: true only on the call where its strength
 * rises from zero, false while held.
 */
using Godot;

namespace Thecablepost.assets.common;

public static class SinglePressInputs
{
	private static bool _lastPressedSwapCharacter = false;

	public static bool GetPressedSwapCharacter()
	{
		var inputStrength = Input.GetActionStrength("Game_SwapCharacter");
		if (inputStrength > 0 && !_lastPressedSwapCharacter)
		{
			_lastPressedSwapCharacter = (inputStrength > 0);
			return true;
		}
		_lastPressedSwapCharacter = (inputStrength > 0);
		return false;
	}
}
