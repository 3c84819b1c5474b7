using UnityEngine;

/// <summary>
/// One mahjong tile: grid cell, layer and face; Position is in grid cells (y downward) and a tile
/// covers Size cells.
/// </summary>
public class Tile
{
    // Read by Layer's static initialisers, so they must be set inline.
    public static readonly Vector2Int Size = new Vector2Int(2, 2);
    // Sprite pixels: the whole image, its bottom face and its top face (offset one layer up-left).
    public static readonly Vector2Int TileSize = new Vector2Int(100, 100);
    public static readonly RectInt TileFloor = new RectInt(8, 8, 92, 92);
    public static readonly RectInt TileCeil = new RectInt(0, 0, 92, 92);

    private const string NamePrefix = "tile";

    public readonly int TileId;
    public int Layer;
    public Vector2Int Position;
    // 0 = unassigned, 1..44 = sprite gfx/tile/tileNN.
    public int FaceId;
    public bool Unknown;
    public bool Touchable;
    public bool Turning;
    // The tile's scene object; plain object, so callers cast and null it themselves.
    public object GameObject;

    public Tile(int tileId)
    {
        TileId = tileId;
    }

    public static string uid2name(int tileId)
    {
        return NamePrefix + tileId;
    }

    /// <summary>
    /// 0 for any name that is not a tile name.
    /// </summary>
    public static int name2uid(string name)
    {
        int uid;
        if (name != null && name.StartsWith(NamePrefix) && int.TryParse(name.Substring(NamePrefix.Length), out uid))
        {
            return uid;
        }
        return 0;
    }
}
