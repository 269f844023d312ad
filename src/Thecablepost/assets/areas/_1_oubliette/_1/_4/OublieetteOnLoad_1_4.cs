/*
 * Sets up the scene on entry and puts Anten in the party. If a save-point position is stored,
 * _Ready places Anten there facing Weyland, gives the player control and clears the stored
 * position. _Ready also sets _loadedFromSave, which makes _Process skip everything else. Otherwise
 * _Process plays a 3.5 second fall in which Anten spins through four facings while dropping. On
 * landing, Anten is handed to the player and 16 trash-bag effects spawn at the landing spot.
 */
using Godot;
using Thecablepost.assets.characters;
using Thecablepost.assets.common;

namespace Thecablepost.assets.areas._1_oubliette._1._4;

public partial class OublieetteOnLoad_1_4 : Node2D
{
    [Export]
    CharacterController _anten = null;
    [Export]
    PackedScene _trashBagEffect = null;
    [Export]
    CharacterController _weyland = null;

    /// <summary>
    /// This holds the seconds elapsed in the fall and stops growing once it reaches _totalFallTime.
    /// </summary>
    double _sceneTime = 0;
    bool _loadedFromSave = false;

    readonly float _totalFallTime = 3.5f;

    // Called when the node enters the scene tree for the first time.
    public override void _Ready()
    {
        GameState.Instance.AntenState.InParty = true;

        // Both coordinates must be present, and one stored coordinate on its own is ignored.
        if (GameState.Instance.SavePointPositionX != null && GameState.Instance.SavePointPositionY != null)
        {
            _loadedFromSave = true;
            if (_anten != null)
            {
                _anten.GlobalPosition = new Vector2((float)GameState.Instance.SavePointPositionX, (float)GameState.Instance.SavePointPositionY);
                if (_weyland != null)
                {
                    _anten.LookAt(_weyland);
                }
                _anten.InputMode = CharacterInputMode.Player;
            }
            // Clearing these means a later entry without a fresh save plays the fall.
            GameState.Instance.SavePointPositionX = null;
            GameState.Instance.SavePointPositionY = null;
        }
    }

    // Called every frame. 'delta' is the elapsed time since the previous frame.
    public override void _Process(double delta)
    {
        if (_anten == null)
        {
            GD.Print("ANTEN NULL YOU FOOL");
            return;
        }

        if (_loadedFromSave)
        {
            return;
        }

        // Once _sceneTime reaches the limit, this block never runs again, so the landing effects
        // spawn exactly once.
        if (_sceneTime < _totalFallTime)
        {
            _sceneTime += delta;

            // On the frame that crosses the limit (for example 3.49 + 0.02 = 3.51), this landing
            // branch runs instead of the position update. Anten therefore keeps the last
            // interpolated y.
            if (_sceneTime >= _totalFallTime)
            {
                _anten.InputMode = CharacterInputMode.Player;

                if (_trashBagEffect != null)
                {
                    for (int i = 0; i < 16; ++i)
                    {
                        TrashBagLandEffect trashBagEffect = _trashBagEffect.Instantiate<TrashBagLandEffect>();
                        trashBagEffect.Anten = _anten;
                        GetParent().AddChild(trashBagEffect);
                        trashBagEffect.GlobalPosition = _anten.GlobalPosition;
                    }
                }
                else
                {
                    GD.Print("Trash bag NULL YOU FOOL");
                }
            }
            else
            {
                // Spin animation
                int index = Mathf.FloorToInt(_sceneTime / 0.15f) % 4;
                if (index == 3)
                    _anten.LockTo(Vector2.Up);
                if (index == 0)
                    _anten.LockTo(Vector2.Left);
                if (index == 1)
                    _anten.LockTo(Vector2.Right);
                if (index == 2)
                    _anten.LockTo(Vector2.Down);

                // X is kept while y moves from -900 to -54. At 1.75 s, t = 0.5, so y = -900 + 0.5
                // × 846 = -477.
                _anten.GlobalPosition = new Vector2(_anten.GlobalPosition.X, (float)Mathf.Lerp(-900, -54, _sceneTime / _totalFallTime));
            }
        }
    }
}
