/*
 * Tests the board rules on Layout and Level objects built by hand: which tiles are free, dealing
 * faces, removing tiles and layers, the XML round trip of a level, and the order of
 * GameScript.nextStep. Only the dealing and step tests start the game, for its level list and its
 * GameScript.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

public class RulesTests
{
	/// <summary>
	/// Tiles are added in the order given, and the tests index Tiles by that order.
	/// </summary>
	static Layout board(params (int layer, int x, int y)[] tiles)
	{
		Layout layout = new Layout();
		foreach (var t in tiles)
			layout.addTile(t.layer, new Vector2Int(t.x, t.y));
		return layout;
	}

	[Fact]
	public void FreeTilesAreUncoveredWithOneSideOpen()
	{
		// a b c in a row (c a row lower), e alone under d, which covers half of it.
		Layout layout = board((0, 0, 0), (0, 2, 0), (0, 4, 1), (0, 8, 0), (1, 8, 1));
		// Touchable is read only after updateTouchableTiles; solvable does the same for its
		// copies.
		layout.updateTouchableTiles();
		// a has its left side open; b has a on its left and c on its right; c has its right side
		// open; e is under d; d is on top.
		Assert.Equal(new[] { true, false, true, false, true }, layout.Tiles.Select(t => t.Touchable));
	}

	// Plays a board out, trying every free matching pair, on fresh copies of the remaining tiles.
	static bool solvable(List<Tile> tiles)
	{
		// An empty board counts as played out.
		if (tiles.Count == 0)
			return true;
		// Each call builds a new layout from the remaining tiles, bottom layer first, so the free
		// tiles are worked out afresh after each pair is removed.
		Layout copy = new Layout();
		// Maps each copy back to its original, because the faces compared are the originals'
		// FaceId.
		var source = new Dictionary<Tile, Tile>();
		foreach (Tile tile in tiles.OrderBy(t => t.Layer))
			source[copy.addTile(tile.Layer, tile.Position)] = tile;
		copy.updateTouchableTiles();
		List<Tile> free = copy.Tiles.Where(t => t.Touchable).ToList();
		// Searches every free pair with equal faces and backtracks, so the time grows quickly with
		// board size.
		for (int i = 0; i < free.Count; i++)
			for (int j = i + 1; j < free.Count; j++)
				if (source[free[i]].FaceId == source[free[j]].FaceId && solvable(tiles.Where(t => t != source[free[i]] && t != source[free[j]]).ToList()))
					return true;
		return false;
	}

	[Fact]
	public void CalcFaceIdsDealsSolvableBoardsOfPairs()
	{
		// The start supplies the game's list of levels.
		Play.start();
		foreach (GamePlay.LevelInfo info in Play.Game.GamePlay.Levels)
		{
			Level level = new Level();
			level.loadFromFile(info.Name);
			foreach (Layout layout in level.Layouts)
				for (int round = 0; round < 5; round++)
				{
					// Each layout is dealt five times; every deal must succeed.
					Assert.True(layout.calcFaceIds());
					// Every face id is positive and is used an even number of times.
					Assert.All(layout.Tiles.GroupBy(t => t.FaceId), g => Assert.True(g.Key > 0 && g.Count() % 2 == 0));
					Assert.True(solvable(layout.Tiles), info.Name);
				}
		}
		// A lone tile beside a stack of three: once it and the top are paired, only one of the two
		// left is free, so the deal fails even though the board's free tiles now match.
		Layout stuck = board((0, 0, 0), (1, 0, 0), (2, 0, 0), (0, 6, 0));
		stuck.updateTouchableTiles();
		Assert.False(stuck.calcFaceIds());
	}

	[Fact]
	public void RemovingTheLastTileOfALayerDropsTheLayerAndLowersTheOnesAbove()
	{
		Layout layout = board((0, 0, 0), (0, 4, 0), (1, 0, 0), (2, 0, 0));
		Tile middle = layout.Tiles[2], top = layout.Tiles[3];
		layout.removeTile(middle);
		Assert.Equal(2, layout.Layers.Count);
		Assert.Equal(1, top.Layer);
		// The top tile's id now sits in the lower layer's grid, so dropping a layer rewrites
		// cells, not only Tile.Layer.
		Assert.Equal(top.TileId, layout.Layers[1].getCell(1, 1));
		Assert.Null(layout.getTile(middle.TileId));
		// The base layer stays even when emptied.
		foreach (Tile tile in layout.Tiles.ToArray())
			layout.removeTile(tile);
		Assert.Single(layout.Layers);
		// With no tile in the rectangle, no layer is found and -1 is returned.
		Assert.Equal(-1, layout.castLayerByRect(new RectInt(0, 0, 6, 2)));
		// A whole top layer that still holds tiles goes at once, and only that layer.
		layout = board((0, 0, 0), (1, 0, 0), (1, 4, 0));
		layout.removeLayer(1);
		Assert.Equal((1, 1), (layout.Layers.Count, layout.Tiles.Count));
		Assert.Equal(layout.Tiles[0].TileId, layout.Layers[0].getCell(0, 0));
	}

	/// <summary>
	/// The second layout has no tiles and sets a color; the first sets none.
	/// </summary>
	const string Xml = @"<level background='bk' cutscene='cut' currentlayout='1'>
  <layout dialog_before='hello'><tile layer='0' x='0' y='0'/><tile layer='1' x='1' y='1'/></layout>
  <layout dialog_after='bye' ispy='ispy2' ispymode='pairs_identical' transparentispy='True' colorr='255' colorg='100' colorb='7'/>
</level>";

	[Fact]
	public void LevelLoadsItsXmlAndSavesItBackUnchanged()
	{
		Level level = new Level();
		Assert.True(level.loadFromXmlData(Xml));
		Assert.Equal(2, level.Layouts.Count);
		Assert.Equal(1, level.CurrentLayoutIndex);
		Assert.Equal("bk", level.LevelName);
		Assert.Equal("cut", level.CutScene);
		Layout first = level.Layouts[0], second = level.Layouts[1];
		Assert.Equal(("hello", "", ""), (first.DialogBefore, first.DialogAfter, first.Ispy));
		Assert.Equal(new Vector2Int(1, 1), first.Tiles[1].Position);
		Assert.Equal(2, first.Layers.Count);
		Assert.Equal(("bye", "ispy2", Layout.IspyMode.PairsIdentical, true), (second.DialogAfter, second.Ispy, second.IspyGameMode, second.TransparentIspy));
		// A layout with no color attributes is white.
		Assert.Equal(Color.white, first.Color);

		StringWriter text = new StringWriter();
		// saveToXml writes only the inside of the level, so the test wraps it in a level element.
		XmlTextWriter writer = new XmlTextWriter(text);
		writer.WriteStartElement("level");
		level.saveToXml(writer);
		writer.WriteEndElement();
		Level again = new Level();
		Assert.True(again.loadFromXmlData(text.ToString()));
		Assert.Equal(level.Layouts.Select(l => (l.DialogBefore, l.DialogAfter, l.Ispy, l.IspyGameMode, l.TransparentIspy, l.Color, l.Tiles.Count)),
			again.Layouts.Select(l => (l.DialogBefore, l.DialogAfter, l.Ispy, l.IspyGameMode, l.TransparentIspy, l.Color, l.Tiles.Count)));
		Assert.Equal(level.Layouts.SelectMany(l => l.Tiles.Select(t => (t.Layer, t.Position))), again.Layouts.SelectMany(l => l.Tiles.Select(t => (t.Layer, t.Position))));

		// Saved to a file, text beyond ASCII comes back as written.
		Application.persistentDataPath = Directory.CreateTempSubdirectory("mahjong").FullName;
		FileSystem.Impl = new GenericFileSystem();
		level.Layouts[0].DialogBefore = "grüße";
		level.saveToFile("level");
		Assert.True(again.loadFromXmlData(FileSystem.Impl.load(false, "level")));
		Assert.Equal("grüße", again.Layouts[0].DialogBefore);

		// A root other than level is refused.
		Assert.False(again.loadFromXmlData("<game/>"));
		again.loadFromFile("03");
		Assert.Equal(("03", "ispy1", Layout.IspyMode.SingleNormal), (again.LevelName, again.Layouts.Last().Ispy, again.Layouts.Last().IspyGameMode));
	}

	[Fact]
	public void NextStepRunsDialogsBoardsAndIspyInOrderSkippingTinyBoards()
	{
		Play.start();
		Play.frames();
		GameScript game = Play.Game;
		const string t2 = "<tile layer='0' x='0' y='0'/><tile layer='0' x='4' y='0'/>";
		game.Level.loadFromXmlData("<level><layout dialog_before='a' dialog_after='b' ispy='i'>" + t2 + "</layout>"
			+ "<layout><tile layer='0' x='0' y='0'/></layout><layout dialog_before='c'>" + t2 + "</layout><layout>" + t2 + "</layout></level>");
		// Starting from DialogBefore runs the first layout's dialog.
		game.State = GameScript.GameState.DialogBefore;
		var steps = new List<(GameScript.GameState, int)>();
		while (game.State != GameScript.GameState.Finished)
			steps.Add((game.nextStep(), game.Level.CurrentLayoutIndex));
		// Layout 1 has one tile and is skipped. Layout 3 has no dialogs, so it goes straight to
		// Mahjong and then to Finished.
		Assert.Equal(new[] { (GameScript.GameState.Mahjong, 0), (GameScript.GameState.DialogAfter, 0), (GameScript.GameState.Ispy, 0),
			(GameScript.GameState.DialogBefore, 2), (GameScript.GameState.Mahjong, 2), (GameScript.GameState.Mahjong, 3), (GameScript.GameState.Finished, 3) }, steps);
	}
}
