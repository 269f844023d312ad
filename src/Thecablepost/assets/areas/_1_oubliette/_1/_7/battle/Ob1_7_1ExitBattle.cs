/*
 * Sets the shared DoneBattle flag once the exported battle reports a win.
 */
using Godot;
using Thecablepost.assets.common;

namespace Thecablepost.assets.areas._1_oubliette._1._7.battle
{
    public partial class Ob1_7_1ExitBattle : Node2D
    {
        [Export]
        private Battle _battle;

        public override void _Ready()
        {
            // This needs _battle assigned in the editor before _Ready runs.
            _battle.OnWin += () =>
            {
                GameState.Instance.DoneBattle = true;
            };
        }
    }
}
