/*
 * Models a layered tile board as occupancy grids plus a tile list, with helpers to find which
 * tiles can be picked and to give tiles matching faces. Each Layer stores one int per grid cell,
 * zero meaning empty and otherwise the id of the tile covering it; Layout keeps its tile list, id
 * lookup and Layer list in step through addTile, removeTile and removeLayer. updateTouchableTiles
 * sets the Touchable flags that getRandomPair and calcFaceIds read, and calcFaceIds plays pairs
 * off a scratch copy so faces follow a removal order that copy could perform.
 */
using System.Collections.Generic;
using UnityEngine;

public class Layer
{
    public static readonly float CellWidth = (float)Tile.TileFloor.x / Tile.Size.x;
    public static readonly float CellHeight = (float)Tile.TileFloor.y / Tile.Size.y;
    /// <summary>
    /// The grid is 20 tiles wide and 10 high counted in cells; a tile covers Tile.Size cells, and
    /// tile positions are cell coordinates.
    /// </summary>
    public static readonly Vector2Int GridSize = new Vector2Int(20 * Tile.Size.x, 10 * Tile.Size.y);
    public static int CellCount { get { return GridSize.x * GridSize.y; } }
    public int[] Cells = new int[CellCount];

    public Layer()
    {
        clearCells();
    }

    public void clearCells()
    {
        for (int i = 0; i < CellCount; ++i)
        {
            Cells[i] = 0;
        }
    }

    /// <summary>
    /// Writes the tile id into every cell of its footprint, overwriting any tile already there. The
    /// footprint must lie inside the grid, as getCellIndex does not range-check.
    /// </summary>
    public void addTile(Tile tile)
    {
        for (int j = 0; j < Tile.Size.y; ++j)
        {
            for (int i = 0; i < Tile.Size.x; ++i)
            {
                Cells[getCellIndex(tile.Position.x + i, tile.Position.y + j)] = tile.TileId;
            }
        }
    }

    /// <summary>
    /// Zeroes every footprint cell without checking which id it holds.
    /// </summary>
    public void removeTile(Tile tile)
    {
        for (int j = 0; j < Tile.Size.y; ++j)
        {
            for (int i = 0; i < Tile.Size.x; ++i)
            {
                Cells[getCellIndex(tile.Position.x + i, tile.Position.y + j)] = 0;
            }
        }
    }

    /// <summary>
    /// Row-major: with a width of W cells, cell (x, y) sits at y*W + x, so an x past the row end
    /// addresses the next row.
    /// </summary>
    public int getCellIndex(int x, int y)
    {
        return y * GridSize.x + x;
    }

    public int getCell(int x, int y)
    {
        return Cells[getCellIndex(x, y)];
    }

    /// <summary>
    /// True as soon as any cell in the rectangle is occupied; a rectangle of zero width or height
    /// finds nothing.
    /// </summary>
    public bool castByRect(RectInt rect)
    {
        for (int j = 0; j < rect.height; ++j)
        {
            for (int i = 0; i < rect.width; ++i)
            {
                int idx = getCellIndex(rect.x + i, rect.y + j);
                if (Cells[idx] != 0)
                {
                    return true;
                }
            }
        }

        return false;
    }
}

public class Layout
{
    public const int ScreenWidth = 3840;
    public const int ScreenHeight = 2160;


    public List<Layer> Layers { get { return mLayers; } }
    public List<Tile> Tiles { get { return mTiles; } }

    public string DialogBefore { get; set; }
    public string DialogAfter { get; set; }
    public string Ispy { get; set; }
    public bool TransparentIspy { get; set; }
    public IspyMode IspyGameMode = IspyMode.SingleNormal;
    public Color Color { get; set; }

    /// <summary>
    /// Static, so ids keep rising across every Layout, scratch copies included; they start at 1024
    /// and only grow, so none is 0, the value the grids use for empty.
    /// </summary>
    private static int TileIdCounter = 1024;
    private List<Layer> mLayers = new List<Layer>();
    private List<Tile> mTiles = new List<Tile>();
    private Dictionary<int, Tile> mTileMap = new Dictionary<int, Tile>();

