using Godot;

namespace Thecablepost.assets.common
{
    /// <summary>
    /// Identifies item kinds; names starting with Test are test entries.
    /// </summary>
    public enum ItemType {
        TestItem,
        HealingPotion,
        TestHelmet
    }
}
