/*
 * Each frame it tries to drop one random piece of trash at a random point within 400 units of Teru
 * on each axis, but only where layer 0 of the tile map holds a tile with collision polygons. It
 * also counts down the shared InvulnerabilityTime that trash resets on a hit, and on ready it
 * marks both characters in the party and turns on the danger zone.
 */
using Godot;
using System;
using Thecablepost.assets.common;

public partial class FallingTrashSpawner : Node2D
{
    [Export] private CharacterController _teru;
    [Export] private CharacterController _anten;
    [Export] private PackedScene[] _trashScenes;
    [Export] private TileMap _tileMap;
    [Export] public AudioStreamPlayer HitSfx;

    public double InvulnerabilityTime = 0;

    private Random _random;

    public override void _Ready()
    {
        _random = new Random();
        
        GameState.Instance.AntenState.InParty = true;
        GameState.Instance.TeruState.InParty = true;
        GameState.Instance.DangerZone = true;
    }

    public override void _Process(double delta)
    {
        // This keeps going below zero, since trash only checks for <= 0.
        InvulnerabilityTime -= delta;

        Vector2 targetGlobalPosition = _teru.Position + new Vector2((float)_random.NextDouble() * 800 - 400,
                (float)_random.NextDouble() * 800 - 400);
        // Subtracting the tile map's Position gives map-local coordinates for LocalToMap.
        Vector2I targetMapCell = _tileMap.LocalToMap(new Vector2I(
                (int)Math.Floor(targetGlobalPosition.X - _tileMap.Position.X),
                (int)Math.Floor(targetGlobalPosition.Y - _tileMap.Position.Y)));
        TileData tileData = _tileMap.GetCellTileData(0, targetMapCell);

        // if it's a solid background tile
        if (tileData != null && tileData.GetCollisionPolygonsCount(0) > 0)
        {
            // The upper bound of Next is exclusive, so every scene in the array can be picked.
            int index = _random.Next(0, _trashScenes.Length);
            FallingTrash trash = _trashScenes[index].Instantiate<FallingTrash>();
            trash.Position = targetGlobalPosition;
            trash.Teru = _teru;
            trash.Anten = _anten;
            trash.FallingTrashSpawner = this;

            AddChild(trash);
        }
    }
}