    public Layout()
    {
        Layers.Add(new Layer());
    }


    /// <summary>
    /// Unknown modes map to single_normal and str2mode maps unknown strings to SingleNormal, so
    /// every mode round-trips.
    /// </summary>
    public static string mode2str(IspyMode gameMode)
    {
        switch (gameMode)
        {
            case IspyMode.PairsIdentical: return "pairs_identical";
            case IspyMode.PairsNormal: return "pairs_normal";
            case IspyMode.SingleSilhouette: return "single_silhouette";
            case IspyMode.SingleNormal:
            default: return "single_normal";
        };
    }

    public static IspyMode str2mode(string str)
    {
        switch (str)
        {
            case "pairs_identical": return IspyMode.PairsIdentical;
            case "pairs_normal": return IspyMode.PairsNormal;
            case "single_silhouette": return IspyMode.SingleSilhouette;
            case "single_normal":
            default: return IspyMode.SingleNormal;
        }
    }

    /// <summary>
    /// Returns count distinct faces from 1 to 44 in random order, or all 44 when count is 44 or
    /// more. The shuffle swaps each position with a random one anywhere in the list; Random.Range
    /// excludes its upper bound.
    /// </summary>
    public static int[] getRandomFaces(int count)
    {
        List<int> faces = new List<int>();
        for (int i = 0; i < 44; i++)
        {
            faces.Add(i + 1);
        }
        for (int i = 0; i < faces.Count; i++)
        {
            int j = Random.Range(0, faces.Count);
            if (i == j)
                continue;

            int tmp = faces[j];
            faces[j] = faces[i];
            faces[i] = tmp;
        }

        if (faces.Count <= count)
        {
            return faces.ToArray();
        }

        int removecount = faces.Count - count;
        faces.RemoveRange(faces.Count - removecount, removecount);

        return faces.ToArray();
    }


    /// <summary>
    /// Scratch copies get new ids, so faceTileMap links each copy back to the real tile that
    /// receives the face. addTile puts a layer index past the top on the next new layer, so copies
    /// keep their layers when Tiles lists lower layers first, as sortTiles orders them.
    /// </summary>
    public bool calcFaceIds()
    {
        Layout tmplayout = new Layout();
        Dictionary<int, Tile> faceTileMap = new Dictionary<int, Tile>();
        foreach (var tile in Tiles)
        {
            Tile copyTile = tmplayout.addTile(tile.Layer, tile.Position);
            faceTileMap.Add(copyTile.TileId, tile);
        }

        // One bit per face id, marking faces already used for a hidden tile; ids are at most 44,
        // so they fit in a long.
        long hiddenUsedFaceIds = 0;
        List<Tile> tiles = new List<Tile>();
        int[] randomFaceIds = getRandomFaces(20);
        // i counts real tiles still without a face here; the loop stops below two, so an odd tile
        // count leaves one tile unassigned.
        for (int i = Tiles.Count; i > 1;)
        {
            tiles.Clear();
            tmplayout.updateTouchableTiles();
            foreach (var tile in tmplayout.Tiles)
            {
                if (tile.Touchable)
                    tiles.Add(tile);
            }

            // Higher layers first, so tiles[0], which always takes part in the next pair, is a top
            // tile; its partner is any other touchable tile.
            tiles.Sort(delegate (Tile x, Tile y)
            {
                return y.Layer.CompareTo(x.Layer);
            });
            int remainingBefore = i;
            while (tiles.Count >= 2)
            {
                int pairIdx = tiles.Count > 2 ? Random.Range(1, tiles.Count) : tiles.Count - 1;
                int faceId = randomFaceIds[Random.Range(0, 20)];
                bool hidden = false;
                // About one pair in ten is made hidden, and only if that face has not been hidden
                // before; only the partner tile gets Unknown set.
                if (Random.Range(0, 100) < 10)
                {
                    if ((hiddenUsedFaceIds & (1L << faceId)) == 0)
                    {
                        hidden = true;
                        hiddenUsedFaceIds |= (1L << faceId);
                    }
                }
                faceTileMap[tiles[0].TileId].FaceId = faceId;
                // Removal only empties cells, so the other candidates of this round stay
                // touchable; tiles it uncovers join on the next round, when touchability is
                // recomputed.
                tmplayout.removeTile(tiles[0]);
                Tile pairTile = faceTileMap[tiles[pairIdx].TileId];
                pairTile.FaceId = faceId;
                pairTile.Unknown = hidden;
                tmplayout.removeTile(tiles[pairIdx]);
                // The larger index goes first, since pairIdx is at least 1 and removing index 0
                // first would shift it.
                tiles.RemoveAt(pairIdx);
                tiles.RemoveAt(0);

                i -= 2;
            }

            // Stuck: no pair was removed this round, so every unassigned tile gets one face and
            // success depends on whether the scratch layout now has a free matching pair.
            if (remainingBefore == i)
            {
                int faceId = randomFaceIds[Random.Range(0, 20)];
                foreach (var item in faceTileMap)
                {
                    if (item.Value.FaceId == 0)
                    {
                        item.Value.FaceId = faceId;
                    }
                }
                return tmplayout.getRandomPair(out var _, out var _);
            }
        }

        return true;
    }

