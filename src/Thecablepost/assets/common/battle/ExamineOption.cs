/*
 * Holds values set in the editor: a name, three dialogue strings and a flag that starts false.
 */
using Godot;

namespace Thecablepost.assets.common.battle
{
    public partial class ExamineOption : Node2D
    {
        [Export]
        public string Name;
        [Export]
        public string Dialogue1;
        [Export]
        public string Dialogue2;
        [Export]
        public string Dialogue3;
        [Export]
        public bool Used = false;
    }
}