    public void clear()
    {
        Layers.Clear();
        Tiles.Clear();
        mTileMap.Clear();
        Layers.Add(new Layer());
    }

    /// <summary>
    /// A layer index at or past the count appends just one layer and uses it, so asking for layer 5
    /// on a one-layer layout puts the tile on layer 1.
    /// </summary>
    public Tile addTile(int layer, Vector2Int position)
    {
        if (layer >= Layers.Count)
        {
            Layers.Add(new Layer());
            layer = Layers.Count - 1;
        }

        Tile tile = new Tile(TileIdCounter++);
        tile.Layer = layer;
        tile.Position = position;
        Tiles.Add(tile);
        mTileMap.Add(tile.TileId, tile);
        Layers[layer].addTile(tile);
        return tile;
    }

    public Tile getTile(int tileId)
    {
        return mTileMap.ContainsKey(tileId) ? mTileMap[tileId] : null;
    }

    /// <summary>
    /// Scans from the top layer down and returns the highest layer with any occupied cell in the
    /// rectangle, or -1 when all are empty there.
    /// </summary>
    public int castLayerByRect(RectInt rect)
    {
        for (int i = Layers.Count - 1; i >= 0; --i)
        {
            if (Layers[i].castByRect(rect))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Orders by layer upward; within a layer, tiles fully to the right come before those to the
    /// left, tiles overlapping in x go by smaller y first, and tiles overlapping on both axes
    /// compare equal.
    /// </summary>
    public void sortTiles()
    {
        Tiles.Sort((tileL, tileR) =>
        {
            if (tileL.Layer != tileR.Layer)
            {
                return (tileL.Layer < tileR.Layer) ? -1 : 1;
            }
            else
            {
                if (tileL.Position.x >= tileR.Position.x + Tile.Size.x)
                    return -1;
                if (tileL.Position.x <= tileR.Position.x - Tile.Size.x)
                    return 1;

                if (tileL.Position.y >= tileR.Position.y + Tile.Size.y)
                    return 1;
                if (tileL.Position.y <= tileR.Position.y - Tile.Size.y)
                    return -1;
            }

            return 0;
        });
    }

    /// <summary>
    /// An emptied layer is dropped, renumbering the layers above, unless it is the only layer, so a
    /// layout keeps at least one.
    /// </summary>
    public void removeTile(Tile tile)
    {
        mTileMap.Remove(tile.TileId);
        Tiles.Remove(tile);
        Layers[tile.Layer].removeTile(tile);
        if (Layers.Count > 1 && !layerHasTiles(tile.Layer))
        {
            removeLayer(tile.Layer);
        }
    }

    /// <summary>
    /// Tiles above the removed layer are renumbered first so their Layer indexes stay valid after
    /// Layers.RemoveAt. The layer's own tiles are dropped with it, not one by one through
    /// removeTile, which would remove the emptied layer itself.
    /// </summary>
    public void removeLayer(int layer)
    {
        List<Tile> tilesToDelete = new List<Tile>();
        //Adjust others layers
        foreach (var tile in Tiles)
        {
            if (tile.Layer == layer)
            {
                tilesToDelete.Add(tile);
            }
            else if (tile.Layer > layer)
            {
                tile.Layer--;
            }
        }

        foreach (var tile in tilesToDelete)
        {
            mTileMap.Remove(tile.TileId);
            Tiles.Remove(tile);
        }

        Layers.RemoveAt(layer);
    }

    public bool layerHasTiles(int layer)
    {
        foreach (var tile in Tiles)
        {
            if (tile.Layer == layer)
            {
                return true;
            }
        }

        return false;
    }

    //return the pair that we will consider true
    public bool getRandomPair(out Tile tileA, out Tile tileB)
    {
        // Reads Touchable as last set by updateTouchableTiles. Candidates are shuffled when there
        // are more than two, and the first tile in that order with a same-face partner is
        // returned; with no such pair both outs are null and the result is false.
        List<Tile> tiles = new List<Tile>();
        foreach (var tile in Tiles)
        {
            if (tile.Touchable)
                tiles.Add(tile);
        }

        if (tiles.Count > 2)
        {
            for (int i = 0; i < tiles.Count; i++)
            {
                int j = Random.Range(0, tiles.Count);
                if (i == j)
                    continue;

                var tmp = tiles[j];
                tiles[j] = tiles[i];
                tiles[i] = tmp;
            }
        }

        foreach (var tileSource in tiles)
        {
            foreach (var tileTarget in tiles)
            {
                if (tileTarget == tileSource)
                    continue;

                if (tileTarget.FaceId == tileSource.FaceId)
                {
                    tileA = tileSource;
                    tileB = tileTarget;
                    return true;
                }
            }
        }

        tileA = null;
        tileB = null;

        return false;
    }

    /// <summary>
    /// A tile is untouchable when any higher layer has an occupied cell inside its footprint, or
    /// when its own layer has occupied cells just left and just right of it. The side flags gather
    /// over all rows, so a neighbour on the left in row 0 and one on the right in row 1 also block
    /// it; tiles at the grid edges have no neighbour on that side.
    /// </summary>
    public void updateTouchableTiles()
    {
        foreach (var tile in Tiles)
        {
            tile.Touchable = true;
            RectInt testRect = new RectInt(tile.Position.x, tile.Position.y, Tile.Size.x, Tile.Size.y);

            //Check if theres are any cells above tiles
            for (int layerIt = Layers.Count - 1; layerIt > tile.Layer; --layerIt)
            {
                if (Layers[layerIt].castByRect(testRect))
                {
                    tile.Touchable = false;
                    break;
                }
            }

            if (tile.Touchable)
            {
                bool otherTileLeft = false;
                bool otherTileRight = false;
                for (int j = 0; j < Tile.Size.y; ++j)
                {
                    if (tile.Position.x > 0)
                    {
                        if (Layers[tile.Layer].getCell(tile.Position.x - 1, tile.Position.y + j) != 0)
                            otherTileLeft = true;
                    }

                    if (tile.Position.x < Layer.GridSize.x - Tile.Size.x)
                    {
                        if (Layers[tile.Layer].getCell(tile.Position.x + Tile.Size.x, tile.Position.y + j) != 0)
                            otherTileRight = true;
                    }

                    if (otherTileLeft && otherTileRight)
                    {
                        tile.Touchable = false;
                        break;
                    }
                }
            }
        }
    }

    public enum IspyMode
    {
        SingleNormal,
        SingleSilhouette,
        PairsNormal,
        PairsIdentical,
    }


}
